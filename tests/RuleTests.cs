/*
 * Checks two pure helpers: how Details.Time rounds durations, and how Weakness sorts damage
 * modifiers into labeled icon groups and wraps them into rows.
 */
using System.Linq;
using Xunit;
using M = HitData.DamageModifier;

namespace Hugin.Tests
{
    public class RuleTests
    {
        [Fact]
        public void TimeRoundsUpToSecondsMinutesOrHours()
        {
            // Times round up: 59.2 s to 60 s, 61 s to 2 min, and 3700 s (about 61.7 min) to 62
            // min, written as 1 h 2 min.
            Assert.Equal("60 s", Details.Time(59.2));
            Assert.Equal("2 min", Details.Time(61));
            Assert.Equal("1 h 2 min", Details.Time(3700));
        }

        [Fact]
        public void WeaknessesGroupAsWeakResistsImmune_AndWrapIntoRowsThatFit()
        {
            var groups = Weakness.Groups(new HitData.DamageModifiers { m_blunt = M.Immune, m_slash = M.SlightlyResistant, m_fire = M.VeryWeak, m_poison = M.Ignore, m_spirit = M.Normal });
            // Normal spirit forms no group. Groups come in the order Weak, Resists, Immune, and
            // Ignore counts as Immune.
            Assert.Equal(new[] { "Weak", "Resists", "Immune" }, groups.Select(g => Ui.StripColor(g.Label)));
            Assert.Equal(new[] { "blunt", "poison" }, groups[2].Icons.Select(i => i.Name));
            Assert.Equal(new[] { "very", "slightly" }, groups.Take(2).Select(g => g.Icons.Single().Amount));
            Assert.Empty(Weakness.Groups(default));
            // At their combined width the groups fit on one row, while a width limit of 1 puts
            // each of the three groups on its own row.
            Assert.Single(Weakness.Rows(groups, 16f, Weakness.Width(groups, 16f)));
            Assert.Equal(3, Weakness.Rows(groups, 16f, 1f).Count);
        }
    }
}

using System.Collections.Generic;
using UnityEngine;

namespace Hugin
{
    /// <summary>
    /// Everything a panel shows about one looked-at object.
    /// </summary>
    internal class Info
    {
        internal string Title;
        internal string Source;
        internal string Prefab;
        internal int Id;
        internal Sprite Icon;
        internal Color BarColor;
        internal string BarText;
        internal List<Weakness.Group> Weaknesses;
        internal readonly List<string> Lines = new List<string>();
        internal readonly List<string> More = new List<string>();
        internal readonly List<Sprite> Drops = new List<Sprite>();
        // Below zero means no bar at all.
        internal float Bar = -1f;
    }
}

namespace Hugin
{
    // Where text sits inside its panel.
    internal enum Anchor { Left, Centre, Right }

    internal static class ModInfo
    {
        /// <summary>
        /// A const can be used inside attribute arguments.
        /// </summary>
        public const string Version = "1.0.0";
    }
}

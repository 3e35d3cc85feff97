using System.Windows.Media;

namespace Utilzr.WPF.Util
{
    /// <summary>
    /// How WPF renders on this machine, from its rendering tier (the tier is the high word of RenderCapability.Tier).
    /// </summary>
    public static class WpfSpec
    {
        private static int RenderingTier => RenderCapability.Tier >> 16;

        /// <summary>
        /// Some of the rendering is done by the graphics hardware (tier 1 or 2).
        /// </summary>
        public static bool IsHardwareRendering => RenderingTier > 0;

        /// <summary>
        /// All of it is (tier 2).
        /// </summary>
        public static bool IsFullHardwareRendering => RenderingTier == 2;
    }
}

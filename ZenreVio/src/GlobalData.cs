using System.Windows.Media;

namespace ZenreVio
{
    /// <summary>
    /// Colours shared by the screens for the roll call states, the same as the present, not
    /// present and unknown tiles of the roll call mini view.
    /// </summary>
    public static class GlobalData
    {
        public static Color PresentColor { get; } = Color.FromRgb(0x7D, 0xC2, 0x42);
        public static Color NotPresentColor { get; } = Color.FromRgb(0xAC, 0x06, 0x0B);
        public static Color UnKnownColor { get; } = Color.FromRgb(0xA4, 0xA8, 0xAE);
    }
}

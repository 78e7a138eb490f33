namespace ZenreVio.Classes
{
    /// <summary>
    /// BadgeSwipe marks status-bar messages raised by a badge swipe and Error marks errors, which
    /// are shown at once; everything else uses Other.
    /// </summary>
    public enum StatusBarMessageType { BadgeSwipe, Other, Error }
}

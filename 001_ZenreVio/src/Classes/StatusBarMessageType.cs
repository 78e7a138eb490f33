namespace ZenreVio.Classes
{
    /// <summary>
    /// BadgeSwipe marks status-bar messages raised by a badge swipe; everything else uses Other.
    /// </summary>
    public enum StatusBarMessageType { BadgeSwipe, Other }
}

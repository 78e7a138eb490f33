/*
 * Adds a PortOption integer to ControlEventArgs, passing the view and optional parent straight to
 * the base constructor.
 */
namespace ZenreVio.ControlsEventArgs
{
    public class CommControlEventArgs : ControlEventArgs
    {
        public CommControlEventArgs(Views view, ControlEventArgs parentControlEventArgs = null) : base(view, parentControlEventArgs)
        {
        }

        public int PortOption { get; set; }
    }
}

using System.ComponentModel;

namespace ZenreVio.ControlsEventArgs
{
    public class BeforeShowingNewControlEventArgs : CancelEventArgs
    {

        /// <summary>
        /// Control event args for the new control that was going to be shown
        /// </summary>
        public ControlEventArgs NewControlEventArgs { get; set; }

        /// <summary>
        /// Default constructor
        /// </summary>
        public BeforeShowingNewControlEventArgs()
        {
            // The new control is shown unless a handler sets Cancel to true.
            Cancel = false;
        }
    }
}

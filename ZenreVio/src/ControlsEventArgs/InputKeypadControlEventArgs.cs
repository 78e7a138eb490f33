namespace ZenreVio.ControlsEventArgs
{
    /// <summary>
    /// Parameters passed to the Paging, SMS, and IP Call Controls
    /// </summary>
    internal class InputKeypadControlEventArgs : ControlEventArgs
    {
        /// <summary>
        /// When ip calllookup, paging lookup, or sms lookup control is loaded, user can pass the DA update short caller's ID (PC over IP) or MD number [Paging/SMS] that is to be displayed.
        /// </summary>
        public int? InitialValue { get; set; }

        /// <summary>
        /// Specify the minumum value the user can select
        /// </summary>
        public int? MinValue { get; set; }

        /// <summary>
        /// Specify the maximum value the user can select
        /// </summary>
        public int? MaxValue { get; set; }

        /// <summary>
        /// Required callback parameter
        /// </summary>
        public InputKeypadControlCallback Callback { get; set; }

        /// <summary>
        /// The parent arguments are passed to the base class along with the view.
        /// </summary>
        public InputKeypadControlEventArgs(Views view, ControlEventArgs parentControlEventArgs = null) : base(view, parentControlEventArgs)
        {
        }
    }
}

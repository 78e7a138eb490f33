namespace ZenreVio.ControlsEventArgs
{
    /// <summary>
    /// Arguments for the on-screen keyboard; the callback receives the entered text.
    /// </summary>
    public class InputKeyboardControlEventArgs : ControlEventArgs
    {
        /// <summary>
        /// The parent arguments are passed to the base class along with the view.
        /// </summary>
        public InputKeyboardControlEventArgs(Views view, ControlEventArgs parentControlEventArgs = null) : base(view, parentControlEventArgs)
        {
        }

        /// <summary>
        /// If specified, it will auto-populate the textbox with the initial value. If passed, Clear Field button will be hidden and Button 1 will show Cancel
        /// </summary>
        public string InitialValue { get; set; }

        /// <summary>
        /// If specified, the value can not be blank
        /// </summary>
        public bool Required { get; set; }

        /// <summary>
        /// If specified, value will not be visible to the user
        /// </summary>
        public bool Password { get; set; }

        /// <summary>
        /// Required callback parameter
        /// </summary>
        public InputKeyboardControlCallback Callback { get; set; }
    }
}

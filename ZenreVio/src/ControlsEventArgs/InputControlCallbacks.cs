namespace ZenreVio.ControlsEventArgs
{
    /// <summary>
    /// Receives the number accepted on the on-screen keypad.
    /// </summary>
    public delegate void InputKeypadControlCallback(int value);

    /// <summary>
    /// Receives the text accepted on the on-screen keyboard; null when a blank entry is allowed.
    /// </summary>
    public delegate void InputKeyboardControlCallback(string value);
}

namespace ZenreVio.Keyboards
{
    /// <summary>
    /// Keyboard keys that act instead of typing. A key whose Tag names a member is reported as
    /// that member; None (the default) means the key typed text.
    /// </summary>
    public enum KeyboardCustomKeys
    {
        None,
        Clear,
        Backspace,
        Enter
    }
}

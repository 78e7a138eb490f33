/*
 * Event data pairing a text string with a KeyboardCustomKeys value for keyboard key events.
 */
using System;

namespace ZenreVio.Keyboards
{
    public class KeyboardKeyEventArgs : EventArgs
    {
        public string Text { get; set; }
        public KeyboardCustomKeys CustomKey { get; set; }
    }
}

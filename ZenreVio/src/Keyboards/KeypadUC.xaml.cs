/*
 * Numeric keypad that turns a button's Tag into a KeyboardKeyEventArgs in the same way the full
 * keyboard does, but with no Shift or Caps state.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace ZenreVio.Keyboards
{
    [DefaultEvent("ButtonClick")]
    public partial class KeypadUC : UserControl
    {
        public event EventHandler<KeyboardKeyEventArgs> ButtonClick;

        public KeypadUC()
        {
            InitializeComponent();
        }

        private void btn_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;

            // With no subscriber, no event args are built. Unlike KeyboardUC, an exception thrown
            // by a handler below reaches the caller of the click.
            if (ButtonClick == null || button == null)
            {
                return;
            }

            var keyBoardKey = new KeyboardKeyEventArgs();

            // Only a Tag spelled exactly like a KeyboardCustomKeys member becomes a custom key;
            // any other tag is sent as Text.
            if (Enum.IsDefined(typeof(KeyboardCustomKeys), Convert.ToString(button.Tag)))
            {
                keyBoardKey.CustomKey = (KeyboardCustomKeys)Enum.Parse(typeof(KeyboardCustomKeys), Convert.ToString(button.Tag), true);
            }
            else
            {
                keyBoardKey.Text = Convert.ToString(button.Tag);
            }

            ButtonClick.Invoke(this, keyBoardKey);
        }
    }
}

/*
 * On-screen keyboard whose key buttons carry their output string in Tag. Shift and Caps clicks
 * only flip a flag and relabel the keys through UpdateButtons. Any other click raises ButtonClick
 * with either a KeyboardCustomKeys value or the Tag text. Shift acts once: it is released after
 * the next text key, while Caps stays until clicked again.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;

namespace ZenreVio.Keyboards
{
    [DefaultEvent("ButtonClick")]
    public partial class KeyboardUC : UserControl
    {
        public event EventHandler<KeyboardKeyEventArgs> ButtonClick;
        /// <summary>
        /// Setting either flag from outside does not relabel the keys until UpdateButtons runs.
        /// </summary>
        public bool IsShiftPressed { get; set; }
        public bool IsCapsPressed { get; set; }

        public KeyboardUC()
        {
            InitializeComponent();
            // Labels and tags are set from code right away, so the unshifted lowercase layout
            // replaces whatever the XAML held.
            UpdateButtons();
        }


        private void btn_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;

            if (button == null)
            {
                return;
            }

            // Shift and Caps clicks raise no ButtonClick event.
            if (button == btnLeftShift || button == btnRightShift)
            {
                IsShiftPressed = !IsShiftPressed;
                UpdateButtons();
                return;
            }

            if (button == btnCaps)
            {
                IsCapsPressed = !IsCapsPressed;
                UpdateButtons();
                return;
            }

            var keyBoardKey = new KeyboardKeyEventArgs();

            // Enum.IsDefined matches names exactly by case, so only a Tag spelled exactly like a
            // KeyboardCustomKeys member becomes a custom key. A letter tag such as "a" is sent as
            // Text. A null Tag converts to an empty string and is sent as empty Text.
            if (Enum.IsDefined(typeof(KeyboardCustomKeys), Convert.ToString(button.Tag)))
            {
                keyBoardKey.CustomKey = (KeyboardCustomKeys)Enum.Parse(typeof(KeyboardCustomKeys), Convert.ToString(button.Tag), true);
            }
            else
            {
                keyBoardKey.Text = Convert.ToString(button.Tag);
            }
            // A handler's exception is written to the trace and not rethrown, so the Shift release
            // below still runs.
            try
            {
                ButtonClick?.Invoke(this, keyBoardKey);
            }
            catch(Exception ex) 
            {
                Trace.WriteLine(HelperLibrary.ExceptionEx.ToStringRecursive(ex));
            }
            // Shift is dropped only when CustomKey is still None, meaning a text key was sent.
            // Clicking a custom key leaves Shift on.
            if (IsShiftPressed && keyBoardKey.CustomKey == KeyboardCustomKeys.None)
            {
                IsShiftPressed = !IsShiftPressed;
                UpdateButtons();
            }
        }


         /// <summary>
         /// Digits and punctuation follow Shift alone, while letters follow Shift or Caps. Caps
         /// does not invert Shift: with both on, btnQ still shows "Q". With only Caps on, btn1
         /// shows "1".
         /// </summary>
         protected void UpdateButtons()
        {
            UpdateButton(btnBackQuote, IsShiftPressed ? "~" : "`");
            UpdateButton(btn1, IsShiftPressed ? "!" : "1");
            UpdateButton(btn2, IsShiftPressed ? "@" : "2");
            UpdateButton(btn3, IsShiftPressed ? "#" : "3");
            UpdateButton(btn4, IsShiftPressed ? "$" : "4");
            UpdateButton(btn5, IsShiftPressed ? "%" : "5");
            UpdateButton(btn6, IsShiftPressed ? "^" : "6");
            UpdateButton(btn7, IsShiftPressed ? "&" : "7");
            UpdateButton(btn8, IsShiftPressed ? "*" : "8");
            UpdateButton(btn9, IsShiftPressed ? "(" : "9");
            UpdateButton(btn0, IsShiftPressed ? ")" : "0");
            UpdateButton(btnMinus, IsShiftPressed ? "_" : "-");
            UpdateButton(btnEqual, IsShiftPressed ? "+" : "=");

            UpdateButton(btnQ, IsShiftPressed || IsCapsPressed ? "Q" : "q");
            UpdateButton(btnW, IsShiftPressed || IsCapsPressed ? "W" : "w");
            UpdateButton(btnE, IsShiftPressed || IsCapsPressed ? "E" : "e");
            UpdateButton(btnR, IsShiftPressed || IsCapsPressed ? "R" : "r");
            UpdateButton(btnT, IsShiftPressed || IsCapsPressed ? "T" : "t");
            UpdateButton(btnY, IsShiftPressed || IsCapsPressed ? "Y" : "y");
            UpdateButton(btnU, IsShiftPressed || IsCapsPressed ? "U" : "u");
            UpdateButton(btnI, IsShiftPressed || IsCapsPressed ? "I" : "i");
            UpdateButton(btnO, IsShiftPressed || IsCapsPressed ? "O" : "o");
            UpdateButton(btnP, IsShiftPressed || IsCapsPressed ? "P" : "p");
            UpdateButton(btnOpenSquareBrace, IsShiftPressed ? "{" : "[");
            UpdateButton(btnCloseSquareBrace, IsShiftPressed ? "}" : "]");
            UpdateButton(btnBackSlash, IsShiftPressed ? "|" : "\\");

            UpdateButton(btnA, IsShiftPressed || IsCapsPressed ? "A" : "a");
            UpdateButton(btnS, IsShiftPressed || IsCapsPressed ? "S" : "s");
            UpdateButton(btnD, IsShiftPressed || IsCapsPressed ? "D" : "d");
            UpdateButton(btnF, IsShiftPressed || IsCapsPressed ? "F" : "f");
            UpdateButton(btnG, IsShiftPressed || IsCapsPressed ? "G" : "g");
            UpdateButton(btnH, IsShiftPressed || IsCapsPressed ? "H" : "h");
            UpdateButton(btnJ, IsShiftPressed || IsCapsPressed ? "J" : "j");
            UpdateButton(btnK, IsShiftPressed || IsCapsPressed ? "K" : "k");
            UpdateButton(btnL, IsShiftPressed || IsCapsPressed ? "L" : "l");
            UpdateButton(btnSemiColon, IsShiftPressed ? ":" : ";");
            UpdateButton(btnSingleQuote, IsShiftPressed ? "\"" : "'");

            UpdateButton(btnZ, IsShiftPressed || IsCapsPressed ? "Z" : "z");
            UpdateButton(btnX, IsShiftPressed || IsCapsPressed ? "X" : "x");
            UpdateButton(btnC, IsShiftPressed || IsCapsPressed ? "C" : "c");
            UpdateButton(btnV, IsShiftPressed || IsCapsPressed ? "V" : "v");
            UpdateButton(btnB, IsShiftPressed || IsCapsPressed ? "B" : "b");
            UpdateButton(btnN, IsShiftPressed || IsCapsPressed ? "N" : "n");
            UpdateButton(btnM, IsShiftPressed || IsCapsPressed ? "M" : "m");
            UpdateButton(btnComma, IsShiftPressed ? "<" : ",");
            UpdateButton(btnPeriod, IsShiftPressed ? ">" : ".");
            UpdateButton(btnForwardSlash, IsShiftPressed ? "?" : "/");

            UpdateButton(btnHttp, IsShiftPressed || IsCapsPressed ? "https://" : "http://");
            UpdateButton(btncom, IsShiftPressed || IsCapsPressed ? ".org" : ".com");
        }
        /// <summary>
        /// Content and Tag are set to the same string, because btn_Click sends the Tag, not the
        /// label. A null button is skipped, and each property is assigned only when its value
        /// differs.
        /// </summary>
        protected void UpdateButton(Button btn, string text)
        {
            if (btn == null)
            {
                return;
            }
            if (!Equals(btn.Content, text))
            {
                btn.Content = text;
            }
            if (!Equals(btn.Tag, text))
            {
                btn.Tag = text;
            }
        }
    }
}

/*
 * Numeric entry page driven by an on-screen keypad, holding a whole number between optional bounds
 * taken from its arguments. The constructor shows the initial value and scales the font to the
 * window height. Keypad presses and the Return key either edit the box or run the Done path, which
 * parses and range-checks the text, passes the number to the caller's callback and goes back one
 * breadcrumb. When the user leaves the roll call profile details area with a changed number, the
 * page offers to save first.
 */
using ZenreVio.ControlsEventArgs;
using ZenreVio.Keyboards;
using HelperLibrary;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ZenreVio.Controls
{
    /// <summary>
    /// Interaction logic for InputKeypadUC.xaml
    /// </summary>
    public partial class InputKeypadUC : BaseControl
    {
        /// <summary>
        /// Initial number kept for change detection; null means the box started empty.
        /// </summary>
        private int? initialValue;

        public InputKeypadUC()
        {
            InitializeComponent();
        }

        public InputKeypadUC(ControlEventArgs e) : this()
        {
            ControlEventArgs = e;
            InputKeypadControlEventArgs keypadEventArgs = e as InputKeypadControlEventArgs;
            if (keypadEventArgs != null)
            {
                initialValue = keypadEventArgs.InitialValue;
                // With no initial value the box is empty rather than showing zero.
                textBoxInput.Text = keypadEventArgs.InitialValue.HasValue ? keypadEventArgs.InitialValue.Value.ToString() : "";
                textBlockError.Text = "";
            }

            // Font size scales linearly with the main window's user control height; for example, a
            // height of 1000 gives a size of about 61.
            textBoxInput.FontSize = 0.060975609756097567d * MainWindow.UserControlHeight;
        }

        public override void BeforeShowingNewUserControl(BeforeShowingNewControlEventArgs e)
        {
            try
            {
                if (!this.Dispatcher.CheckAccess())
                {
                    // Invoke is synchronous, so any cancel set by the nested call is visible to
                    // the caller when this returns.
                    this.Dispatcher.Invoke(() => { BeforeShowingNewUserControl(e); });
                    return;
                }

                base.BeforeShowingNewUserControl(e);

                // Prompts only when moving from inside the roll call config details view to
                // outside it.
                if (!e.Cancel && ControlEventArgs.HasParentViewOrMe(Views.RollCallConfigDetails) && !e.NewControlEventArgs.HasParentViewOrMe(Views.RollCallConfigDetails))
                {
                    // Both sides are int?, so blank or invalid input (null) matches a null initial
                    // value. Example: initial 5 with the box showing 5 is no change, while an
                    // emptied box gives null and counts as a change.
                    if (EBOfflineData.DefaultRollCallProfileValues.HasChange || initialValue != ValidateInput(showErrors: false))
                    {
                        MessageWindow msg = new MessageWindow("Do you want to save roll call profile changes before you exit?");
                        if (msg.ShowDialog() == true)
                        {
                            // Accepting saves this number and then the profile, and a failure in
                            // either cancels navigation. Declining lets navigation continue
                            // unsaved.
                            if (!this.Save() || !Functions.SaveDefaultRollCallProfile(ControlEventArgs))
                            {
                                e.Cancel = true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex);
            }
        }

        private void keypadUC_ButtonClick(object sender, KeyboardKeyEventArgs e)
        {
            try
            {
                switch (e.CustomKey)
                {
                    case KeyboardCustomKeys.Clear:
                        textBoxInput.Clear();
                        break;
                    case KeyboardCustomKeys.Backspace:
                        // Focus moves to the box before ProcessInput so it has focus when the key
                        // is processed.
                        if (!textBoxInput.IsFocused)
                        {
                            textBoxInput.Focus();
                        }
                        ProcessInput(Key.Back);
                        break;
                    case KeyboardCustomKeys.Enter:
                        btnDone_Click(this, new RoutedEventArgs());
                        break;
                    default:
                        if (!string.IsNullOrEmpty(e.Text))
                        {
                            if (!textBoxInput.IsFocused)
                            {
                                textBoxInput.Focus();
                            }
                            ProcessInput(e.Text);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                // Errors are only traced, so nothing is shown to the user.
                System.Diagnostics.Trace.WriteLine(ex.ToStringRecursive());
            }
        }

        /// <summary>
        /// Returns the parsed number, or null when the text is blank, is not an int, or lies
        /// outside the inclusive MinValue and MaxValue bounds. Each case writes its own error text
        /// unless showErrors is false. Example: with MinValue 1 and MaxValue 10, the text 0 gives
        /// null with the greater-than-or-equal message, while 7 gives 7.
        /// </summary>
        private int? ValidateInput(bool showErrors = true)
        {
            InputKeypadControlEventArgs keypadEventArgs = (ControlEventArgs as InputKeypadControlEventArgs);
            if (keypadEventArgs != null)
            {
                if (string.IsNullOrWhiteSpace(textBoxInput.Text))
                {
                    if (showErrors)
                    {
                        textBlockError.Text = "Value is required.";
                    }
                    return null;
                }
            }

            int value;
            // Without keypad arguments the blank check is skipped, so blank text fails here as
            // invalid; numbers outside the int range also fail to parse.
            if (!int.TryParse(textBoxInput.Text ?? "0", out value))
            {
                if (showErrors)
                {
                    textBlockError.Text = "Invalid value.";
                }
                return null;
            }

            if (keypadEventArgs != null && keypadEventArgs.MinValue.HasValue && value < keypadEventArgs.MinValue)
            {
                if (showErrors)
                {
                    textBlockError.Text = string.Format("Value must be greater than or equal to {0}.", keypadEventArgs.MinValue);
                }
                return null;
            }

            if (keypadEventArgs != null && keypadEventArgs.MaxValue.HasValue && value > keypadEventArgs.MaxValue)
            {
                if (showErrors)
                {
                    textBlockError.Text = string.Format("Value must be less than or equal to {0}.", keypadEventArgs.MaxValue);
                }
                return null;
            }

            // Success clears any earlier error, even in silent mode.
            textBlockError.Text = "";
            return value;
        }

        private void BaseControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Focus and select all so that the first keypad digit replaces the initial value.
                textBoxInput.Focus();
                textBoxInput.SelectAll();
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex);
            }
        }

        private bool Save()
        {
            InputKeypadControlEventArgs keypadEventArgs = (ControlEventArgs as InputKeypadControlEventArgs);

            var value = ValidateInput();
            // Any null result blocks saving, so the callback only ever receives a checked number.
            if (value == null)
            {
                return false;
            }

            if (keypadEventArgs != null && keypadEventArgs.Callback != null)
            {
                keypadEventArgs.Callback(value.Value);
            }

            return true;
        }

        private void btnDone_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!Save())
                {
                    return;
                }
                // Goes back to the previous page only after a successful save.
                MainWindow.BackBreadCrumb();
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex);
            }
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            try
            {
                base.OnKeyUp(e);

                if (e.Handled)
                {
                    return;
                }

                // Only Return is consumed and marked handled; other keys keep routing.
                if (e.Key == Key.Return)
                {
                    btnDone_Click(this, new RoutedEventArgs());
                }
                else
                {
                    return;
                }

                e.Handled = true;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.ToStringRecursive());
            }
        }
    }
}

/*
 * Text entry page driven by an on-screen keyboard, showing either a plain box or a password box
 * depending on its arguments. The constructor fills the active box from the initial value. Key
 * presses and the physical Return key either edit that box or run the Done path, which validates
 * the text, hands it to the caller's callback and goes back one breadcrumb. When the page is left
 * for a view outside the roll call profile details, it compares the entry with the initial value
 * and offers to save before navigation continues.
 */
using ZenreVio.ControlsEventArgs;
using ZenreVio.Keyboards;
using HelperLibrary;
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ZenreVio.Controls
{
    /// <summary>
    /// Interaction logic for InputKeyboardUC.xaml
    /// </summary>
    public partial class InputKeyboardUC : BaseControl
    {
        /// <summary>
        /// Raw initial value kept for change detection when navigating away; it may be null.
        /// </summary>
        private string initialValue;

        public InputKeyboardUC()
        {
            InitializeComponent();
        }

        public InputKeyboardUC(ControlEventArgs e) : this()
        {
            ControlEventArgs = e;
            InputKeyboardControlEventArgs keyboardEventArgs = e as InputKeyboardControlEventArgs;
            if (keyboardEventArgs != null)
            {
                initialValue = keyboardEventArgs.InitialValue;
                // Password decides which box is visible; the rest of the page reads that
                // visibility or the Password flag to find the box holding the input.
                if (keyboardEventArgs.Password)
                {
                    // A null initial value becomes an empty box.
                    passwordBoxInput.Password = keyboardEventArgs.InitialValue ?? "";
                    textBoxInput.Visibility = Visibility.Hidden;
                    passwordBoxInput.Visibility = Visibility.Visible;
                }
                else
                {
                    textBoxInput.Text = keyboardEventArgs.InitialValue ?? "";
                    textBoxInput.Visibility = Visibility.Visible;
                    passwordBoxInput.Visibility = Visibility.Hidden;
                }
                textBlockError.Text = "";
            }
        }
        public override void BeforeShowingNewUserControl(BeforeShowingNewControlEventArgs e)
        {
            try
            {
                // Invoke is synchronous, so when this is called off the UI thread the nested call
                // has set e.Cancel before control returns to the caller.
                if (!this.Dispatcher.CheckAccess())
                {
                    this.Dispatcher.Invoke(() => { BeforeShowingNewUserControl(e); });
                    return;
                }

                base.BeforeShowingNewUserControl(e);

                // Prompts only when this page belongs to the roll call config details view and the
                // destination does not, meaning the user is leaving that area.
                if (!e.Cancel && ControlEventArgs.HasParentViewOrMe(Views.RollCallConfigDetails) && !e.NewControlEventArgs.HasParentViewOrMe(Views.RollCallConfigDetails))
                {
                    // ValidateInput returns null for blank input, so a blank initial value counts
                    // as null and an unchanged blank box is not a change. A non-blank initial
                    // value cleared to blank counts as a change.
                    if (EBOfflineData.DefaultRollCallProfileValues.HasChange || ((string.IsNullOrWhiteSpace(initialValue) ? null : initialValue) != ValidateInput(showErrors: false)))
                    {
                        MessageWindow msg = new MessageWindow("Do you want to save roll call profile changes before you exit?");
                        // Declining lets navigation go ahead unsaved. Accepting saves this entry
                        // and then the profile, and cancels navigation if either save fails.
                        if (msg.ShowDialog() == true)
                        {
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


        /// <summary>
        /// Selects a range in a PasswordBox by invoking its non-public instance method Select
        /// through reflection with start and length. If that method is not found, GetMethod returns
        /// null and the Invoke call throws.
        /// </summary>
        private void SetSelection(PasswordBox passwordBox, int start, int length)
        {
            passwordBox.GetType().GetMethod("Select", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(passwordBox, new object[] { start, length });
        }

        private void keyboardUC_ButtonClick(object sender, KeyboardKeyEventArgs e)
        {
            try
            {
                UIElement element;
                // The visible box is the target of every key.
                if (passwordBoxInput.Visibility == Visibility.Visible)
                {
                    element = passwordBoxInput;
                }
                else
                {
                    element = textBoxInput;
                }

                switch (e.CustomKey)
                {
                    case KeyboardCustomKeys.Clear:
                        if (passwordBoxInput.Visibility == Visibility.Visible)
                        {
                            passwordBoxInput.Clear();
                        }
                        else
                        {
                            textBoxInput.Clear();
                        }

                        break;
                    case KeyboardCustomKeys.Backspace:
                        // Focus moves to the target box before ProcessInput so the box has focus
                        // when the key is processed.
                        if (!element.IsFocused)
                        {
                            element.Focus();
                        }
                        ProcessInput(Key.Back);
                        break;
                    case KeyboardCustomKeys.Enter:
                        // Enter on the on-screen keyboard behaves like the Done button.
                        btnDone_Click(this, new RoutedEventArgs());
                        break;
                    default:
                        // Keys with no text and no custom meaning are ignored.
                        if (!string.IsNullOrEmpty(e.Text))
                        {
                            if (!element.IsFocused)
                            {
                                element.Focus();
                            }
                            ProcessInput(e.Text);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                // Errors are only traced, so a failing key press shows nothing on screen.
                System.Diagnostics.Trace.WriteLine(ex.ToStringRecursive());
            }
        }


        /// <summary>
        /// Returns the entered text, or null when it is blank or whitespace only. With showErrors
        /// false, a blank entry is reported without writing the required message. Without keyboard
        /// arguments no blank check is made and the text box content is returned.
        /// </summary>
        private string ValidateInput(bool showErrors = true)
        {
            InputKeyboardControlEventArgs keyboardEventArgs = (ControlEventArgs as InputKeyboardControlEventArgs);
            if (keyboardEventArgs != null)
            {
                if (string.IsNullOrWhiteSpace(keyboardEventArgs.Password ? passwordBoxInput.Password : textBoxInput.Text))
                {
                    if (showErrors)
                    {
                        textBlockError.Text = "Field is required.";
                    }
                    return null;
                }
            }

            // A non-blank entry clears any earlier error, even in silent mode.
            textBlockError.Text = "";
            return (keyboardEventArgs?.Password == true) ? passwordBoxInput.Password : textBoxInput.Text;
        }

        private void BaseControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Focuses and selects all in the visible box so that the first typed character
                // replaces the initial value.
                if (passwordBoxInput.Visibility == Visibility.Visible)
                {
                    passwordBoxInput.Focus();
                    passwordBoxInput.SelectAll();
                }
                else
                {
                    textBoxInput.Focus();
                    textBoxInput.SelectAll();
                }
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex);
            }
        }

        private bool Save()
        {
            InputKeyboardControlEventArgs keyboardEventArgs = (ControlEventArgs as InputKeyboardControlEventArgs);

            var value = ValidateInput();
            // A blank entry fails only when Required is set; otherwise the callback receives null.
            if (string.IsNullOrWhiteSpace(value) && keyboardEventArgs != null && keyboardEventArgs.Required)
            {
                return false;
            }

            if (keyboardEventArgs != null && keyboardEventArgs.Callback != null)
            {
                keyboardEventArgs.Callback(value);
            }

            return true;
        }

        private void btnDone_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The page stays open when saving fails, so the error text remains visible.
                if (!Save())
                {
                    return;
                }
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
                // The base handler runs first, so a key it already handled is not acted on again.
                base.OnKeyUp(e);

                if (e.Handled)
                {
                    return;
                }

                // Only Return is consumed; other keys return before Handled is set and keep
                // routing.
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

/*
 * Shows a modal message dialog for an exception or a plain message, with a title and icon chosen
 * from AdvMessageBoxIcon, an optional expandable details pane and a copy-to-clipboard button. The
 * static Show overloads build the window on the application dispatcher, call one of the Init
 * overloads to fill text, title, icon and buttons, and then call ShowDialog. If building or
 * showing fails, they fall back to a modeless Show of the partly built window or a standard
 * MessageBox. The window starts with the details row collapsed on Loaded, and btnDetails_Click
 * toggles it by adding or removing a fixed 295 units of window height. Touch manipulation handlers
 * move and scale a Rectangle, and stop inertia once it passes the container's edges.
 */
using HelperLibrary;
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace ZenreVio
{
    public partial class AdvMessageBox : Window
    {

        /// <summary>
        /// Backing field for Ex; the setter stores it here before filling the message and details
        /// text blocks.
        /// </summary>
        private Exception ex;

        public AdvMessageBox()
        {
            InitializeComponent();
        }

        public Exception Ex
        {
            get
            {
                return ex;
            }
            set
            {
                // Assigning an exception fills txtMessage with its message and txtDetails with the
                // recursive dump. A null value only clears this field and leaves the text blocks
                // and buttons as they were.
                string strDetails;
                ex = value;
                strDetails = PrintExceptionRec(ex);

                if (ex != null)
                {
                    txtMessage.Text = ex.Message;
                    txtDetails.Text = strDetails;

                    // The details button is shown when there is an inner exception or a stack
                    // trace, but the next check collapses it again if the dump came out empty. An
                    // empty dump therefore wins over the presence of inner exceptions.
                    if (ex.InnerException != null || ex.StackTrace != null)
                    {
                        btnDetails.Visibility = Visibility.Visible;
                    }
                    if (txtDetails.Text.Length == 0)
                    {
                        btnDetails.Visibility = Visibility.Collapsed;
                    }
                }
            }
        }

        /// <summary>
        /// Returns an empty string for null so callers can pass the result to Trace or a TextBox
        /// without a null check. Otherwise it defers to the ToStringRecursive extension.
        /// </summary>
        public static string PrintExceptionRec(Exception ex)
        {
            if (ex == null)
            {
                return "";
            }

            return ex.ToStringRecursive();
        }

        /// <summary>
        /// The Title argument only takes effect for an icon value outside Error, Info, Question and
        /// Warning; those four always get their fixed English title. The exception is traced before
        /// it is shown, and only Error boxes get the copy-to-clipboard button.
        /// </summary>
        public void Init(Exception Ex, string Title, AdvMessageBoxIcon Icon)
        {
            if (Ex != null)
            {
                System.Diagnostics.Trace.WriteLine(PrintExceptionRec(Ex));
            }

            // Goes through the property setter rather than the field so that the message, details
            // text and details button are filled in.
            this.Ex = Ex;
            if (Icon == AdvMessageBoxIcon.Error)
            {
                txtTitle.Text = "Error";
            }
            else if (Icon == AdvMessageBoxIcon.Info)
            {
                txtTitle.Text = "Info";
            }
            else if (Icon == AdvMessageBoxIcon.Question)
            {
                txtTitle.Text = "Question";
            }
            else if (Icon == AdvMessageBoxIcon.Warning)
            {
                txtTitle.Text = "Warning";
            }
            else
            {
                txtTitle.Text = Title;
            }
            imgMsgIcon.Source = GetImage(Icon);

            if (Icon == AdvMessageBoxIcon.Error)
            {
                btnCopytoClipboard.Visibility = Visibility.Visible;
            }
            else
            {
                btnCopytoClipboard.Visibility = Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Same title and icon rules as the exception overload, but the details button is always
        /// collapsed because a plain message has no details. Whitespace-only or null messages are
        /// not traced, though they are still put in txtMessage.
        /// </summary>
        public void Init(string Message, string Title, AdvMessageBoxIcon Icon)
        {
            if (!string.IsNullOrWhiteSpace(Message))
            {
                System.Diagnostics.Trace.WriteLine(Message);
            }

            txtMessage.Text = Message;

            if (Icon == AdvMessageBoxIcon.Error)
            {
                txtTitle.Text = "Error";
            }
            else if (Icon == AdvMessageBoxIcon.Info)
            {
                txtTitle.Text = "Info";
            }
            else if (Icon == AdvMessageBoxIcon.Question)
            {
                txtTitle.Text = "Question";
            }
            else if (Icon == AdvMessageBoxIcon.Warning)
            {
                txtTitle.Text = "Warning";
            }
            else
            {
                txtTitle.Text = Title;
            }
            imgMsgIcon.Source = GetImage(Icon);

            btnDetails.Visibility = Visibility.Collapsed;

            if (Icon == AdvMessageBoxIcon.Error)
            {
                btnCopytoClipboard.Visibility = Visibility.Visible;
            }
            else
            {
                btnCopytoClipboard.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Only an explicit false for suppressError shows the dialog. Both null (the default) and
        /// true take the else branch, which traces the exception and hands it to the main window's
        /// text area instead. A caller that wants a popup must pass suppressError: false.
        /// </summary>
        public static void Show(Exception Ex, string Title = "Error", AdvMessageBoxIcon Icon = AdvMessageBoxIcon.Error, bool? suppressError = null)
        {
            if (suppressError == false)
            {
                // Dispatcher.Invoke runs the lambda synchronously on the UI thread at Input
                // priority. A caller on a worker thread therefore blocks until the modal dialog is
                // closed, and the window is always created on the thread that owns the dispatcher.
                System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Input, new Action(() =>
                {
                    AdvMessageBox advMessageBox = null;
                    try
                    {
                        advMessageBox = new AdvMessageBox();
                        if (Icon == AdvMessageBoxIcon.Error)
                        {
                            advMessageBox.Init(Ex, "Error", Icon);
                        }
                        else if (Icon == AdvMessageBoxIcon.Info)
                        {
                            advMessageBox.Init(Ex, "Info", Icon);
                        }
                        else if (Icon == AdvMessageBoxIcon.Question)
                        {
                            advMessageBox.Init(Ex, "Question", Icon);
                        }
                        else if (Icon == AdvMessageBoxIcon.Warning)
                        {
                            advMessageBox.Init(Ex, "Warning", Icon);
                        }
                        else
                        {
                            advMessageBox.Init(Ex, Title, Icon);
                        }
                        System.Diagnostics.Trace.WriteLine(PrintExceptionRec(Ex));
                        advMessageBox.ShowDialog();
                    }
                    catch (Exception ex)
                    {
                        try
                        {
                            System.Diagnostics.Trace.WriteLine(Ex.ToStringRecursive());
                            System.Diagnostics.Trace.WriteLine(ex.ToStringRecursive());
                            if (advMessageBox != null)
                            {
                                advMessageBox.Show();
                            }
                            else
                            {
                                System.Windows.MessageBox.Show(Ex.Message, Title);
                            }
                        }
                        catch
                        {
                            try
                            {
                                System.Windows.MessageBox.Show(Ex.Message, Title);
                            }
                            catch
                            {

                            }
                        }
                    }
                }));
            }
            else
            {
                try
                {
                    Trace.WriteLine(PrintExceptionRec(Ex));
                    // Any failure here, including a missing main window instance, is swallowed, so
                    // a suppressed error only ever reaches the trace output and the main window.
                    MainWindow.GetInstance.SetTextMessage(Ex, null, false);
                }
                catch
                {

                }
            }
        }


        /// <summary>
        /// Unlike the exception overload, this always shows a dialog, and it sets the main window
        /// as Owner so the box is centred on it and closes with it. Title is used only for icon
        /// values other than the four named ones.
        /// </summary>
        public static void Show(string Message, string Title = "Info", AdvMessageBoxIcon Icon = AdvMessageBoxIcon.Info)
        {
            System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Input, new Action(() =>
            {
                AdvMessageBox advMessageBox = null;
                try
                {
                    advMessageBox = new AdvMessageBox();
                    advMessageBox.Owner = MainWindow.GetInstance;
                    if (Icon == AdvMessageBoxIcon.Error)
                    {
                        advMessageBox.Init(Message, "Error", Icon);
                    }
                    else if (Icon == AdvMessageBoxIcon.Info)
                    {
                        advMessageBox.Init(Message, "Info", Icon);
                    }
                    else if (Icon == AdvMessageBoxIcon.Question)
                    {
                        advMessageBox.Init(Message, "Question", Icon);
                    }
                    else if (Icon == AdvMessageBoxIcon.Warning)
                    {
                        advMessageBox.Init(Message, "Warning", Icon);
                    }
                    else
                    {
                        advMessageBox.Init(Message, Title, Icon);
                    }
                    System.Diagnostics.Trace.WriteLine(Message);
                    advMessageBox.ShowDialog();
                }
                catch (Exception ex)
                {
                    try
                    {
                        System.Diagnostics.Trace.WriteLine(Message ?? "");
                        System.Diagnostics.Trace.WriteLine(ex.ToStringRecursive());
                        if (advMessageBox != null)
                        {
                            advMessageBox.Show();
                        }
                        else
                        {
                            System.Windows.MessageBox.Show(Message, Title);
                        }
                    }
                    catch
                    {
                        try
                        {
                            System.Windows.MessageBox.Show(Message, advMessageBox.Title);
                        }
                        catch
                        {

                        }
                    }
                }
            }));
        }

        /// <summary>
        /// Clears the clipboard before setting text so no other clipboard formats remain next to
        /// the copied string. The argument must be a string, because it is cast without a check.
        /// </summary>
        protected void InternalCopyToClipboard(Object strCopy)
        {
            System.Windows.Clipboard.Clear();
            System.Windows.Clipboard.SetText((string)strCopy);
        }

        private void btnCopytoClipboard_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string strCopy;
                // When the details button is visible the full recursive dump is copied, which
                // includes the message. Otherwise only the message is copied.
                if (btnDetails.Visibility == Visibility.Visible)
                {
                    strCopy = txtDetails.Text;
                }
                else
                {
                    strCopy = txtMessage.Text;
                }

                // The WPF clipboard needs an STA thread. On any other apartment state the click
                // silently copies nothing.
                if (System.Threading.Thread.CurrentThread.GetApartmentState() == ApartmentState.STA)
                {
                    InternalCopyToClipboard(strCopy);
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        private void btnSendEmail_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Uses the details row height as the toggle state. Collapsing sets the grid to 100 and
        /// takes 295 off the window; expanding makes the row star-sized, sets the grid to 250 and
        /// adds the 295 back. The two branches use the same amount so repeated clicks return the
        /// window to the same height. This relies on Window_Loaded having already put the window in
        /// the collapsed state.
        /// </summary>
        private void btnDetails_Click(object sender, RoutedEventArgs e)
        {
            if (rowDetails.Height.Value > 0)
            {
                MainGrid.Height = 100;
                Height -= 295;
                rowDetails.Height = new GridLength(0);
            }
            else
            {
                rowDetails.Height = new GridLength(1, GridUnitType.Star);
                MainGrid.Height = 250;
                Height += 295;
            }
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// The pack URIs point to images built as resources into the ZenreVio assembly. Any other
        /// icon value gives no image.
        /// </summary>
        public static BitmapImage GetImage(AdvMessageBoxIcon icon)
        {
            switch (icon)
            {
                case AdvMessageBoxIcon.Error:
                    return new BitmapImage(new Uri("/ZenreVio;component/Images/Error.png", UriKind.Relative));

                case AdvMessageBoxIcon.Info:
                    return new BitmapImage(new Uri("/ZenreVio;component/Images/Info.png", UriKind.Relative));
                    
                case AdvMessageBoxIcon.Question:
                    return new BitmapImage(new Uri("/ZenreVio;component/Images/SupportHelp.png", UriKind.Relative));
                    
                case AdvMessageBoxIcon.Warning:
                    return new BitmapImage(new Uri("/ZenreVio;component/Images/Warning.png", UriKind.Relative));
                    
                default:
                    return null;
            }
        }

        /// <summary>
        /// Puts the window in the collapsed-details state on load, matching the first branch of
        /// btnDetails_Click. Example: a window declared 400 high opens at 105 and grows back to 400
        /// when details are expanded.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            MainGrid.Height = 100;
            Height -= 295;
            rowDetails.Height = new GridLength(0);
        }

        private void ScrollViewer_ManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            Control_ManipulationDelta(sender, e);
        }

        /// <summary>
        /// Marking boundary feedback as handled stops the window from being dragged when a pan
        /// reaches the end of the scroll range.
        /// </summary>
        private void txtDetails_ManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            // switch top/bottom edge response to Delta from Boundary so we
            // can respond with custom upper/lower scroll bounds
            e.Handled = true;
        }

        /// <summary>
        /// Expects the touched element to be a Rectangle whose RenderTransform is a
        /// MatrixTransform; the casts below assume both. While a finger drags past an edge,
        /// boundary feedback is reported and the transform is still applied. Once inertia carries
        /// the rectangle out of bounds, the manipulation is completed and the transform is skipped
        /// for that delta.
        /// </summary>
        protected void Control_ManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            // apply the visual transformation and check if the rectangle is out of bounds
            Rectangle element = e.OriginalSource as Rectangle;
            Vector overshoot;

            if (CalculateOvershoot(element, e.ManipulationContainer, out overshoot))
            {
                // we overshot the boundaries
                if (e.IsInertial)     // if this is inertia, stop it
                {
                    e.Complete();
                    e.Handled = true;
                    return;
                }
                else
                {
                    // otherwise report boundary feedback
                    e.ReportBoundaryFeedback(new ManipulationDelta(overshoot, 0, new Vector(), new Vector()));
                }
            }

            Matrix matrix = ((MatrixTransform)element.RenderTransform).Matrix;

            // apply translation and scaling coming from manipulation
            matrix.RotateAt(e.DeltaManipulation.Rotation, e.ManipulationOrigin.X, e.ManipulationOrigin.Y);
            // Both scale factors come from Scale.X, so the rectangle is scaled by the same factor
            // horizontally and vertically.
            matrix.ScaleAt(e.DeltaManipulation.Scale.X, e.DeltaManipulation.Scale.X, e.ManipulationOrigin.X, e.ManipulationOrigin.Y);
            matrix.Translate(e.DeltaManipulation.Translation.X, e.DeltaManipulation.Translation.Y);

            // apply new matrix to the rectangle
            element.RenderTransform = new MatrixTransform(matrix);
            e.Handled = true;
        }

        /// <summary>
        /// Transforms the element's drawing bounds into container space and returns the signed
        /// distance past the nearest edge on each axis, zero when inside. Example: in a container
        /// 500 wide, bounds from -20 to 480 give X = -20, and bounds from 40 to 520 give X = 20. A
        /// container that is not a FrameworkElement always reports no overshoot.
        /// </summary>
        protected bool CalculateOvershoot(UIElement element, IInputElement container, out Vector overshoot)
        {
            Rect bounds = element.RenderTransform.TransformBounds((System.Windows.Media.VisualTreeHelper.GetDrawing(element)).Bounds);
            overshoot = new Vector();
            FrameworkElement fe;

            if ((fe = container as FrameworkElement) == null)
            {
                return false;
            }

            if (bounds.Left < 0)
            {
                overshoot.X = bounds.Left;
            }
            else if (bounds.Right > fe.ActualWidth)
            {
                overshoot.X = bounds.Right - fe.ActualWidth;
            }

            if (bounds.Top < 0)
            {
                overshoot.Y = bounds.Top;
            }
            else if (bounds.Bottom > fe.ActualHeight)
            {
                overshoot.Y = bounds.Bottom - fe.ActualHeight;
            }

            return !Vector.Equals(overshoot, new Vector());
        }

        /// <summary>
        /// The base handler runs first, so a key it already handled is not acted on again. Return
        /// and Escape both close the window through the OK button handler. Exceptions are traced
        /// rather than raised from the key event.
        /// </summary>
        protected override void OnKeyUp(KeyEventArgs e)
        {
            try
            {
                base.OnKeyUp(e);
                if (e.Handled)
                {
                    return;
                }
                if (e.Key == Key.Return || e.Key == Key.Escape)
                {
                    btnOk_Click(this, new RoutedEventArgs());
                }
                else
                {
                    return;
                }
                e.Handled = true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToStringRecursive());
            }
        }

        /// <summary>
        /// Sets Topmost whenever the window loses activation, so the dialog stays above other
        /// windows even after the user clicks away.
        /// </summary>
        private void Window_Deactivated(object sender, EventArgs e)
        {
            ((Window)sender).Topmost = true;
        }
    }
}

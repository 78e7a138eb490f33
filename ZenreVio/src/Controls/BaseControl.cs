/*
 * Provides a base user control that keeps the ControlEventArgs it was built with and lets a user
 * drag, rotate and scale a Rectangle by touch. Each manipulation delta is folded into the
 * rectangle's matrix transform. While the transformed bounds leave the container, boundary
 * feedback is reported, and inertia is stopped at the edge. Overridable hooks run around showing a
 * new control, and two ProcessInput overloads push synthetic text or key-down input through the
 * WPF input manager.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using ZenreVio.ControlsEventArgs;

namespace ZenreVio.Controls
{
    public class BaseControl : UserControl
    {
        public ControlEventArgs ControlEventArgs { get; protected set; }

        public BaseControl()
        {
        }

        public BaseControl(ControlEventArgs e) : this()
        {
            ControlEventArgs = e;
        }

        protected void Control_ManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            try
            {
                if (e == null || e.OriginalSource == null || e.ManipulationContainer == null ||
                    e.DeltaManipulation == null)
                {
                    return;
                }

                // The pivot for rotation and scaling is the manipulation origin, in container
                // coordinates.
                Point point = e.ManipulationOrigin;
                Rectangle rectangle = e.OriginalSource as Rectangle;
                // A non-Rectangle source gives a null rectangle here, so CalculateOvershoot
                // returns false and the method exits at the null check below.
                if (CalculateOvershoot(rectangle, e.ManipulationContainer, out Vector overshoot))
                {
                    // Once an inertial movement reaches the edge, the manipulation is ended so the
                    // shape does not keep sliding out. A direct drag only gets feedback and still
                    // applies this delta.
                    if (e.IsInertial)
                    {
                        e.Complete();
                        e.Handled = true;
                        return;
                    }
                    e.ReportBoundaryFeedback(new ManipulationDelta(overshoot, 0, new Vector(), new Vector()));
                }

                if (rectangle == null)
                {
                    return;
                }

                // The cast requires the rectangle's RenderTransform to be a MatrixTransform; any
                // other transform throws and ends in the catch block. Matrix is a struct, so the
                // edits below act on a copy and only take effect when a new MatrixTransform is
                // assigned.
                Matrix matrix = ((MatrixTransform) rectangle.RenderTransform).Matrix;
                matrix.RotateAt(e.DeltaManipulation.Rotation, point.X, point.Y);
                Vector scale = e.DeltaManipulation.Scale;
                // The X scale factor is used for both axes, which keeps the scaling uniform.
                matrix.ScaleAt(scale.X, scale.X, point.X, point.Y);
                Vector translation = e.DeltaManipulation.Translation;
                matrix.Translate(translation.X, translation.Y);
                rectangle.RenderTransform = new MatrixTransform(matrix);
                e.Handled = true;
            }
            catch (Exception exception)
            {
                AdvMessageBox.Show(exception, "Error", AdvMessageBoxIcon.Error);
            }
        }

        protected bool CalculateOvershoot(UIElement element, IInputElement container, out Vector overshoot)
        {
            overshoot = new Vector();
            if (element == null || element.RenderTransform == null)
            {
                return false;
            }
            // The element's drawing bounds are mapped through its current render transform into
            // container space.
            Rect rect = element.RenderTransform.TransformBounds(VisualTreeHelper.GetDrawing(element).Bounds);
            if (!(container is FrameworkElement frameworkElement))
            {
                return false;
            }
            // Left is checked before Right, so when both sides overflow only the left overshoot is
            // reported. For example, Left -10 gives X -10, and Right 520 in a 500-wide container
            // gives X 20.
            if (rect.Left < 0)
            {
                overshoot.X = rect.Left;
            }
            else if (rect.Right > frameworkElement.ActualWidth)
            {
                overshoot.X = rect.Right - frameworkElement.ActualWidth;
            }
            if (rect.Top < 0)
            {
                overshoot.Y = rect.Top;
            }
            else if (rect.Bottom > frameworkElement.ActualHeight)
            {
                overshoot.Y = rect.Bottom - frameworkElement.ActualHeight;
            }
            // True when either axis overshoots.
            return !Vector.Equals(overshoot, new Vector());
        }

        public virtual void OnShowingNewUserControl(ControlEventArgs newUserControlEventArgs)
        {
        }

        public virtual void BeforeShowingNewUserControl(BeforeShowingNewControlEventArgs newUserControlEventArgs)
        {
        }

        public virtual void ProcessInput(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return;
            }
            // The composition is aimed at the element that has keyboard focus, so the text arrives
            // there as if typed. Null or empty text is ignored.
            TextCompositionEventArgs textCompositionEvent = new TextCompositionEventArgs(Keyboard.PrimaryDevice,
                new TextComposition(InputManager.Current, Keyboard.FocusedElement, text))
            {
                RoutedEvent = TextCompositionManager.TextInputEvent
            };
            InputManager.Current.ProcessInput(textCompositionEvent);
        }

        public virtual void ProcessInput(Key key)
        {
            if (key == Key.None)
            {
                return;
            }
            PresentationSource presentationSource = PresentationSource.FromVisual(this);
            // Only a KeyDown with timestamp 0 is raised, sourced from this control's presentation
            // source. No KeyUp follows, and Key.None is ignored.
            KeyEventArgs keyEventArg = new KeyEventArgs(Keyboard.PrimaryDevice, presentationSource, 0, key)
            {
                RoutedEvent = Keyboard.KeyDownEvent
            };
            InputManager.Current.ProcessInput(keyEventArg);
        }
    }
}

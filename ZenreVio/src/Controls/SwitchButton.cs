/*
 * A Button that acts as an on/off switch: each click flips the bool Value. Each change to Value,
 * the two texts, the two brushes or IsEnabled re-runs LocalValueChanged to repaint the control.
 * Value, OnText, OffText, OnBrush and OffBrush are dependency properties, so they can be bound or
 * styled. When Value changes, ValueChangedCallback repaints first and then raises ValueChanged.
 * While enabled, the background takes the brush of the current state and the border takes the
 * opposite one. While disabled, the background is light gray, and the caption still follows Value.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ZenreVio.Controls
{
    /// <summary>
    /// SwitchButton
    /// </summary>
    [DefaultEvent("ValueChanged")]
    public class SwitchButton : Button
    {
        #region - DependencyProperty .Net 1.0 

        /// <summary>
        /// Defaults to false; ValueChangedCallback fires only when the stored value actually
        /// changes, and the validation callback accepts every value.
        /// </summary>
        public static DependencyProperty
            ValueProperty = DependencyProperty.Register("Value", typeof(bool), typeof(SwitchButton),
                new FrameworkPropertyMetadata(false, ValueChangedCallback), IsValidValue);

        public static DependencyProperty
            OnTextProperty = DependencyProperty.Register("OnText", typeof(string), typeof(SwitchButton), new PropertyMetadata("ON", OnTextChangedCallback));

        public static DependencyProperty
            OffTextProperty = DependencyProperty.Register("OffText", typeof(string), typeof(SwitchButton), new PropertyMetadata("OFF", OffTextChangedCallback));

        /// <summary>
        /// The default brushes are parsed once from hex color strings when the type is initialised,
        /// and all instances share them through the metadata.
        /// </summary>
        public static DependencyProperty OnBrushProperty =
                DependencyProperty.Register("OnBrush", typeof(Brush), typeof(SwitchButton),
                    new PropertyMetadata(new BrushConverter().ConvertFrom("#159AED") as SolidColorBrush, OnBrushChangedCallback));

        public static DependencyProperty OffBrushProperty =
                DependencyProperty.Register("OffBrush", typeof(Brush), typeof(SwitchButton),
                    new PropertyMetadata(new BrushConverter().ConvertFrom("#D9DCE8") as SolidColorBrush, OffBrushChangedCallback));
        #endregion

        #region - event 

        /// <summary>
        /// event onvaluechanged
        /// </summary>
        public event EventHandler ValueChanged;
        #endregion


        #region Constructor
        /// <summary>
        /// Paints the off state before any property is set, so a new switch shows OffText and
        /// OffBrush; the handlers attached here keep clicks and enable changes in step with the
        /// look.
        /// </summary>
        public SwitchButton()
        {
            LocalValueChanged(false);
            this.Click += SwitchButton_Click;
            IsEnabledChanged += (s, e) => LocalBasicPropertiesChanged();
        }
        #endregion


        #region Events

        private void SwitchButton_Click(object sender, RoutedEventArgs e)
        {
            // Assigning through the property goes through ValueChangedCallback, so a click both
            // repaints and raises ValueChanged.
            Value = !Value;
        }

        private static void OnTextChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SwitchButton button = d as SwitchButton;
            if (button != null)
            {
                // A caption change repaints with the current Value, so the new text shows at once.
                button.LocalBasicPropertiesChanged();
            }
        }

        private static void OffTextChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SwitchButton button = d as SwitchButton;
            if (button != null)
            {
                button.LocalBasicPropertiesChanged();
            }
        }

        /// <summary>
        /// СallBack onbrush Changed
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void OnBrushChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SwitchButton button = d as SwitchButton;
            if (button != null)
            {
                button.LocalBasicPropertiesChanged();
            }
        }
        /// <summary>
        /// offbrush changed event
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void OffBrushChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SwitchButton button = d as SwitchButton;
            if (button != null)
            {
                button.LocalBasicPropertiesChanged();
            }
        }

        private static void ValueChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SwitchButton button = d as SwitchButton;
            if (button != null)
            {
                // The repaint happens before ValueChanged is raised, so handlers see the control
                // already showing the new state.
                button.LocalValueChanged(Convert.ToBoolean(e.NewValue));
                button.OnValueChanged();
            }
        }

        #endregion

        #region -functions

        /// <summary>
        /// on value changed 
        /// </summary>
        protected virtual void OnValueChanged()
        {
            // ValueChanged is null while nothing is subscribed, so the event is raised only when
            // there is at least one handler.
            if (ValueChanged != null)
            {
                ValueChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// on isenabled changed
        /// </summary>
        protected void LocalBasicPropertiesChanged()
        {
            // Repaints without changing state: the current Value is written back, and the property
            // system treats that as no change.
            LocalValueChanged(Value);
        }
        /// <summary>
        /// on value changed
        /// </summary>
        /// <param name="value"></param>
        protected void LocalValueChanged(bool value)
        {
            // Writing the same value back is a no-op for the dependency property, so this does not
            // recurse into ValueChangedCallback when called from it. SetCurrentValue keeps a
            // binding on Value in place.
            SetCurrentValue(ValueProperty, value);
            if (IsEnabled)
            {
                // Example: Value true gives an OnBrush background with an OffBrush border, and
                // false gives the reverse.
                Background = value ? OnBrush : OffBrush;
                BorderBrush = value ? OffBrush : OnBrush;
            }
            else
            {
                // While disabled only the background changes; the border keeps the brush it had
                // last.
                Background = Brushes.LightGray;
            }
            // The caption follows Value whether the control is enabled or not.
            Content = value ? OnText : OffText;
        }
        #endregion


        #region - Get set propeties+

        private static bool IsValidValue(object value)
        {
            // Accepts every value; the property system still rejects values that are not bool,
            // since the property is registered with that type.
            return true;
        }

        [Description("Value")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool Value
        {
            // The cast holds because the property is registered as bool with a false default.
            get { return (bool)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        [Description("The text that will be displayed when the value is ON")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public string OnText
        {
            get { return (string)GetValue(OnTextProperty); }
            set { SetValue(OnTextProperty, value); }
        }

        [Description("The text that will be displayed when the value is OFF")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public string OffText
        {
            get { return (string)GetValue(OffTextProperty); }
            set { SetValue(OffTextProperty, value); }
        }


        [Description("The brush that will be used when the value is ON")]
        [Category("Brushes")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Brush OnBrush
        {
            get { return (Brush)GetValue(OnBrushProperty); }
            set { SetValue(OnBrushProperty, value); }
        }

        [Description("The brush that will be used when the value is OFF")]
        [Category("Brushes")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Brush OffBrush
        {
            get { return (Brush)GetValue(OffBrushProperty); }
            set { SetValue(OffBrushProperty, value); }
        }

        #endregion
    }
}

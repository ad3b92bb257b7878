// Stand-in for the Extended WPF Toolkit's DecimalUpDown (Xceed.Wpf.Toolkit), which the NuGet
// feed here does not serve: a text box holding a decimal that the Up and Down keys and the mouse
// wheel step by Increment.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// A TextBox that keeps a nullable decimal Value and its text in step: Enter and losing focus
    /// commit the typed text, while Up, Down and the wheel commit it first and then add or subtract
    /// Increment. Every Value change rewrites the text through FormatString and raises
    /// ValueChanged.
    /// </summary>
    public class DecimalUpDown : TextBox
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value", typeof(decimal?), typeof(DecimalUpDown),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));

        public static readonly DependencyProperty IncrementProperty = DependencyProperty.Register(
            "Increment", typeof(decimal), typeof(DecimalUpDown), new PropertyMetadata(1m));

        public static readonly DependencyProperty FormatStringProperty = DependencyProperty.Register(
            "FormatString", typeof(string), typeof(DecimalUpDown),
            new PropertyMetadata(string.Empty, (d, e) => ((DecimalUpDown)d).ShowValue()));

        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent(
            "ValueChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<object>), typeof(DecimalUpDown));

        public decimal? Value
        {
            get { return (decimal?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public decimal Increment
        {
            get { return (decimal)GetValue(IncrementProperty); }
            set { SetValue(IncrementProperty, value); }
        }

        public string FormatString
        {
            get { return (string)GetValue(FormatStringProperty); }
            set { SetValue(FormatStringProperty, value); }
        }

        public event RoutedPropertyChangedEventHandler<object> ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var upDown = (DecimalUpDown)d;
            upDown.ShowValue();
            upDown.RaiseEvent(new RoutedPropertyChangedEventArgs<object>(e.OldValue, e.NewValue, ValueChangedEvent));
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Up || e.Key == Key.Down)
            {
                Step(e.Key == Key.Up ? 1 : -1);
                e.Handled = true;
            }
            else if (e.Key == Key.Enter)
            {
                CommitText();
            }
            base.OnPreviewKeyDown(e);
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            Step(Math.Sign(e.Delta));
            e.Handled = true;
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            CommitText();
            base.OnLostKeyboardFocus(e);
        }

        private void Step(int direction)
        {
            CommitText();
            // The toolkit's DecimalUpDown keeps a stepped value between its Minimum and Maximum;
            // this stub has no such bounds, so steps go on without limit.
            Value = (Value ?? 0m) + direction * Increment;
        }

        /// <summary>
        /// Typed text becomes the value; empty text clears it and text that is no number is
        /// replaced by the current value again.
        /// </summary>
        private void CommitText()
        {
            decimal typed;
            if (string.IsNullOrWhiteSpace(Text))
                Value = null;
            else if (decimal.TryParse(Text, NumberStyles.Number, CultureInfo.CurrentCulture, out typed))
                Value = typed;
            else
                ShowValue();
        }

        private void ShowValue()
        {
            Text = Value.HasValue ? Value.Value.ToString(FormatString, CultureInfo.CurrentCulture) : string.Empty;
        }
    }
}

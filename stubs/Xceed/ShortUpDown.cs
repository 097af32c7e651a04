// Stands in for the toolkit's ShortUpDown: a text box with up and down buttons whose Value is kept
// within Minimum..Maximum.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    public class ShortUpDown : DockPanel
    {
        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(
            "Minimum", typeof(short), typeof(ShortUpDown), new PropertyMetadata(short.MinValue, OnLimitChanged));

        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(
            "Maximum", typeof(short), typeof(ShortUpDown), new PropertyMetadata(short.MaxValue, OnLimitChanged));

        /// <summary>
        /// Value is a plain short starting at 0 here, while the toolkit's ShortUpDown holds a
        /// nullable short that starts out null.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value", typeof(short), typeof(ShortUpDown),
            new FrameworkPropertyMetadata((short)0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, null, CoerceValue));

        public ShortUpDown()
        {
            var buttons = new UniformGrid { Columns = 1 };
            buttons.Children.Add(MakeButton("▲", 1));
            buttons.Children.Add(MakeButton("▼", -1));
            SetDock(buttons, Dock.Right);
            Children.Add(buttons);
            var text = new TextBox();
            text.SetBinding(TextBox.TextProperty, new Binding("Value") { Source = this });
            Children.Add(text);
        }

        public short Minimum
        {
            get { return (short)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public short Maximum
        {
            get { return (short)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        public short Value
        {
            get { return (short)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        private RepeatButton MakeButton(string content, int step)
        {
            var button = new RepeatButton { Content = content, FontSize = 6, Padding = new Thickness(2, 0, 2, 0) };
            // Each click steps by exactly one, whereas the toolkit steps by its Increment
            // property.
            button.Click += (s, e) => Value = (short)Math.Max(short.MinValue, Math.Min(short.MaxValue, Value + step));
            return button;
        }

        private static void OnLimitChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            d.CoerceValue(ValueProperty);
        }

        private static object CoerceValue(DependencyObject d, object value)
        {
            var upDown = (ShortUpDown)d;
            return Math.Max(upDown.Minimum, Math.Min(upDown.Maximum, (short)value));
        }
    }
}

// Stands in for the outside SearchTextBox control: a text box that raises Search when Enter is pressed.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SearchTextBoxControl
{
    public class SearchTextBox : TextBox
    {
        public static readonly RoutedEvent SearchEvent = EventManager.RegisterRoutedEvent(
            "Search", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SearchTextBox));

        public event RoutedEventHandler Search
        {
            add { AddHandler(SearchEvent, value); }
            remove { RemoveHandler(SearchEvent, value); }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Key == Key.Enter)
            {
                RaiseEvent(new RoutedEventArgs(SearchEvent));
            }
        }
    }
}

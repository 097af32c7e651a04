/*
 * A small window that shows cursor x/y, latitude, longitude and color as dependency properties and
 * binds to itself. Pressing Up or Down in a cursor text box steps the x or y value by one and also
 * raises PropertyChanged.
 */
using System.Windows;
using System.Windows.Input;
using System.ComponentModel;
using TelveLix.GeoViewer.Library;

namespace TelveLix.GeoViewer.UI
{
    /// <summary>
    /// Interaction logic for InspectionWindow.xaml
    /// </summary>
    public partial class InspectionWindow : Window, INotifyPropertyChanged 
    {
        public int xCursor
        {
            get { return (int)GetValue(xCursorProperty); }
            set { SetValue(xCursorProperty, value); }
        }

        public int yCursor
        {
            get { return (int)GetValue(yCursorProperty); }
            set { SetValue(yCursorProperty, value); }
        }

        public string Latitude
        {
            get { return (string)GetValue(LatitudeProperty); }
            set { SetValue(LatitudeProperty, value); }
        }

        public string Longitude
        {
            get { return (string)GetValue(LongitudeProperty); }
            set { SetValue(LongitudeProperty, value); }
        }

        public string Color
        {
            get { return (string)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }

        /// <summary>
        /// Up adds one and Down subtracts one; marking the key Handled stops the text box from
        /// processing it further. Other keys pass through unchanged.
        /// </summary>
        private void xCursor_textbox_keyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Up)
            {
                xCursor++;
                e.Handled = true;
                NotifyPropertyChanged("xCursor");
            }
            else if (e.Key == Key.Down)
            {
                xCursor--;
                e.Handled = true;
                NotifyPropertyChanged("xCursor");
            } 
        }

        /// <summary>
        /// Same stepping as the x handler, applied to yCursor.
        /// </summary>
        private void yCursor_textbox_keyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Up)
            {
                yCursor++;
                e.Handled = true;
                NotifyPropertyChanged("yCursor");
            }
            else if (e.Key == Key.Down)
            {
                yCursor--;
                e.Handled = true;
                NotifyPropertyChanged("yCursor");
            } 
        }
        /// <summary>
        /// These are registered without metadata, so the ints default to 0 and the strings to null.
        /// </summary>
        public static readonly DependencyProperty xCursorProperty = DependencyProperty.Register("xCursor", typeof(int), typeof(InspectionWindow));
        public static readonly DependencyProperty yCursorProperty = DependencyProperty.Register("yCursor", typeof(int), typeof(InspectionWindow));
        public static readonly DependencyProperty LatitudeProperty = DependencyProperty.Register("Latitude", typeof(string), typeof(InspectionWindow));
        public static readonly DependencyProperty LongitudeProperty = DependencyProperty.Register("Longitude", typeof(string), typeof(InspectionWindow));
        public static readonly DependencyProperty ColorProperty = DependencyProperty.Register("Color", typeof(string), typeof(InspectionWindow));
        public event PropertyChangedEventHandler PropertyChanged;


        public InspectionWindow(DataModel dataModel)
        {
            InitializeComponent();
            // Setting DataContext to the window itself lets the XAML bindings resolve against
            // these properties.
            this.DataContext = this;
        }

        private void NotifyPropertyChanged(string p)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(p));
        }
    }
}

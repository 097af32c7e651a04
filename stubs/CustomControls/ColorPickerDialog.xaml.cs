// Stands in for the outside ColorPickerDialog: the user sets red, green and blue; alpha is kept
// from StartingColor.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Microsoft.Samples.CustomControls
{
    public partial class ColorPickerDialog : Window
    {
        private byte m_alpha = 255;

        public ColorPickerDialog()
        {
            InitializeComponent();
            foreach (Slider slider in new[] { sliderRed, sliderGreen, sliderBlue })
            {
                slider.ValueChanged += (s, e) => rectangleColor.Fill = new SolidColorBrush(SelectedColor);
            }
        }

        public Color StartingColor
        {
            set
            {
                m_alpha = value.A;
                sliderRed.Value = value.R;
                sliderGreen.Value = value.G;
                sliderBlue.Value = value.B;
                rectangleColor.Fill = new SolidColorBrush(value);
            }
        }

        public Color SelectedColor
        {
            get { return Color.FromArgb(m_alpha, (byte)sliderRed.Value, (byte)sliderGreen.Value, (byte)sliderBlue.Value); }
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}

/*
 * A WPF dialog for editing a vector layer's colour and pen style. Callers set VectorColor and
 * VectorStyle before showing it, which pushes those values into the swatch rectangle and the combo
 * box. The colour button opens a colour picker seeded from the swatch. OK copies the swatch colour
 * and the combo index back into the properties and sets DialogResult to true. The swatch's Fill is
 * the shared state and must hold a SolidColorBrush, because both the picker and OK cast it to one.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using ComponentModel = System.ComponentModel;
using TelveLix.GeoViewer.Types;
using Microsoft.Samples.CustomControls;

namespace TelveLix.GeoViewer.UI
{
    public partial class VectorLayerSettingsDialog : System.Windows.Window,ComponentModel.INotifyPropertyChanged
    {
        private Color m_vectorColor;
        private VectorPenStyle m_vectorStyle;

        public VectorLayerSettingsDialog()
        {
            InitializeComponent();

            buttonOK.Click += new RoutedEventHandler(buttonOK_Click);
            buttonColor.Click += new RoutedEventHandler(buttonColor_Click);

            DataContext = this; //set the dialog's data context to this class
        }


        public Color VectorColor {
            get { return m_vectorColor;}
            set {m_vectorColor = value;
                // OK later reads the colour back from this brush, so the swatch is the only place
                // an edited colour is kept.
                rectangleColor.Fill = new SolidColorBrush(value);
            }
        }

        public VectorPenStyle VectorStyle {
            get { return m_vectorStyle; }
            set {
                m_vectorStyle = value;
                // The combo's item order must match the VectorPenStyle numbering; for example,
                // enum value 2 selects the third item.
                combo.SelectedIndex = (int)value;
            }
        }

        void buttonColor_Click(object sender, RoutedEventArgs e)
        {
            PickNewRectangleColor(ref rectangleColor);
   
        }

        void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            // The handler keeps running after DialogResult is set, so the assignments below still
            // store the user's choices.
            DialogResult = true;

            VectorColor = ((SolidColorBrush)rectangleColor.Fill).Color;
            VectorStyle = (VectorPenStyle)combo.SelectedIndex;
        }

        /// <summary>
        /// The swatch keeps its old brush unless the picker returns true, so cancelling or closing
        /// the picker changes nothing.
        /// </summary>
        private void PickNewRectangleColor(ref Rectangle rect)
        {
            ColorPickerDialog cw = new ColorPickerDialog();

            SolidColorBrush sc = (SolidColorBrush)rect.Fill;  //get the rectangle's mask color  
            cw.StartingColor = sc.Color; 

            cw.Owner = this;
            cw.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            bool? res = cw.ShowDialog(); //show the color picker

            if (res != null)
            {
                if((bool)res) //if the user selected a new color
                    rect.Fill = new SolidColorBrush(cw.SelectedColor); //set the rectangle to use the new color
            }
        }

        #region PropertyChanged stuff
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Fires the PropertyChanged event with the supplied property name
        /// </summary>
        /// <param name="propName">name of the property to notify about</param>
        protected void Notify(string propName)
        {
            // With no subscribers the event is null, and this check avoids invoking it then.
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propName));
        }
        #endregion 
    }
}

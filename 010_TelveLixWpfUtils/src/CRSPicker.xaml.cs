using System.Linq;
using System.Windows;
using System.Xml.Linq;

namespace TelveLix.WpfUtils
{
    /// <summary>
    /// Lets the user pick a CRS from the srs.xml list or enter WKT. OK closes with true only once
    /// a list entry is selected or, for custom WKT, some text is entered.
    /// </summary>
    public partial class CRSPicker : Window
    {
        public CRSPicker()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Fills the list from srs.xml: &lt;srs&gt;&lt;crs code="4326" name="WGS 84" /&gt;...&lt;/srs&gt;.
        /// </summary>
        public void Init(string srsXmlPath)
        {
            foreach (XElement crs in XDocument.Load(srsXmlPath).Root.Elements("crs"))
            {
                listBoxCRS.Items.Add(new CRS((string)crs.Attribute("code"), (string)crs.Attribute("name")));
            }
        }

        public bool IsCustomWKT
        {
            get { return radioButtonWKT.IsChecked == true; }
            set { radioButtonWKT.IsChecked = value; radioButtonList.IsChecked = !value; }
        }

        public string WKT
        {
            get { return textBoxWKT.Text; }
            set { textBoxWKT.Text = value; }
        }

        /// <summary>
        /// The selected list entry. Setting selects the entry with the same code, adding it when
        /// the list has none.
        /// </summary>
        public CRS CRS
        {
            get { return (CRS)listBoxCRS.SelectedItem; }
            set
            {
                CRS item = listBoxCRS.Items.Cast<CRS>().FirstOrDefault(c => c.Code == value.Code);
                if (item == null)
                {
                    listBoxCRS.Items.Add(item = value);
                }
                listBoxCRS.SelectedItem = item;
                listBoxCRS.ScrollIntoView(item);
            }
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            if (IsCustomWKT ? WKT.Trim().Length > 0 : CRS != null)
            {
                DialogResult = true;
            }
        }
    }
}

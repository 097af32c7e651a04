using System.Windows;
using System.Windows.Controls;

namespace TelveLix.GeoViewer.UI
{
    /// <summary>
    /// A question with up to three answers. A null label hides its button; a null neverShowAgain
    /// hides the "Don't ask again" box.
    /// </summary>
    public partial class ConfirmationDialog : Window
    {
        /// <summary>
        /// Yes, OK and YES are all the first button; No is the second, Cancel the third.
        /// </summary>
        public enum Result
        {
            Yes,
            OK = Yes,
            YES = Yes,
            No,
            Cancel
        }

        /// <summary>
        /// Null until a button is pressed, so closing the window gives no answer.
        /// </summary>
        public Result? Response { get; private set; }

        public bool? NeverShowAgain { get; private set; }

        /// <summary>
        /// When neverShowAgain is true the user has asked not to be asked: Response is preset to No
        /// (the second button, e.g. "Don't Save") and the dialog need not be shown.
        /// </summary>
        public ConfirmationDialog(Window parent, string title, string text, string button1Label, string button2Label, string button3Label, bool? neverShowAgain)
        {
            InitializeComponent();

            Owner = parent;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            Title = title;
            textBlockMessage.Text = text;

            SetButton(button1, button1Label);
            SetButton(button2, button2Label);
            SetButton(button3, button3Label);

            NeverShowAgain = neverShowAgain;
            checkBoxNeverShowAgain.IsChecked = neverShowAgain;
            if (!neverShowAgain.HasValue)
            {
                checkBoxNeverShowAgain.Visibility = Visibility.Collapsed;
            }
            if (neverShowAgain == true)
            {
                Response = Result.No;
            }
        }

        private static void SetButton(Button button, string label)
        {
            if (label == null)
            {
                button.Visibility = Visibility.Collapsed;
            }
            else
            {
                button.Content = label;
            }
        }

        private void SetResponse(Result response)
        {
            Response = response;
            if (NeverShowAgain.HasValue)
            {
                NeverShowAgain = checkBoxNeverShowAgain.IsChecked == true;
            }
        }

        private void button1_Click(object sender, RoutedEventArgs e)
        {
            SetResponse(Result.Yes);
            DialogResult = true;
        }

        private void button2_Click(object sender, RoutedEventArgs e)
        {
            SetResponse(Result.No);
            DialogResult = true;
        }

        /// <summary>
        /// IsCancel closes the dialog after this handler has run.
        /// </summary>
        private void button3_Click(object sender, RoutedEventArgs e)
        {
            SetResponse(Result.Cancel);
        }
    }
}

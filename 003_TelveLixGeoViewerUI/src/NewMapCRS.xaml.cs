/*
 * Shows a modal window listing the given layers by name, each with its full name as a tooltip, and
 * reports the user's choice through DialogResult. It also exposes two bindable settings, an on/off
 * flag and a frequency clamped to 0 through 365, which raise PropertyChanged when they change.
 */
using TelveLix.GeoViewer.Library;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace TelveLix.GeoViewer.UI
{
    public partial class NewMapCRS : Window, INotifyPropertyChanged
    {
        //***************************************************************
        // INotifyPropertyChanged
        // Public event(s)...
        // Protected method(s)...
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged only when something is subscribed, passing the property name so
        /// bindings refresh that one value.
        /// </summary>
        protected virtual void Notify(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public NewMapCRS(Window main, List<IncompatibleLayer> incompatibleLayers)
        {
            InitializeComponent();
            this.Owner = main;
            this.buttonCancel.Click += buttonCancel_Click;
            this.buttonOK.Click += buttonOK_Click;
            // The window is its own data context, so XAML bindings resolve against DoAutoUpdates
            // and AutoUpdateFrequency.
            this.DataContext = this;
            foreach (IncompatibleLayer layer in incompatibleLayers)
            {
                ListBoxItem item = new ListBoxItem();
                item.Content = layer.LayerName;
                item.ToolTip = layer.Layer.FullName;
                this.listBoxIncompatible.Items.Add(item);
            }
        }

        /// <summary>
        /// Setting DialogResult closes the window, and ShowDialog returns false.
        /// </summary>
        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            //User refuses to swtich views
            this.DialogResult = false;
        }

        /// <summary>
        /// ShowDialog returns true to the caller.
        /// </summary>
        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            //User agrees to switch view
            this.DialogResult = true;
        }

        private bool m_doAutoUpdates;
        public bool DoAutoUpdates
        {
            set
            {
                if (value != m_doAutoUpdates)
                {
                    m_doAutoUpdates = value;
                    this.Notify("DoAutoUpdates");
                }
            }
            get { return this.m_doAutoUpdates; }
        }

        private int m_autoUpdateFrequency;
        public int AutoUpdateFrequency
        {
            set
            {
                // The comparison uses the raw value, before clamping. With 365 stored, setting 400
                // still passes, gets clamped back to 365 and raises a notification although
                // nothing changed. Setting -5 stores 0.
                if (value != m_autoUpdateFrequency)
                {
                    m_autoUpdateFrequency = value;
                    if (m_autoUpdateFrequency < 0)
                    {
                        m_autoUpdateFrequency = 0;
                    }
                    if (m_autoUpdateFrequency > 365)
                    {
                        m_autoUpdateFrequency = 365;
                    }
                    this.Notify("AutoUpdateFrequency");
                }
            }
            get { return m_autoUpdateFrequency; }
        }
    }
}

/*
 * Code-behind for a modal message window with an OK button and a show-again choice. Its text,
 * button labels and flags are dependency properties, and the window binds its own controls to them
 * by making itself the DataContext.
 */
using System.Windows;
using System.Windows.Controls;

namespace TelveLix.GeoViewer.Library
{
  public partial class MessageBoxShowAgain : Window
  {
    /// <summary>
    /// Defaults to true until it is set in code or through a binding on this window.
    /// </summary>
    public static readonly DependencyProperty ShowAgainProperty = DependencyProperty.Register( "ShowAgain", typeof( bool ), typeof( MessageBoxShowAgain ), new PropertyMetadata( true ) );

    public bool ShowAgain {
      get { return ( bool )this.GetValue( ShowAgainProperty ); }
      set { this.SetValue( ShowAgainProperty, value ); }
    }

    /// <summary>
    /// Defaults to false; the HideCancelButton wrapper below reads and writes it.
    /// </summary>
    public static readonly DependencyProperty HideCancelButtonProperty = DependencyProperty.Register( "HideCancelButton", typeof( bool ), typeof( MessageBoxShowAgain ), new PropertyMetadata( false ) );

    /// <summary>
    /// Reads HideShowAgainProperty, which is declared below. Static field initializers run before
    /// any instance exists, so the property is registered before this getter can run.
    /// </summary>
    public bool HideShowAgain {
      get { return ( bool )this.GetValue( HideShowAgainProperty ); }
      set { this.SetValue( HideShowAgainProperty, value ); }
    }

    public static readonly DependencyProperty HideShowAgainProperty = DependencyProperty.Register( "HideShowAgain", typeof( bool ), typeof( MessageBoxShowAgain ), new PropertyMetadata( false ) );

    public bool HideCancelButton {
      get { return ( bool )this.GetValue( HideCancelButtonProperty ); }
      set { this.SetValue( HideCancelButtonProperty, value ); }
    }

    /// <summary>
    /// Message defaults to an empty string, and the button labels default to "OK" and "Cancel".
    /// </summary>
    public static readonly DependencyProperty MessageProperty = DependencyProperty.Register( "Message", typeof( string ), typeof( MessageBoxShowAgain ), new PropertyMetadata( "" ) );

    public string Message {
      get { return ( string )this.GetValue( MessageProperty ); }
      set { this.SetValue( MessageProperty, value ); }
    }

    public static readonly DependencyProperty OkTextProperty = DependencyProperty.Register( "OkText", typeof( string ), typeof( MessageBoxShowAgain ), new PropertyMetadata( "OK" ) );

    public string OkText {
      get { return ( string )this.GetValue( OkTextProperty ); }
      set { this.SetValue( OkTextProperty, value ); }
    }

    public static readonly DependencyProperty CancelTextProperty = DependencyProperty.Register( "CancelText", typeof( string ), typeof( MessageBoxShowAgain ), new PropertyMetadata( "Cancel" ) );

    public string CancelText {
      get { return ( string )this.GetValue( CancelTextProperty ); }
      set { this.SetValue( CancelTextProperty, value ); }
    }

    public MessageBoxShowAgain() {
      InitializeComponent();

      // Making the window its own DataContext lets bindings in its markup reach these properties
      // by name.
      this.DataContext = this;
      // The window is centered over its Owner window.
      this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
    }

    private void OkButton_Click( object sender, RoutedEventArgs e )
    {
      // Setting DialogResult to true closes a window shown with ShowDialog and makes that call
      // return true.
      this.DialogResult = true;
    }
  }
}

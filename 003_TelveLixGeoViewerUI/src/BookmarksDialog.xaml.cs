using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace TelveLix.GeoViewer.UI {

  /// <summary>
  /// Window hosting the bookmarks control.
  /// </summary>
  public partial class BookmarksDialog : Window
  {
    /// <summary>
    /// Created by the DisplayHelper -- there is both a local and a remote version of the
    /// bookmarks dialog, so we pass in the dispatch to fit either one of those.
    /// </summary>
    /// <param name="localDispatch"></param>
    /// <param name="exportCb"></param>
    /// <param name="printCb"></param>
    public BookmarksDialog(IBookmarksDispatch localDispatch, System.Action<Extent> exportCb, System.Action<Extent> printCb)
    {
      InitializeComponent();
      this.BookmarksControl.Init(localDispatch, exportCb, printCb, this);
    }

    // Because the DisplayHelper is counting on calling show on this, we don't want to do
    // it and have it disappear.  Let's just make it hidden, instead.  There is a close button
    // on the inner bookmarks control that calls close() on this window.  The display helper
    // will re-open the bookmarks dialog if you perform an action on one of the bookmarks.
    private void Window_Closing(object sender, 
      System.ComponentModel.CancelEventArgs e)
    {
      e.Cancel = true;
      this.Visibility = Visibility.Hidden;
      // The control is de-initialised on every hide, so it must be set up again before it is
      // reused.
      this.BookmarksControl.DeInit();
    }
  }
}

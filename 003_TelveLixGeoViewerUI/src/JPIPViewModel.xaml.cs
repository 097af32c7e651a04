/*
 * Holds the state of the JPIP open dialog and turns it into a host, a port and a list of image
 * sources. In direct mode the source comes from the path of the typed URL; in the other mode it
 * comes from the items and tree node selected in an attached express server browser, which
 * UpdateSelected copies in. Running GetLayersCommand validates the result and reports success or
 * failure through CloseAction, which the owning view must set first. The string indexer gives
 * binding-time validation of Url.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using TelveLix.GeoViewer.Library;
using TelveLix.GeoViewer.Types;

namespace TelveLix.GeoViewer.UI
{
  public class JPIPViewModel : NotifyPropertyChangedHelper, System.ComponentModel.IDataErrorInfo
  {
    public int errorCount = 0;
    public static String validUriSuggestion = "JPIP URL must be in the form http://<host>[:port]"
                                                 + Environment.NewLine +
                                              "where the port is optional and defaults to 9013. Examples:" +
                                              Environment.NewLine +
                                              "http://jpip.example:9013" + Environment.NewLine +
                                              "http://jpip.example";
    private MruList m_jpipMrus;
    private MruList m_expressServerMrus;
    private ExpressServerBrowser m_expressServerBrowser;
    private JpipSelectionMode m_selectionMode;
    private IList m_selectedItems;

    public MruList JpipMRUs
    {
      get { return m_jpipMrus; }
      set
      {
        m_jpipMrus = value;
        Notify("JpipMRUs");
      }
    }

    public MruList ExpressServerMRUs
    {
      get { return m_expressServerMrus; }
      set 
      {
        m_expressServerMrus = value;

        // The browser may not be attached yet; InitExpressBrowserControl then pushes the current
        // list when it is.
        if (m_expressServerBrowser != null)
          m_expressServerBrowser.MRUs = m_expressServerMrus;

        Notify("ExpressServerMRUs");
      }
    }

    public List<string> Sources { get; set; }

    public int Port { get; set; }

    public JpipSelectionMode SelectionMode
    {
      get { return m_selectionMode; }
      set 
      {
        m_selectionMode = value;
        Notify("SelectionMode");
      }
    }

    public IList SelectedItems
    {
      get { return m_selectedItems; }
      set 
      {
        m_selectedItems = value;
        Notify("SelectedItems");
      }
    }

    public TreeViewItem SelectedTreeNode { get; set; }

    private int m_timeout;
    public int Timeout
    {
      get
      {
        return m_timeout;
      }
      set
      {
        m_timeout = value;
        Notify("Timeout");
      }
    }

    private string m_url;
    public string Url {
      get
      {
        return m_url;
      }
      set
      {
        m_url = value;
        Notify("Url");
      }
    }

    public JPIPViewModel():base(Dispatcher.CurrentDispatcher)
    {
      Url = string.Empty;
      Sources = null;
      Port = 0;
      SelectionMode = JpipSelectionMode.Direct;
      Notify("IsJpip");
      Timeout = 10000;
    }

    /// <summary>
    /// Must run before UpdateSelected, which reads the browser stored here.
    /// </summary>
    public void InitExpressBrowserControl(ExpressServerBrowser browserControl)
    {
      m_expressServerBrowser = browserControl;
      m_expressServerBrowser.MRUs = ExpressServerMRUs;
      UpdateSelected();
    }

    public Action<bool> CloseAction { get; set; }

    public void UpdateSelected()
    {
      SelectedItems = m_expressServerBrowser.SelectedItems;
      SelectedTreeNode = m_expressServerBrowser.SelectedTreeNode;
      Notify("SelectedItems");
      Notify("SelectedTreeNode");
    }

    public System.Windows.Input.ICommand GetLayersCommand
    {
      // Each read wraps GetLayers in a new command that can always execute.
      get { return new DelegateCommand(GetLayers); }
    }

    private void GetLayers()
    {
      Sources = new List<string>();
      string url = string.Empty;
      Uri uri;

      if (SelectionMode == JpipSelectionMode.Direct)
      {
        if (Uri.TryCreate(Url, UriKind.Absolute, out uri))
        {
          Sources.Add(uri.LocalPath.TrimStart(new char[] { '/' }));
          url = Url;
        }
        else
        {
          // An unparsable URL leaves Sources empty, so the checks below end in failure.
          url = Url.ToLowerInvariant();
        }
      }
      else
      {
        if (SelectedItems != null)
        {
          foreach (var item in SelectedItems)
          {
            // Each selected entry is treated as a ListBoxItem whose content names an image under
            // the selected tree node, and the source becomes catalog/imagepath.
            var content = ((ListBoxItem)item).Content.ToString();
            var node = SelectedTreeNode;
            var catalogName = ExpressServerBrowser.GetCatalogName(node);
            var imageName = catalogName + "/" + ExpressServerBrowser.GetImagePath(node, content);
            Sources.Add(imageName);
          }
        }
        url = ExpressServerBrowser.GetJpipUrlWithPort(SelectedTreeNode);
      }

      if (Uri.TryCreate(url, UriKind.Absolute, out uri))
      {
        // Only plain http is accepted, in any letter case.
        if (uri.IsAbsoluteUri && !String.Equals(uri.Scheme, "http", StringComparison.CurrentCultureIgnoreCase))
        {
          CloseAction(false);
        }
        else if (String.IsNullOrEmpty(uri.Host) || Sources.Count == 0 || Sources.Any(str => String.IsNullOrEmpty(str)))
        {
          CloseAction(false);
        }
        else
        {
          // On success Url is overwritten with the host alone, so callers read the host from Url
          // and the port from Port.
          Url = uri.Host;
          Port = uri.Port;
          if (uri.IsDefaultPort && !uri.OriginalString.Contains(":80"))
          {
            Port = 9013;
          }
          CloseAction(true);
        }
      }
      else
      {
        CloseAction(false);
      }
    }

    public string Error
    {
      // There is no object-level error; validation is done per property through the indexer.
      get { return null; }
    }

    public string this[string propertyName]
    {
      get
      {
        // Only Url is validated: a non-http scheme or an unparsable value yields a message, and
        // anything else yields null.
        if (propertyName == "Url")
        {
          Uri uri;
          if (Uri.TryCreate(Url, UriKind.Absolute, out uri))
          {
            if (uri.IsAbsoluteUri && uri.Scheme != "http")
            {
              return "http is required for the scheme (no SSL)";
            }
          }
          else
          {
            return validUriSuggestion;
          }
        }
        return null;
      }
    }
  }

  /// <summary>
  /// Minimal ICommand that runs a fixed action and always reports that it can execute.
  /// </summary>
  public class DelegateCommand : ICommand
  {
    private readonly Action _action;

    public DelegateCommand(Action action)
    {
      _action = action;
      var ce = CanExecuteChanged;
      if (ce != null)
        ce(this, new EventArgs());
    }

    #region System.Windows.Input.ICommand Members
    public void Execute(object parameter)
    {
      _action();
    }

    public bool CanExecute(object parameter)
    {
      return true;
    }

    public event EventHandler CanExecuteChanged;
    #endregion
  }
}

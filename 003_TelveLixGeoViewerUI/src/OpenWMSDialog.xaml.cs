/*
 * A WPF dialog for choosing layers from a WMS server, plus a tooltip converter that lists a
 * layer's SRS codes and a validation rule for the server URL. Connecting parses the typed URL,
 * keeps the non-WMS query parameters, fetches the capabilities and fills the format combo. Adding,
 * removing or reordering layers rebuilds the EPSG combo from the SRS codes that every chosen layer
 * shares. OK copies the chosen layers, EPSG and format into the public properties. A flag ties the
 * capability data to the URL: any change to the URL clears the fetched data and the layer
 * selection once, until the next successful connect.
 */
namespace TelveLix.GeoViewer.UI
{
  using TelveLix.GeoViewer.Base;
  using TelveLix.GeoViewer.Library;
  using TelveLix.GeoViewer.UI.Properties;
  using System;
  using System.Collections.Generic;
  using System.Diagnostics;
  using System.Diagnostics.CodeAnalysis;
  using System.Globalization;
  using System.Linq;
  using System.Text;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Data;
  using ValidationRule = System.Windows.Controls.ValidationRule;

  /// <summary>
  /// Interaction logic for OpenWMSDialog.xaml
  /// </summary>
  public partial class OpenWMSDialog : Window
  {
    /// <summary>
    /// Shared with WmsUrlRule, which returns it as the error text when the URL cannot be parsed as
    /// an absolute URI.
    /// </summary>
    public static string validUriSuggestion = "URL must be in the form http://<server>[:port]/<absolute path>[?<parameters>]"
      + Environment.NewLine
      + "where the port and parameters are optional. Examples:"
      + Environment.NewLine
      + "http://wms.example:80/maps/iserv/ows?SERVICE=WMS&REQUEST=GetCapabilities"
      + Environment.NewLine
      + "http://wms.example/maps/iserv/ows"
      ;
    #region Constants
    private const string epsgToolTip = "Hint: For best performance select the EPSG code that matches the Map.";
    /// <summary>
    /// Placeholder for the EPSG combo while no layer is selected, so no shared SRS list exists yet.
    /// </summary>
    private const string epsgComboInit = "Select the first layer";
    /// <summary>
    /// Placeholder for the format combo until capabilities with at least one GetMap format have
    /// been fetched.
    /// </summary>
    private const string formatComboInit = "Connect to a server";
    private const string preferedGetMapFormat = "image/png";
    #endregion
    // Data

    #region Private Members
    private string m_SRS;
    private string m_getMapFormat;
    private WmsCapabilities m_capabilities;
    /// <summary>
    /// Filled only by buttonOK_Click, in list-box order, so callers read it after the dialog
    /// returns true.
    /// </summary>
    private List<LayerTagCollection> m_layers;
    private MruList m_mrus;
    /// <summary>
    /// True while nothing needs clearing; lets ClearCapabilitiesData run on every keystroke and do
    /// work only after a successful connect.
    /// </summary>
    private bool m_capabilitiesDataIsClear;
    #endregion

    public MruList MRUs
    {
      get { return m_mrus; }
      // A null list, or one with no strings, leaves the URL combo untouched; otherwise the combo
      // is refilled and the first string becomes both the selection and ServerURL.
      set
      {
        m_mrus = value;
        if ((m_mrus != null) && (m_mrus.MruStrings.Count > 0))
        {
          comboBoxUrl.Items.Clear();
          foreach (string mruUrl in m_mrus.MruStrings)
          {
            comboBoxUrl.Items.Add(mruUrl);
          }
          comboBoxUrl.SelectedIndex = 0;
          ServerURL = comboBoxUrl.Items[0].ToString();
        }
      }
    }
    public WmsCapabilities Capabilities
    {
      get { return m_capabilities; }
    }

    public string ServerURL
    {
      get;
      set;
    }

    public string UserParams
    {
      get;
      private set;
    }

    public string ServerAuthorityPath
    {
      get;
      private set;
    }

    public string SRS
    {
      get { return m_SRS; }
    }
    public string GetMapFormat
    {
      get { return m_getMapFormat; }
    }

    // Properties
    public List<LayerTagCollection> Layers
    {
      get { return m_layers; }
    }

    // Construction
    public OpenWMSDialog(int timeout, WKT currentMap)
    {
      InitializeComponent();
      // Goes through the MRUs setter, which does nothing for null, so the combo keeps its XAML
      // items.
      MRUs = null;
      ServerURL = string.Empty;
      m_SRS = string.Empty;
      m_capabilities = new WmsCapabilities();
      m_capabilities.Timeout = timeout;
      m_layers = new List<LayerTagCollection>();

      comboBoxEPSG.ToolTip = epsgToolTip;
      // for init of format combo
      this.PopulateFormatComboBox();


      textBlockEPSGLabel.ToolTip = epsgToolTip;

      m_SRS = string.Empty;
      m_getMapFormat = string.Empty;
      m_capabilitiesDataIsClear = true;
      // The hint picks the EPSG preselected later: a null map, or empty text with no code, gives
      // "not set"; a code of zero or less with text gives "custom"; otherwise the number, e.g.
      // 4326, which PopulateEPSGComboBox looks for as "EPSG:4326".
      if (currentMap == null ||
        (currentMap != null && string.IsNullOrEmpty(currentMap.ToString()) && currentMap.EPSG <= 0))
      {
        this.MapEPSGHint = "not set";
      }
      else if (currentMap.EPSG <= 0 && !string.IsNullOrEmpty(currentMap.ToString()))
      {
        this.MapEPSGHint = "custom";
      }
      else
      {
        this.MapEPSGHint = currentMap.EPSG.ToString();
      }
      this.SetEPSGLabel();
      this.PopulateEPSGComboBox(null);

      DataContext = this;
    }

    private void SetEPSGLabel()
    {
      textBlockEPSGLabel.Content = string.Format("Select EPSG (Map EPSG is {0})", this.MapEPSGHint);
    }

    public string MapEPSGHint
    {
      get;
      set;
    }

    private void buttonOK_Click(object sender, RoutedEventArgs e)
    {
      // The EPSG combo has no selection when the selected layers share no "EPSG:" code, because
      // PopulateEPSGComboBox then adds no items.
      if (null == comboBoxEPSG.SelectedValue)
      {
        Messenger.Message(this, "Cannot Open Layers", "The selected layers do not share an EPSG code.");
        return;
      }
      // Layers is appended to, not replaced, in the list-box order the user arranged with the move
      // buttons.
      foreach (LayerTagCollection layer in listBoxSelectedLayers.Items)
      {
        Layers.Add(layer);
      }
      m_SRS = comboBoxEPSG.SelectedValue.ToString();
      m_getMapFormat = comboBoxFormat.SelectedValue.ToString();
      DialogResult = true;
    }

    private void buttonConnect_Click(object sender, RoutedEventArgs e)
    {
      string msg = string.Empty;
      // Old capabilities, selected layers and combos are dropped before any new request, so a
      // failed connect leaves no data from a previous server.
      ClearCapabilitiesData();

      Uri uri;
      bool r = Uri.TryCreate(comboBoxUrl.Text, UriKind.Absolute, out uri);
      // Only absolute http URIs are accepted, the same test WmsUrlRule applies; anything else
      // returns without a message.
      if (!r ||
        (uri.IsAbsoluteUri && uri.Scheme != "http"))
      {
        return;
      }
      this.ServerAuthorityPath = uri.Authority + uri.AbsolutePath;
      // we are not using user:password@ syntax in authority.  we will save it for later.
      // also, by standard, we discard the fragment
      var systemParams = new string[] {
        "SERVICE", "REQUEST", "STYLES", "HEIGHT", "WIDTH", "VERSION", "EXCEPTIONS", "LAYERS", "FORMAT", "BBOX", "SRS" } ;
      string query = uri.Query;
      query = query.TrimStart(new char[] { '?' });
      var parameters = query.Split(new char[] { '&' });
      StringBuilder userParamsBuilder = new StringBuilder();
      // Keeps only name=value pairs whose name is not in systemParams; with the example above only
      // "&MAP=x" survives. A pair with no "=" or with two (such as "a=b=c") splits into a count
      // other than 2 and is dropped.
      foreach (var param in parameters)
      {
        var nameValue = param.Split(new char[] { '=' });
        if (null != nameValue // can't run into this, but ??
          && 2 == nameValue.Count() // user-settable param has been set
          // and is not a system param
          && !systemParams.Contains(nameValue[0], new CaseInsensitiveCompare()))
        {
          userParamsBuilder.Append("&" + nameValue[0] + "=" + nameValue[1]);
        }
      }
      // Reset so that a URL with no user parameters passes null, not the previous server's
      // parameters, to BuildGetCapabilitiesUrl.
      this.UserParams = null;
      if (0 < userParamsBuilder.Length)
      {
        this.UserParams = userParamsBuilder.ToString();
      }


      // The request URL is rebuilt from the stripped authority-path and the kept user parameters;
      // msg receives the error text on failure.
      if (m_capabilities.GetCapabilities(
        WMSLayerRecord.BuildGetCapabilitiesUrl(
          this.ServerAuthorityPath, this.UserParams),
        ref msg))
      {
        this.PopulateFormatComboBox();
        m_mrus.Add(this.ServerURL);
        // Marks the dialog as holding server data, so the next URL edit or selection clears it.
        m_capabilitiesDataIsClear = false;
      }
      else
      {
        Messenger.Error(this, Properties.Resources.STR_GEO_EXPRESS_VIEW, Properties.Resources.STR_WMS_COULDNT_QUERY, msg);
        Trace.TraceError(msg);
      }
    }

    private void ClearCapabilitiesData()
    {
      if (!m_capabilitiesDataIsClear)
      {
        m_capabilities.ClearCapabilities();
        listBoxSelectedLayers.Items.Clear();
        this.PopulateEPSGComboBox(null);
        this.PopulateFormatComboBox();
        m_capabilitiesDataIsClear = true;
      }
    }

    private void buttonAddLayer_Click(object sender, RoutedEventArgs e)
    {
      // The candidate is checked against the layers already in the list; a tree node that is not a
      // LayerTagCollection gives null, and AddTag then does nothing.
      LayerTagCollection tag = treeViewServer.SelectedItem as LayerTagCollection;
      var layerSRS = GetLayerSrsIntersection(tag);
      // AddTag will disable "OK" if the addition of this tag causes
      // no shared EPSGs.
      this.AddTag(tag, layerSRS);
      // Recomputed without the candidate so the EPSG combo reflects the list as it now is, whether
      // or not the candidate was added.
      PopulateEPSGComboBox(GetLayerSrsIntersection(null));
      buttonOK.Focus();
    }

    private void AddTag(LayerTagCollection tag, string[] comboSrsList)
    {
      if (null != tag)
      {
        // An empty intersection means the candidate shares no SRS with every selected layer, so it
        // is refused with a message.
        if ((null != comboSrsList) && (comboSrsList.Count() > 0))
        {
          if (listBoxSelectedLayers.Items.IndexOf(tag) < 0)
          {
            listBoxSelectedLayers.Items.Add(tag);
          }
          else
          {
            this.LayerAlreadySelected(tag);
          }
        }
        else
        {
          this.LayerEPSGIncompatible(tag);
        }
      }
    }

    void LayerAlreadySelected(LayerTagCollection tag)
    {
      Messenger.Message(this, "Cannot Add Layer", string.Format(
        "Layer \"{0}\" is already selected.", tag.LayerTitle
        ));
    }

    void LayerEPSGIncompatible(LayerTagCollection tag)
    {
      Messenger.Message(this, "Cannot Add Layer", string.Format(
        "Layer \"{0}\" does not support an SRS in common with the currently selected layers.", tag.LayerTitle));
    }

    private void buttonAddChildren_Click(object sender, RoutedEventArgs e)
    {
      LayerTagCollection tag = treeViewServer.SelectedItem as LayerTagCollection;
      if (null != tag)
      {
        // foreach root node, go through children and add selected children to selection
        foreach (LayerTagCollection child in tag.Children)
        {
          // Children with an empty LayerName are skipped. Each child is checked against the list
          // as it grows, so a later child must also share an SRS with children added before it.
          if (child.LayerName.Length > 0)
          {
            var layerSRS = GetLayerSrsIntersection(child);
            if (null == layerSRS || layerSRS.Count() == 0)
            {
              this.LayerEPSGIncompatible(child);
              continue;
            }
            if (listBoxSelectedLayers.Items.IndexOf(child) < 0)
            {
              listBoxSelectedLayers.Items.Add(child);
            }
            else
            {
              this.LayerAlreadySelected(child);
            }
          }
        }
      }
      PopulateEPSGComboBox(GetLayerSrsIntersection(null));
      buttonOK.Focus();
    }

    private void buttonDelete_Click(object sender, RoutedEventArgs e)
    {
      if (listBoxSelectedLayers.SelectedItems.Count > 0)
      {
        // copy the selection of items that need to be deleted
        object[] coll = new object[listBoxSelectedLayers.SelectedItems.Count];
        listBoxSelectedLayers.SelectedItems.CopyTo(coll, 0);

        foreach (object item in coll)
        {
          listBoxSelectedLayers.Items.Remove(item);
        }
      }

      PopulateEPSGComboBox(GetLayerSrsIntersection(null));
    }

    private void PopulateEPSGComboBox(string[] SRSs)
    {
      comboBoxEPSG.Items.Clear();
      if (null == SRSs)
      {
        comboBoxEPSG.Items.Add(epsgComboInit);
      }
      else
      {
        foreach (string srs in SRSs)
        {
          // Only codes with the ordinal "EPSG:" prefix are offered, so CRS-style codes in the
          // intersection never appear.
          if (srs.StartsWith("EPSG:", StringComparison.Ordinal))
          {
            comboBoxEPSG.Items.Add(srs);
          }
        }
      }
      // below sets selected index if found, no matter koncat the property values for entries
      int curr = comboBoxEPSG.Items.IndexOf("EPSG:" + this.MapEPSGHint);
      if (curr < 0)
      {
        curr = 0;
      }
      comboBoxEPSG.SelectedIndex = curr;
    }

    /// <summary>
    /// Called with a candidate layer to test an addition, or with null to describe the current
    /// selection. Each layer contributes its SRS list and the lists are intersected in turn,
    /// stopping early once empty. E.g. a candidate with {EPSG:4326, EPSG:3857} and one selected
    /// layer with {EPSG:3857, CRS:84} gives {EPSG:3857}. Returns null when there is no candidate
    /// and the list is empty, which makes PopulateEPSGComboBox show its placeholder.
    /// </summary>
    private string[] GetLayerSrsIntersection(LayerTagCollection tag)
    {
      // also must go through layers in addition to layer selected
      List<List<string>> lists = new List<List<string>>();
      List<string> list;
      // when intersecting, do a big outer list of list
      // if it has content, add it to the list of sets to intersect
      if (null != tag)
      {
        list = new List<string>();
        foreach (string s in tag.SRSs)
        {
          list.Add(s);
        }
        lists.Add(list);
      }
      foreach (LayerTagCollection selectedTag in listBoxSelectedLayers.Items)
      {
        list = new List<string>();
        foreach (string srs in selectedTag.SRSs)
        {
          var query = from n in selectedTag.BoundingBoxes where n.SRS == srs select n;
          if (null != query)
          {
            list.Add(srs);
          }
        }
        lists.Add(list);
      }
      if (lists.Count > 0)
      {
        var mostRecentIntersection = lists[0];
        for (int i = 1; i < lists.Count && 0 < mostRecentIntersection.Count; i++)
        {
          var comp = mostRecentIntersection.Intersect(lists[i]);
          // and now make it a list so we can operate on it
          var intersection = new List<string>();
          foreach (string s in comp)
          {
            intersection.Add(s);
          }
          mostRecentIntersection = intersection;
        }
        var sortedComp = from n in mostRecentIntersection orderby n select n;
        // Sorted ordinally by the orderby and de-duplicated, so combo entries are unique and in a
        // stable order.
        return sortedComp.Distinct().ToArray<string>();
      }
      return null;
    }

    private void PopulateFormatComboBox()
    {
      string[] knownMapFormats = {"image/bmp",
        preferedGetMapFormat,
        "image/gif",
        "image/jpeg",
        preferedGetMapFormat,
        "image/tiff",
        "image/geotiff" };
      comboBoxFormat.Items.Clear();
      // Before a connect, or after a clear, the capabilities hold no formats and the placeholder
      // is shown; otherwise only server formats that also appear in knownMapFormats are listed.
      if (m_capabilities.GetMapFormats.Count == 0)
      {
        comboBoxFormat.Items.Add(formatComboInit);
      }
      else
      {
        foreach (string knownFormat in m_capabilities.GetMapFormats)
        {
          if (knownMapFormats.Contains(knownFormat))
          {
            comboBoxFormat.Items.Add(knownFormat);
          }
        }
      }
      // image/png is preselected when the server offers it; otherwise the first listed entry is
      // used.
      int curr = comboBoxFormat.Items.IndexOf(preferedGetMapFormat);
      if (curr < 0)
      {
        curr = 0;
      }
      comboBoxFormat.SelectedIndex = curr;
    }

    /// <summary>
    /// Up is enabled only when the selection is one contiguous run not touching the top. E.g.
    /// indices 1,2,3 span 3 for 3 items and enable it; indices 1 and 3 span 3 for 2 items and
    /// disable it; any selected index 0 disables it at once.
    /// </summary>
    private void setUpButtonEnabledState(ListBox listBoxSelectedLayers)
    {
      int count = listBoxSelectedLayers.Items.Count;
      int minIndex = count - 1;
      int maxIndex = 0;

      if (count < 2)
      {
        this.buttonMoveUp.IsEnabled = false;
        return;
      }
      foreach (object o in listBoxSelectedLayers.SelectedItems)
      {
        var curr = listBoxSelectedLayers.Items.IndexOf(o);
        minIndex = Math.Min(minIndex, curr);

        if (0 == minIndex)
        {
          // we're at the top, going up would be impossible.
          // because our min and max values drive continuing validation code,
          // we need to break appropriately.
          // the return could cause some trouble, as there may be
          // some visual glitches floating around. braek was a nicer choice but not examined deeply
          // so alteration is tricky.
          this.buttonMoveUp.IsEnabled = false;
          return;
        }
        maxIndex = Math.Max(maxIndex, curr);
      }
      if (((maxIndex - minIndex) + 1) == listBoxSelectedLayers.SelectedItems.Count)
      {
        this.buttonMoveUp.IsEnabled = true;
        return;
      }
      this.buttonMoveUp.IsEnabled = false;
    }

    /// <summary>
    /// Mirror of the up check: a selected last item (index above count - 2) disables Down, and a
    /// gap in the selection disables it too.
    /// </summary>
    private void setDownButtonEnabledState(ListBox listBoxSelectedLayers)
    {
      int count = listBoxSelectedLayers.Items.Count;
      int minIndex = count - 1;
      int maxIndex = 0;

      if (count < 2)
      {
        this.buttonMoveDown.IsEnabled = false;
        return;
      }
      foreach (object o in listBoxSelectedLayers.SelectedItems)
      {
        var curr = listBoxSelectedLayers.Items.IndexOf(o);
        minIndex = Math.Min(minIndex, curr);
        maxIndex = Math.Max(maxIndex, curr);
        if (maxIndex > (count - 2))
        {
          this.buttonMoveDown.IsEnabled = false;
          return;
        }
      }
      if (((maxIndex - minIndex) + 1) == listBoxSelectedLayers.SelectedItems.Count)
      {
        this.buttonMoveDown.IsEnabled = true;
        return;
      }
      this.buttonMoveDown.IsEnabled = false;
    }

    private void listBoxSelectedLayers_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      ListBox listbox = sender as ListBox;
      if (null != listbox)
      {
        this.setUpButtonEnabledState(listbox);
        this.setDownButtonEnabledState(listbox);
      }
    }

    /// <summary>
    /// The selected block is removed, then reinserted one place above or below its lowest index.
    /// E.g. in A B C D with C selected: Up removes C (index 2) and inserts at 1, giving A C B D;
    /// Down inserts at 3 into A B D, giving A B D C. The enable checks keep the block contiguous
    /// and inside the list, which this index arithmetic relies on.
    /// </summary>
    private void MoveSelectedLayers(MoveDirection direction)
    {
      object[] coll = new object[listBoxSelectedLayers.SelectedItems.Count];
      listBoxSelectedLayers.SelectedItems.CopyTo(coll, 0);
      if (coll.Length == 0)
      {
        return;
      }
      int count = listBoxSelectedLayers.Items.Count - 1;
      int minIndex = count;
      foreach (object o in coll)
      {
        var curr = listBoxSelectedLayers.Items.IndexOf(o);
        minIndex = Math.Min(minIndex, curr);
        listBoxSelectedLayers.Items.RemoveAt(curr);
      }
      if (MoveDirection.Up == direction)
      {
        minIndex--;
      }
      else
      {
        minIndex++;
      }
      // in both cases we insert after deletion before,
      // assuming below that the deletion process is as described.
      foreach (object o in coll)
      {
        listBoxSelectedLayers.Items.Insert(minIndex, o);
        // Reselecting each moved item keeps the block selected, which triggers the enable checks
        // again for the next move.
        listBoxSelectedLayers.SelectedItems.Add(o);
        minIndex++;
      }
      listBoxSelectedLayers.ScrollIntoView(listBoxSelectedLayers.SelectedItems[0]);
    }

    private void buttonMoveUp_Click(object sender, RoutedEventArgs e)
    {
      this.MoveSelectedLayers(MoveDirection.Up);
    }

    private void buttonMoveDown_Click(object sender, RoutedEventArgs e)
    {
      this.MoveSelectedLayers(MoveDirection.Down);
    }

    private void buttonServerCapabilities_Click(object sender, RoutedEventArgs e)
    {
      var d = new WmsCapabilitiesDialog()
      {
        Owner = this,
        WindowStartupLocation = WindowStartupLocation.CenterOwner,
      };
      // Shows the request URL and raw XML from the last capabilities fetch.
      d.labelServerUrl.Text = this.Capabilities.CapabilitiesURL;
      d.textBoxCapabilities.Text = this.Capabilities.CapabilitiesXml;
      d.ShowDialog();
    }

    private void comboBoxUrl_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      // Choosing another URL from the list invalidates any data fetched for the previous one.
      this.ClearCapabilitiesData();    
    }

    private void comboBoxUrl_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
    {
      // Typing into the URL box also invalidates the fetched data, before the typed text reaches
      // the box.
      this.ClearCapabilitiesData();
    }
  }

  [ValueConversion(typeof(LayerTagCollection), typeof(string))]
  public class SrsListToolTipConverter : IValueConverter
  {
    [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "2", Justification = "Has no bearing on our use-case.")]
    public object Convert(object value, Type targetType,
      object parameter, CultureInfo culture)
    {
      // Produces a tooltip with one SRS code per line; a layer with no codes shows "No SRS", and a
      // value that is not a LayerTagCollection gives an empty string.
      LayerTagCollection tag = value as LayerTagCollection;
      StringBuilder srsList = new StringBuilder();
      if (null != tag)
      {
        foreach (var srs in tag.SRSs)
        {
          if (0 < srsList.Length)
          {
            srsList.Append(System.Environment.NewLine);
          }
          srsList.Append(srs);
        }
        if (0 == srsList.Length)
        {
          srsList.Append("No SRS");
        }
      }
      return srsList.ToString();
    }

    [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic", Justification = "Subclasses must be non-static.")]
    public object ConvertBack(object value, Type targetType,
      object parameter, CultureInfo culture)
    {
      // One-way converter: a tooltip string cannot be turned back into a layer.
      throw new NotSupportedException();
    }
  }

  public class WmsUrlRule : ValidationRule
  {
    [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Has no bearing on our use-case.")]
    [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "2", Justification = "Has no bearing on our use-case.")]
    public override ValidationResult Validate(object value,
        CultureInfo cultureInfo)
    {
      Uri result;
      // The same absolute-URI and http-only test that buttonConnect_Click applies, so the binding
      // flags a URL before Connect silently ignores it.
      if (Uri.TryCreate((string)value, UriKind.Absolute, out result))
      {
        // Must check absolute second, because a relative URL, when testing for Uri.Scheme,
        // will result in a null reference when scheme checking.
        if (result.IsAbsoluteUri && result.Scheme != "http")
        {
          // non-ssl WMS: we are enforcing http for the getMap url
          return new ValidationResult(false, "http is required for the scheme (no SSL)");
        }
        return ValidationResult.ValidResult;
      }
      return new ValidationResult(false, OpenWMSDialog.validUriSuggestion);
    }
  }
}

/*
 * Shows tips and tricks as rich text, one tip at a time, from a tip list shared across dialogs.
 * Next and Previous step through the list, and All shows every tip in one document. Each tip's
 * text is markup. BuildFlowDocument wraps that markup in a FlowDocument root, names each
 * Hyperlink, loads the result through XamlReader and wires each link to open its target.
 * CurrentTip wraps at both ends, so navigation cycles. The dialog is its own DataContext, so the
 * ShowAtStartup checkbox binding sees PropertyChanged.
 */
namespace TelveLix.GeoViewer.UI
{
  using System;
  using System.ComponentModel;
  using System.Diagnostics;
  using System.IO;
  using System.Text;
  using System.Windows;
  using System.Windows.Documents;
  using System.Windows.Input;
  using System.Windows.Markup;
  using System.Xml;
  using System.Xml.Linq;

  /// <summary>
  /// Interaction logic for TipsAndTricksDialog.xaml
  /// </summary>
  public partial class TipsAndTricksDialog : Window, INotifyPropertyChanged
  {
    /// <summary>
    /// Created by the first dialog and reused by every later instance, so the tips are loaded once
    /// per process.
    /// </summary>
    private static TipManager s_tipManager;
    private bool m_showAtStartup;
    private int m_currentTip;

    public TipsAndTricksDialog()
    {
      InitializeComponent();

      if (s_tipManager == null)
      {
        s_tipManager = new TipManager();
      }
      
      this.DataContext = this;
      this.buttonNext.Click += new RoutedEventHandler(buttonNext_Click);
      this.buttonPrev.Click += new RoutedEventHandler(buttonPrev_Click);
      this.buttonAll.Click += new RoutedEventHandler(buttonAll_Click);
      System.Random rand = new Random();
      // Random.Next(n) returns 0 to n-1. When it returns 0, the setter returns early and the
      // default 0 stays.
      this.CurrentTip = rand.Next(s_tipManager.Tips.Count);
      this.ShowOneTip();
    }

    private void ShowOneTip()
    {
      try
      {
        Tip tip = s_tipManager.Tips[this.CurrentTip];
        var text = tip.Text;
        var doc = this.BuildFlowDocument(text);
        this.textBox.Document = doc;
      }
      catch (Exception ex)
      {
        string msg = ex.Message;
        if (ex.InnerException != null)
        {
          msg = msg + Environment.NewLine + Environment.NewLine + ex.InnerException.Message;
        }
        Messenger.Error("Error opening tip", msg);
      }
    }

    private void ShowAllTips()
    {
      try
      {
        string s = "";
        // Tip fragments are joined with nothing between them, so each must be complete content on
        // its own. Links across all tips are numbered in one sequence.
        foreach (Tip tip in s_tipManager.Tips)
        {
          s += tip.Text;
        }
        var doc = this.BuildFlowDocument(s);
        this.textBox.Document = doc;
      }
      catch (Exception ex)
      {
        string msg = ex.Message;
        if (ex.InnerException != null)
        {
          msg = msg + Environment.NewLine + Environment.NewLine + ex.InnerException.Message;
        }
        Messenger.Error("Error opening tips", msg);
      }
    }

    private FlowDocument BuildFlowDocument(string tip)
    {
      string opentag = "<FlowDocument xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\" xmlns:x=\"http://schemas.microsoft.com/winfx/2006/xaml\">";
      string closetag = "</FlowDocument>";
      // The root supplies the WPF XAML namespaces, so tip fragments can use element names without
      // prefixes.
      string s = opentag + tip + closetag;

      int numLinks = 0;
      StringBuilder sb = new StringBuilder();
      XmlReader xrdr = XmlReader.Create(new StringReader(s));
      var doc = XDocument.Load(xrdr);
      // Naming must happen on the XML before it is written out, because after XamlReader.Load this
      // code reaches the Hyperlinks only by those names.
      numLinks = AddLinkNames(doc);
      using (var sw = new StringWriter(sb))
      {
        using (XmlWriter xw = XmlWriter.Create(sw))
        {
          doc.WriteTo(xw);
        }
      }

      XmlReader xrdr2 = XmlReader.Create(new StringReader(sb.ToString()));
      // Handlers are attached afterwards in code, not through the markup.
      var doc2 = (FlowDocument)XamlReader.Load(xrdr2);
      // The returned count ties the two passes together. With two Hyperlinks, AddLinkNames writes
      // link0 and link1 and returns 2, so AddLinkAttrs looks up exactly those names.
      this.AddLinkAttrs(doc2, numLinks);

      return doc2;
    }

    private static int AddLinkNames(XContainer cont)
    {
      int numLinks = 0;
      foreach (var node in cont.DescendantNodes())
      {
        XElement e = (node as XElement);
        if (e != null)
        {
          // Matches on local name only, so a Hyperlink is found whatever namespace it carries.
          if (e.Name.LocalName.Equals("Hyperlink"))
          {
            // Something is wrong with empty namespace strings.
            e.SetAttributeValue("Name", "link" + numLinks.ToString());
            numLinks++;
          }
        }
      }
      return numLinks;
    }

    private void AddLinkAttrs(FlowDocument doc, int numLinks)
    {
      for (int i = 0; i < numLinks; i++)
      {
        string linkname = "link" + i.ToString();
        // FindName resolves the Name values written by AddLinkNames within the loaded document.
        Hyperlink h = doc.FindName(linkname) as Hyperlink;
        h.RequestNavigate += new System.Windows.Navigation.RequestNavigateEventHandler(link_RequestNavigate);
      }
    }

    private void link_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
    {
      try
      {
        // Hands the link's URI string to Process.Start. Any failure is shown to the user instead
        // of escaping the event.
        Process.Start(e.Uri.ToString());
      }
      catch (Exception ex)
      {
        string msg = ex.Message;
        if (ex.InnerException != null)
        {
          msg = msg + Environment.NewLine + Environment.NewLine + ex.InnerException.Message;
        }
        Messenger.Error("Error opening link", msg);
      }
    }

    private void buttonPrev_Click(object sender, RoutedEventArgs e)
    {
      // Stepping below 0 wraps to the last tip through the CurrentTip setter.
      this.CurrentTip -= 1;
      this.ShowOneTip();
    }

    private void buttonNext_Click(object sender, RoutedEventArgs e)
    {
      this.CurrentTip += 1;
      this.ShowOneTip();
    }

    private void buttonAll_Click(object sender, RoutedEventArgs e)
    {
      this.ShowAllTips();
    }

    private void Label_MouseDown(object sender, MouseButtonEventArgs e)
    {
      // Clicking the label toggles the same property the checkbox is bound to.
      this.ShowAtStartup = !this.ShowAtStartup;
    }

    //
    // this syncrhonizes with CheckBox binding
    //
    public bool ShowAtStartup
    {
      get { return this.m_showAtStartup; }
      set
      {
        if (m_showAtStartup != value)
        {
          m_showAtStartup = value;
          OnPropertyChanged("ShowAtStartup");
        }
      }
    }

    private int CurrentTip
    {
      get
      {
        return this.m_currentTip;
      }
      set
      {
        if (this.m_currentTip == value)
        {
          // nothing to do
          return;
        }

        // Wrapping covers only one step past either end, which is all Prev and Next make. With 5
        // tips, 5 becomes 0 and -1 becomes 4. Any other value is stored as given.
        int tipcount = s_tipManager.Tips.Count;
        if (value < 0)
        {
          this.m_currentTip = tipcount - 1;
          return;
        }

        if (value == tipcount)
        {
          this.m_currentTip = 0;
          return;
        }

        this.m_currentTip = value;
        return;
      }
    }

    //
    // INotifyPropertyChanged implementation
    //
    public event PropertyChangedEventHandler PropertyChanged;

    protected virtual void OnPropertyChanged(string propertyName)
    {
      // Copying to a local first means a handler removed between the check and the call can't
      // leave a null being invoked.
      PropertyChangedEventHandler handler = PropertyChanged;
      if (handler != null)
      {
        handler(this, new PropertyChangedEventArgs(propertyName));
      }
    }

  }
}

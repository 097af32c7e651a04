using System.Collections.Specialized;

namespace TelveLix.GeoViewer.UI {

  /// <summary>
  /// MruList helper class generates the "Recent Projects" list above the "Exit" menu-item
  /// </summary>
  public class MruList
  {
    private readonly uint m_maxMruCount;
    private readonly StringCollection m_mrus;
    private bool m_changed;

    public bool Changed
    {
      get { return m_changed; }
    }

    public StringCollection MruStrings
    {
      get { return m_mrus; }
    }

    // Can not make this public unless we also bind the Properties.Settings.Default.MRUs property to
    // our StringCollection (MruStrings)
    private MruList()
    {
    }

    /// <summary>
    /// Copies the given entries so later changes do not touch the caller's collection; null starts
    /// an empty list.
    /// </summary>
    public MruList(StringCollection mrus, uint maxMruCount)
    {
      m_maxMruCount = maxMruCount;

      if (mrus == null)
      {
        m_mrus = new StringCollection();

        return;
      }

      m_mrus = new StringCollection();

      foreach (string s in mrus)
      {
        m_mrus.Add(s);
      }
    }

    /// <summary>
    /// Moves or inserts the entry at the front, then trims to m_maxMruCount from the end; an entry
    /// already first leaves Changed unset.
    /// </summary>
    public void Add(string mru)
    {
      var index = m_mrus.IndexOf(mru);

      if (index == 0)
      {

        return;
      }
      m_changed = true;

      if (index > 0)
      {
        m_mrus.RemoveAt(index);
      }
      m_mrus.Insert(0, mru);

      while (m_mrus.Count > m_maxMruCount)
      {
        m_mrus.RemoveAt(m_mrus.Count - 1);
      }
    }
  }
}

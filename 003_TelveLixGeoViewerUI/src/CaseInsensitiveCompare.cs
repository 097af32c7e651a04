using System;
using System.Collections.Generic;

namespace TelveLix.GeoViewer.UI
{
  /// <summary>
  /// Compares strings without regard to case, e.g. WMS parameter names.
  /// </summary>
  public class CaseInsensitiveCompare : IEqualityComparer<string>
  {
    public bool Equals(string x, string y)
    {
      return StringComparer.OrdinalIgnoreCase.Equals(x, y);
    }

    public int GetHashCode(string s)
    {
      return StringComparer.OrdinalIgnoreCase.GetHashCode(s);
    }
  }
}

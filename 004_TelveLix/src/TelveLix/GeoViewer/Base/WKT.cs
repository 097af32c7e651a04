using System;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Text.RegularExpressions;
using ProjNet.CoordinateSystems;
using ProjNet.CoordinateSystems.Transformations;


namespace TelveLix.GeoViewer.Base
{
  /// <summary>
  /// Holds native coordinate-system text. Dispose to release the buffer.
  /// </summary>
  public class WKT : IDisposable
  {
    /// <summary>
    /// EPSG codes: 4326 is WGS 84 geographic and 3857 is Web Mercator.
    /// </summary>
    public enum EPSGCode { None = 0, WGS84 = 4326, WebMercator = 3857 };

    // this object should be disposed
    public unsafe WKT()
    {
      m_wkt = null;
    }

    /// <summary>
    /// Null or empty text gives a WKT that IsNone. The text is kept as given; Validate tells
    /// whether it parses.
    /// </summary>
    public unsafe WKT(string wkt)
    {
      m_wkt = (sbyte*)Marshal.StringToHGlobalAnsi(wkt);
    }

    /// <summary>
    /// Known codes: 4326, 3857 and the WGS 84 UTM zones (326zz north, 327zz south). Any other
    /// code gives a WKT that IsNone.
    /// </summary>
    public WKT(int epsg)
      : this(EpsgText(epsg))
    {
    }

    private static string EpsgText(int epsg)
    {
      CoordinateSystem cs = epsg == (int)EPSGCode.WGS84 ? GeographicCoordinateSystem.WGS84
        : epsg == (int)EPSGCode.WebMercator ? ProjectedCoordinateSystem.WebMercator
        : (epsg > 32600 && epsg <= 32660) || (epsg > 32700 && epsg <= 32760) ? ProjectedCoordinateSystem.WGS84_UTM(epsg % 100, epsg < 32700)
        : null;
      // ProjNET names its UTM projections "UTMzzN", which it cannot read back.
      return cs == null ? null : Regex.Replace(cs.WKT, "PROJECTION\\[\"UTM\\d+[NS]\"", "PROJECTION[\"Transverse_Mercator\"");
    }

    /// <summary>
    /// The code of the root AUTHORITY["EPSG",n]; 0 when there is none or the text does not parse.
    /// </summary>
    public int EPSG
    {
      get
      {
        CoordinateSystem cs;
        try
        {
          cs = new CoordinateSystemFactory().CreateFromWkt(ToString());
        }
        catch (Exception)
        {
          return 0;
        }
        return string.Equals(cs.Authority, "EPSG", StringComparison.OrdinalIgnoreCase) ? (int)cs.AuthorityCode : 0;
      }
    }

    /// <summary>
    /// The first quoted name of the text, which is the name of the whole system; null for none.
    /// </summary>
    public string CRSName
    {
      get
      {
        Match name = Regex.Match(ToString() ?? "", "\"([^\"]*)\"");
        return name.Success ? name.Groups[1].Value : null;
      }
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public unsafe bool IsNone()
    {
      return m_wkt == null || *m_wkt == 0;
    }

    /// <summary>
    /// The text with each nested keyword on its own line, indented by depth; null for none.
    /// </summary>
    public string ToPrettyString()
    {
      string wkt = ToString();
      if (wkt == null)
        return null;
      Regex keyword = new Regex(@"\G\s*[A-Za-z]\w*\s*[\[(]");
      StringBuilder pretty = new StringBuilder();
      int depth = 0;
      bool quoted = false;
      for (int i = 0; i < wkt.Length; i++)
      {
        char c = wkt[i];
        if (c == '"')
          quoted = !quoted;
        else if (!quoted && (c == '[' || c == '('))
          depth++;
        else if (!quoted && (c == ']' || c == ')'))
          depth--;
        pretty.Append(c);
        if (!quoted && c == ',' && keyword.IsMatch(wkt, i + 1))
        {
          pretty.AppendLine().Append(' ', depth * 4);
          while (i + 1 < wkt.Length && char.IsWhiteSpace(wkt[i + 1]))
            i++;
        }
      }
      return pretty.ToString();
    }

    /// <summary>
    /// Reprojects p in place from one system to the other. Throws when either text does not
    /// parse or no transformation between them exists.
    /// </summary>
    public static void ReprojectPoint(ref Types.LTIGeomDblPoint p, WKT from, WKT to)
    {
      CoordinateSystemFactory factory = new CoordinateSystemFactory();
      new CoordinateTransformationFactory()
        .CreateFromCoordinateSystems(factory.CreateFromWkt(from.ToString()), factory.CreateFromWkt(to.ToString()))
        .MathTransform.Transform(ref p.x, ref p.y);
    }

    public unsafe sbyte* getString()
    {
      return m_wkt;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public unsafe bool Validate()
    {
      return Module1.RemoveFile(m_wkt) == 0;
    }

    /// <summary>
    /// Two null objects, two null texts or two empty texts count as equal. Empty against non-empty
    /// differs. Two non-empty texts go to CompareFileNames.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public unsafe static bool Equals(WKT lhs, WKT rhs)
    {
      if (lhs != null && rhs != null)
      {
        sbyte* lhs_str = lhs.m_wkt;

        if (lhs_str != null)
        {
          sbyte* rhs_str = rhs.m_wkt;

          if (rhs_str != null)
          {
            sbyte n1 = *lhs_str, n2 = *rhs_str;

            if (n1 != 0 && n2 != 0)
            {
              return Module1.CompareFileNames(lhs_str, rhs_str);
            }
            else if (n1 == 0 && n2 == 0)
            {
              return true;
            }

            return false;
          }
        }

        if (lhs_str == null && rhs.m_wkt == null)
        {
          return true;
        }

        return false;
      }
    
      if (lhs == null && rhs == null)
      {
        return true;
      }

      return false;
    }

    public override unsafe String ToString()
    {
      sbyte* str = m_wkt;
      // Null and empty text both give null, never "".
      if (str != null && *str != 0)
      {
        // Reads up to the terminating zero using the system default ANSI code page.
        return new System.String(str);
      }

      return null;
    }

    // free it
    [HandleProcessCorruptedStateExceptions]
    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
      if (disposing)
        this.ReleaseString();
      else
      {
        this.FinalizeString();
      }
    }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    private unsafe void ReleaseString()
    {
      Module1.ReleaseBuffer(m_wkt);
      this.m_wkt = null;
    }
    private unsafe void FinalizeString()
    {
      Module1.ReleaseBuffer(m_wkt);
      this.m_wkt = null;
    }

    #region PRIVATE_MEMBERS
    unsafe private sbyte* m_wkt;
    #endregion
  } //end class
} //end namespace

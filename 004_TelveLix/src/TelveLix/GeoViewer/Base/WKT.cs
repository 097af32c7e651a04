using System;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;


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
    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool A_0)
    {
      if (A_0)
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

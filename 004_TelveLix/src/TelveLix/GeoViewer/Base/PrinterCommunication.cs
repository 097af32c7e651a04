/*
 * Keeps one current printer's name, open handle, driver settings buffer and device context in
 * unmanaged memory. GetPrinterInfo picks the printer and opens its handle, and SetUpCurrentDevMode
 * sizes and fills the settings buffer from the driver. ShowAdvancedPropertiesDialog and
 * CreatePrinterDC both copy the caller's options into that buffer: the first then prompts the
 * user, the second builds a device context from it. GetPrinterProperties reads pixel size and
 * resolution from that context, so it returns null until CreatePrinterDC has succeeded.
 */
using System;
using System.Drawing.Printing;
using System.Linq;
using System.Runtime.InteropServices;

namespace TelveLix.GeoViewer.Base
{
  public class PrinterCommunication : PrinterCommunicationInterface, IDisposable
  {
    /// <summary>
    /// Mode flag for DocumentPropertiesA that has the driver write its current settings into the
    /// output buffer.
    /// </summary>
    private const uint DM_OUT_BUFFER = 2;
    /// <summary>
    /// GetDeviceCaps indexes used by GetPrinterProperties: printable width and height in pixels,
    /// then pixels per logical inch across and down.
    /// </summary>
    private const int HORZRES = 8;
    private const int VERTRES = 10;
    private const int LOGPIXELSX = 88;
    private const int LOGPIXELSY = 90;

    public unsafe PrinterCommunication()
    {
      m_currentDevmode = null;
      m_currentDevmodeSize = 0;
      m_currentPrinterName = null;
      m_currentPrinterDC = null;
    }

    /// <summary>
    /// Settings buffer for the current printer; m_currentDevmodeSize holds its byte count so
    /// SetUpCurrentDevMode can tell when the driver needs a different size.
    /// </summary>
    private protected unsafe _devicemodeA* m_currentDevmode;
    protected int m_currentDevmodeSize;
    /// <summary>
    /// Set together with the handle by GetPrinterInfo; the dialog and CreatePrinterDC return early
    /// unless both are set.
    /// </summary>
    protected unsafe sbyte* m_currentPrinterName;
    protected unsafe void* m_currentPrinterHandle;
    /// <summary>
    /// Context from the last successful CreatePrinterDC; null before that and after Dispose.
    /// </summary>
    private protected unsafe DeviceContext* m_currentPrinterDC;

    /// <summary>
    /// Allocates the buffer on first use and resizes and refills it when the driver reports a new
    /// size; when the size is unchanged the buffer is kept as is, so options applied earlier stay
    /// in it.
    /// </summary>
    public unsafe void SetUpCurrentDevMode()
    {
      // With no buffers and mode 0, the return value is taken as the byte count the settings need.
      int modeSize = Module1.DocumentPropertiesA(
        null,
        m_currentPrinterHandle,
        m_currentPrinterName,
        null,
        null,
        0
      );

      if (null == m_currentDevmode)
      {
        // calloc zero-fills the block before the driver writes into it.
        void* malloc_ptr = Module1.calloc((UInt64)modeSize, 1);

        m_currentDevmode = (_devicemodeA*)malloc_ptr;
        m_currentDevmodeSize = modeSize;

        Module1.DocumentPropertiesA(
          null,
          m_currentPrinterHandle,
          m_currentPrinterName,
          (_devicemodeA*)malloc_ptr,
          null,
          DM_OUT_BUFFER
        );
      }
      else if (modeSize != m_currentDevmodeSize)
      {
        // Example: a 220-byte buffer with the driver now asking for 244 is grown to 244 and
        // refilled by the call below.
        void* realloc_ptr = Module1.realloc(m_currentDevmode, (UInt64)modeSize);

        m_currentDevmode = (_devicemodeA*)realloc_ptr;
        m_currentDevmodeSize = modeSize;

        Module1.DocumentPropertiesA(
          null,
          m_currentPrinterHandle,
          m_currentPrinterName,
          (_devicemodeA*)realloc_ptr,
          null,
          DM_OUT_BUFFER
        );
      }
    }

    public string[] ListPrinters()
    {
      // Names come from the System.Drawing.Printing installed-printer list, in the order it gives
      // them.
      return PrinterSettings.InstalledPrinters.Cast<string>().ToArray();
    }

    /// <summary>
    /// Fills the printer's orientations, paper sizes and copy limit, and makes it the current
    /// printer: its name and handle are what CreatePrinterDC and the advanced dialog use.
    /// </summary>
    public unsafe PrinterOptions GetPrinterInfo(string printer)
    {
      PrinterSettings settings = new PrinterSettings { PrinterName = printer };
      PrinterOptions info = new PrinterOptions();
      info.printerName = printer;
      // The ids are the DMORIENT_ and DMPAPER_ values of the driver settings.
      info.orientations = new[] {
        new PrintSetting { settingId = 1, settingName = "Portrait" },
        new PrintSetting { settingId = 2, settingName = "Landscape" } };
      // RawKind is the driver's paper code, narrowed to short like the paper field read back after
      // the dialog.
      info.paperSizes = settings.PaperSizes.Cast<PaperSize>()
        .Select(p => new PrintSetting { settingId = (short)p.RawKind, settingName = p.PaperName }).ToArray();
      info.maxNumCopies = settings.MaximumCopies;

      // Only a non-null name that differs from the current one switches printers; asking for the
      // same printer again keeps its handle and buffer.
      if (printer != null && (m_currentPrinterName == null || new string(m_currentPrinterName) != printer))
      {
        // The settings buffer and handle belong to the previous printer.
        Module1.free(m_currentPrinterName);
        Module1.free(m_currentDevmode);
        m_currentDevmode = null;
        m_currentDevmodeSize = 0;
        if (m_currentPrinterHandle != null)
          Module1.ClosePrinter(m_currentPrinterHandle);
        m_currentPrinterName = (sbyte*)Marshal.StringToHGlobalAnsi(printer);
        void* handle = null;
        Module1.OpenPrinterA(m_currentPrinterName, &handle, null);
        m_currentPrinterHandle = handle;
      }
      return info;
    }

    /// <summary>
    /// Shows the driver's dialog on the given options and writes the user's choice back into
    /// them; a cancelled dialog leaves orientation and paper size at -1 and no copy count.
    /// </summary>
    public unsafe void ShowAdvancedPropertiesDialog(PrinterOptions options)
    {
      const uint DM_IN_BUFFER = 8, DM_IN_PROMPT = 4;
      const int IDOK = 1;
      if (null == m_currentPrinterHandle || null == m_currentPrinterName)
        return;
      // The buffer must exist at the driver's size before options are copied into it.
      SetUpCurrentDevMode();
      Module1.ApplyPrinterOptions(options, m_currentDevmode);
      // With these flags the driver takes the buffer as the dialog's starting values and writes
      // the user's choice back into it; only IDOK counts as accepted.
      bool ok = IDOK == Module1.DocumentPropertiesA(null, m_currentPrinterHandle, m_currentPrinterName,
        m_currentDevmode, m_currentDevmode, DM_IN_BUFFER | DM_IN_PROMPT | DM_OUT_BUFFER);
      options.orientation = ok ? m_currentDevmode->dmOrientation : (short)-1;
      options.paperSize = ok ? m_currentDevmode->dmPaperSize : (short)-1;
      options.numCopies = ok ? m_currentDevmode->dmCopies : (int?)null;
    }

    /// <summary>
    /// Does nothing until a printer is chosen; throws with the last Win32 error when no context can
    /// be created.
    /// </summary>
    public virtual unsafe void CreatePrinterDC(PrinterOptions options)
    {
      if (
        (null != m_currentPrinterHandle)
        && (null != m_currentPrinterName)
      )
      {
        SetUpCurrentDevMode();

        Module1.ApplyPrinterOptions(options, m_currentDevmode);

        // The old context is deleted first, so at most one is held.
        if (null != m_currentPrinterDC)
        {
          Module1.DeleteDC(m_currentPrinterDC);
          m_currentPrinterDC = null;
        }

        m_currentPrinterDC = Module1.CreateDCA(
          null,
          m_currentPrinterName,
          null,
          m_currentDevmode
        );

        if (m_currentPrinterDC == null)
        {
          throw StatusException.GetLastErrorWin32();
        }
      }
    }

    public virtual unsafe IntPtr GetPrinterDC()
    {
      // Gives IntPtr.Zero when no context exists.
      return new IntPtr(m_currentPrinterDC);
    }

    public virtual unsafe PrinterProperties GetPrinterProperties()
    {
      if (null == m_currentPrinterDC)
        return null;

      PrinterProperties properties = new PrinterProperties();

      // Example: 4800 pixels across at 600 pixels per inch is an 8-inch printable width.
      properties.numPixelsX = Module1.GetDeviceCaps(
        m_currentPrinterDC,
        HORZRES
      );

      properties.numPixelsY = Module1.GetDeviceCaps(
        m_currentPrinterDC,
        VERTRES
      );

      properties.dpiX = Module1.GetDeviceCaps(
        m_currentPrinterDC,
        LOGPIXELSX
      );

      properties.dpiY = Module1.GetDeviceCaps(
        m_currentPrinterDC,
        LOGPIXELSY
      );

      return properties;
    }

    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
      // Memory is freed only on the explicit Dispose path.
      if (disposing)
        this.ReleaseResources();
    }

    public void Dispose()
    {
      Dispose(true);

      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Each field is nulled after being freed, so a second call skips it.
    /// </summary>
    private void ReleaseResources()
    {
      unsafe
      {
        DeviceContext* printerDC;
        _devicemodeA* devmode;
        sbyte* printerName;

        printerName = this.m_currentPrinterName;
        if (printerName != null)
        {
          Module1.free(printerName);
          this.m_currentPrinterName = null;
        }

        devmode = this.m_currentDevmode;
        if (devmode != null)
        {
          Module1.free(devmode);
          this.m_currentDevmode = null;
          this.m_currentDevmodeSize = 0;
        }
        printerDC = this.m_currentPrinterDC;
        if (printerDC != null)
        {
          Module1.DeleteDC(printerDC);
          this.m_currentPrinterDC = null;
          return;
        }
        return;
      }
    }
  } //end class
} //end namespace

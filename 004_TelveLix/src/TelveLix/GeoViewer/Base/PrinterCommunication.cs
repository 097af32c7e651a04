using System;
using System.Runtime.InteropServices;

namespace TelveLix.GeoViewer.Base
{
  /// <summary>
  /// Owns a native printer-settings buffer, printer name and drawing context. Dispose to free them.
  /// </summary>
  public class PrinterCommunication : PrinterCommunicationInterface, IDisposable
  {
    private const uint DM_OUT_BUFFER = 2;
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

    protected unsafe _devicemodeA* m_currentDevmode;
    protected int m_currentDevmodeSize;
    protected unsafe sbyte* m_currentPrinterName;
    protected unsafe void* m_currentPrinterHandle;
    protected unsafe DeviceContext* m_currentPrinterDC;

    public unsafe void SetUpCurrentDevMode()
    {
      // With no output buffer and mode 0, the call only returns the byte size the driver needs for
      // its settings, including driver-private data.
      int modeSize = Module1.DocumentPropertiesA(
        null,
        m_currentPrinterHandle,
        m_currentPrinterName,
        null,
        null,
        0
      );

      // The buffer is refilled only when first allocated or when the size changes, so options
      // already applied to it persist between calls.
      if (null == m_currentDevmode)
      {
        void* malloc_ptr = Module1.calloc((UInt64)modeSize, 1);

        m_currentDevmode = (_devicemodeA*)malloc_ptr;
        m_currentDevmodeSize = modeSize;

        // DM_OUT_BUFFER (2) makes the driver write its current settings into the buffer.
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

    public virtual unsafe void CreatePrinterDC(PrinterOptions options)
    {
      // Without both a printer handle and a name, nothing happens and any existing context is
      // kept.
      if (
        (null != m_currentPrinterHandle)
        && (null != m_currentPrinterName)
      )
      {
        SetUpCurrentDevMode();

        // Options go into the settings before CreateDCA so the new context is created with them.
        Module1.ApplyPrinterOptions(options, m_currentDevmode);

        // The old context is deleted first so replacing it doesn't leak a GDI handle.
        if (null != m_currentPrinterDC)
        {
          Module1.DeleteDC(m_currentPrinterDC);
          m_currentPrinterDC = null;
        }

        DeviceContext* tempPrinterDC = Module1.CreateDCA(
          null,
          m_currentPrinterName,
          null,
          m_currentDevmode
        );
        m_currentPrinterDC = tempPrinterDC;

        // CreateDCA gives null on failure. The field stays null and the last Win32 error is
        // thrown.
        if (m_currentPrinterDC == null)
        {
          throw StatusException.GetLastErrorWin32();
        }
      }
    }

    /// <summary>
    /// Gives IntPtr.Zero when no context exists. The handle stays owned by this object.
    /// </summary>
    public virtual unsafe IntPtr GetPrinterDC()
    {
      IntPtr retval = new IntPtr(m_currentPrinterDC);
      return retval;
    }

    public virtual unsafe PrinterProperties GetPrinterProperties()
    {
      if (null == m_currentPrinterDC)
        return null;

      PrinterProperties subject = new PrinterProperties();

      // HORZRES/VERTRES give the printable area in device pixels, and LOGPIXELSX/Y give dots per
      // inch. For example, 4800 pixels at 600 dpi is 8 inches.
      subject.numPixelsX = Module1.GetDeviceCaps(
        m_currentPrinterDC,
        HORZRES
      );

      subject.numPixelsY = Module1.GetDeviceCaps(
        m_currentPrinterDC,
        VERTRES
      );

      subject.dpiX = Module1.GetDeviceCaps(
        m_currentPrinterDC,
        LOGPIXELSX
      );

      subject.dpiY = Module1.GetDeviceCaps(
        m_currentPrinterDC,
        LOGPIXELSY
      );

      return subject;
    }

    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool A_0)
    {
      // Native resources are released only when called with true.
      if (A_0)
        this.ReleaseResources();
    }

    public void Dispose()
    {
      Dispose(true);

      GC.SuppressFinalize(this);
    }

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
        }

        devmode = this.m_currentDevmode;
        if (devmode != null)
        {
          Module1.free(devmode);
        }
        printerDC = this.m_currentPrinterDC;
        if (printerDC != null)
        {
          Module1.DeleteDC(printerDC);
          return;
        }
        return;
      }
    }
  } //end class
} //end namespace

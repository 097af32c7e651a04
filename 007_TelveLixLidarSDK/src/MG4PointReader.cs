/*
 * Managed wrapper of a native MG4 point reader; after each native call, any pending native error
 * is rethrown as an exception.
 */
using System;
using System.Runtime.InteropServices;

namespace TelveLix.LidarSDK {

/// <summary>
/// Reads an MG4 point file.
/// </summary>
public class MG4PointReader : PointReader {
  /// <summary>
  /// This reader's own pointer, used by init; the base holds the upcast pointer and deletes through
  /// it.
  /// </summary>
  private HandleRef swigCPtr;

  public MG4PointReader(IntPtr cPtr, bool cMemoryOwn) : base(LidarDSDKPINVOKE.MG4PointReader_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  /// <summary>
  /// Creates the native object and owns it.
  /// </summary>
  public MG4PointReader() : this(LidarDSDKPINVOKE.new_MG4PointReader(), true) {
    if (LidarDSDKPINVOKE.SWIGPendingException.Pending) throw LidarDSDKPINVOKE.SWIGPendingException.Retrieve();
  }

  public void init(string path) {
    LidarDSDKPINVOKE.MG4PointReader_init(swigCPtr, path);
    if (LidarDSDKPINVOKE.SWIGPendingException.Pending) throw LidarDSDKPINVOKE.SWIGPendingException.Retrieve();
  }
}

}

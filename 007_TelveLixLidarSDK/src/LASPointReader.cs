using System;
using System.Runtime.InteropServices;

namespace TelveLix.LidarSDK {

/// <summary>
/// Reads a LAS point file. init fails for a file that is not LAS, and for compressed LAZ.
/// </summary>
public class LASPointReader : PointReader {
  private HandleRef swigCPtr;

  public LASPointReader(IntPtr cPtr, bool cMemoryOwn) : base(LidarDSDKPINVOKE.LASPointReader_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  public LASPointReader() : this(LidarDSDKPINVOKE.new_LASPointReader(), true) {
    if (LidarDSDKPINVOKE.SWIGPendingException.Pending) throw LidarDSDKPINVOKE.SWIGPendingException.Retrieve();
  }

  public void init(string path) {
    LidarDSDKPINVOKE.LASPointReader_init(swigCPtr, path);
    if (LidarDSDKPINVOKE.SWIGPendingException.Pending) throw LidarDSDKPINVOKE.SWIGPendingException.Retrieve();
  }
}

}

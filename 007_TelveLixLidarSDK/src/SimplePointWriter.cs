using System;
using System.Runtime.InteropServices;

namespace TelveLix.LidarSDK {

/// <summary>
/// Base of the point writers. Dispose deletes the native writer when this wrapper owns it.
/// </summary>
public class SimplePointWriter : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  public SimplePointWriter(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  ~SimplePointWriter() {
    Dispose();
  }

  public virtual void Dispose() {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          LidarDSDKPINVOKE.delete_SimplePointWriter(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }
}

}

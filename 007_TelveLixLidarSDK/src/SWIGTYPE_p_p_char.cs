/*
 * Opaque wrapper for a native char** pointer, only passed between native calls; getCPtr returns a
 * zero handle for null, as does the parameterless constructor.
 */
using System;
using System.Runtime.InteropServices;

namespace TelveLix.LidarSDK {

public class SWIGTYPE_p_p_char {
  private HandleRef swigCPtr;

  public SWIGTYPE_p_p_char(IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  public SWIGTYPE_p_p_char() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  public static HandleRef getCPtr(SWIGTYPE_p_p_char obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
}

}

using System;
using System.Runtime.InteropServices;

namespace TelveLix.LidarSDK {

/// <summary>
/// A source of lidar points: count, bounds, scale, offset, format and channels, and the points
/// themselves. Subclasses pass their upcast pointer here, so Dispose deletes the whole object.
/// </summary>
public class PointSource : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  public PointSource(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  public static HandleRef getCPtr(PointSource obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~PointSource() {
    Dispose();
  }

  public virtual void Dispose() {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          LidarDSDKPINVOKE.delete_PointSource(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }

  public long getNumPoints() {
    long ret = LidarDSDKPINVOKE.PointSource_getNumPoints(swigCPtr);
    if (LidarDSDKPINVOKE.SWIGPendingException.Pending) throw LidarDSDKPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Declared bounds as minX, maxX, minY, maxY, minZ, maxZ.
  /// </summary>
  public double[] getBounds() {
    double[] ret = LidarDSDKPINVOKE.PointSource_getBounds(swigCPtr);
    if (LidarDSDKPINVOKE.SWIGPendingException.Pending) throw LidarDSDKPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Scale of X, Y and Z.
  /// </summary>
  public double[] getScale() {
    double[] ret = LidarDSDKPINVOKE.PointSource_getScale(swigCPtr);
    if (LidarDSDKPINVOKE.SWIGPendingException.Pending) throw LidarDSDKPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Offset of X, Y and Z.
  /// </summary>
  public double[] getOffset() {
    double[] ret = LidarDSDKPINVOKE.PointSource_getOffset(swigCPtr);
    if (LidarDSDKPINVOKE.SWIGPendingException.Pending) throw LidarDSDKPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public string getFileFormat() {
    string ret = LidarDSDKPINVOKE.PointSource_getFileFormat(swigCPtr);
    if (LidarDSDKPINVOKE.SWIGPendingException.Pending) throw LidarDSDKPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// The channels the points carry, named as the LidarDSDK.CHANNEL_NAME_* constants.
  /// </summary>
  public string[] getChannelNames() {
    string[] ret = LidarDSDKPINVOKE.PointSource_getChannelNames(swigCPtr);
    if (LidarDSDKPINVOKE.SWIGPendingException.Pending) throw LidarDSDKPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Reads the points first, first + step, first + 2 * step ... into points until it is full or
  /// the source ends, and returns how many were read.
  /// </summary>
  public uint read(long first, uint step, PointData[] points) {
    uint ret = LidarDSDKPINVOKE.PointSource_read(swigCPtr, first, step, points);
    if (LidarDSDKPINVOKE.SWIGPendingException.Pending) throw LidarDSDKPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }
}

/// <summary>
/// One point as read: coordinates with scale and offset applied, RGB 0 where the format has none.
/// </summary>
public struct PointData {
  public double X, Y, Z;
  public ushort Intensity;
  public byte ClassId, ReturnNum, NumReturns;
  public ushort Red, Green, Blue;
}

}

/*
 * Wraps native lidar objects behind handle-holding C# classes so managed code can build a mosaic
 * filter over a set of point sources. MosaicFilter is a PointReader whose init methods hand a
 * PointSourceManager's native pointer to the native filter and then keep the manager object
 * referenced. PointSourceManager can be subclassed in C#: its protected constructor creates the
 * native object and then registers delegates for each overridden virtual method, so native calls
 * reach the C# overrides. The two opaque pointer classes only carry raw addresses into init.
 */
namespace TelveLix.LidarSDK {

using System;
using System.Runtime.InteropServices;

public class MosaicFilter : PointReader {
  private HandleRef swigCPtr;
  /// <summary>
  /// Keeps the manager reachable for as long as this filter is; otherwise the garbage collector
  /// could finalize it, and its Dispose would delete a native manager it owns.
  /// </summary>
  private PointSourceManager refToPointSourceManager;

  /// <summary>
  /// The base class gets the pointer converted to the PointReader type, while this class keeps its
  /// own handle for MosaicFilter calls; cMemoryOwn decides whether Dispose deletes the native
  /// object.
  /// </summary>
  public MosaicFilter(IntPtr cPtr, bool cMemoryOwn) : base(LidarAppSupportPINVOKE.MosaicFilter_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  public static HandleRef getCPtr(MosaicFilter obj) {
    // A null wrapper becomes a zero handle, so native calls receive a null pointer rather than a
    // managed null.
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~MosaicFilter() {
    Dispose();
  }
  
  /// <summary>
  /// The ownership flag is cleared before the native delete and the handle is zeroed, so a second
  /// call from the finalizer or user code deletes nothing twice; base.Dispose then releases the
  /// PointReader side.
  /// </summary>
  public override void Dispose() {
    lock(this) {
      if(swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          LidarAppSupportPINVOKE.delete_MosaicFilter(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
      base.Dispose();
    }
  }

  internal void setPointSourceManagerRef(PointSourceManager obj)
  {
    refToPointSourceManager = obj;
  }

  public void init(PointSourceManager manager) {
    LidarAppSupportPINVOKE.MosaicFilter_init__SWIG_0(swigCPtr, PointSourceManager.getCPtr(manager));
    // The reference is stored only after the native exception check, so a failed init leaves any
    // earlier manager in place.
    if (LidarAppSupportPINVOKE.SWIGPendingException.Pending) throw LidarAppSupportPINVOKE.SWIGPendingException.Retrieve();
    setPointSourceManagerRef(manager);
  }

  public void init(SWIGTYPE_p_TelveLix__PointCloudInfo info, SWIGTYPE_p_TelveLix__RTree rtree, PointSourceManager manager) {
    // A null info or rtree is passed to native code as a zero pointer.
    LidarAppSupportPINVOKE.MosaicFilter_init__SWIG_1(swigCPtr, SWIGTYPE_p_TelveLix__PointCloudInfo.getCPtr(info), SWIGTYPE_p_TelveLix__RTree.getCPtr(rtree), PointSourceManager.getCPtr(manager));
    if (LidarAppSupportPINVOKE.SWIGPendingException.Pending) throw LidarAppSupportPINVOKE.SWIGPendingException.Retrieve();
    setPointSourceManagerRef(manager);
  }

  public MosaicFilter() : this(LidarAppSupportPINVOKE.new_MosaicFilter(), true) {
    if (LidarAppSupportPINVOKE.SWIGPendingException.Pending) throw LidarAppSupportPINVOKE.SWIGPendingException.Retrieve();
  }

}

public class PointSourceManager : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;
  /// <summary>
  /// The delegates passed to the native connect call are held in fields so they are not collected
  /// while this object lives.
  /// </summary>
  private SwigDelegatePointSourceManager_0 swigDelegate0;
  private SwigDelegatePointSourceManager_1 swigDelegate1;
  private SwigDelegatePointSourceManager_2 swigDelegate2;

  /// <summary>
  /// Wrapping an existing pointer does not run SwigDirectorConnect, so C# overrides on such an
  /// instance are not registered with the native side.
  /// </summary>
  public PointSourceManager(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  public static HandleRef getCPtr(PointSourceManager obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~PointSourceManager() {
    Dispose();
  }
  
  public virtual void Dispose() {
    lock(this) {
      if(swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          LidarAppSupportPINVOKE.delete_PointSourceManager(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }

  /// <summary>
  /// The pending-exception check runs before the director connection, so a failed native
  /// construction never registers delegates.
  /// </summary>
  protected PointSourceManager() : this(LidarAppSupportPINVOKE.new_PointSourceManager(), true) {
    if (LidarAppSupportPINVOKE.SWIGPendingException.Pending) throw LidarAppSupportPINVOKE.SWIGPendingException.Retrieve();
    SwigDirectorConnect();
  }

  public virtual PointSource createPointSource(uint idx) {
    IntPtr cPtr = LidarAppSupportPINVOKE.PointSourceManager_createPointSource(swigCPtr, idx);
    // The returned wrapper owns the native point source and deletes it on Dispose.
    PointSource ret = (cPtr == IntPtr.Zero) ? null : new PointSource(cPtr, true);
    if (LidarAppSupportPINVOKE.SWIGPendingException.Pending) throw LidarAppSupportPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public uint getNumSources() {
    uint ret = LidarAppSupportPINVOKE.PointSourceManager_getNumSources(swigCPtr);
    if (LidarAppSupportPINVOKE.SWIGPendingException.Pending) throw LidarAppSupportPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual double getOverviewFraction() {
    // When a subclass overrides this method, the explicit base entry is called so that
    // base.getOverviewFraction() from the override does not dispatch back into the override again.
    double ret = (SwigDerivedClassHasMethod("getOverviewFraction", swigMethodTypes1)) ? LidarAppSupportPINVOKE.PointSourceManager_getOverviewFractionSwigExplicitPointSourceManager(swigCPtr) : LidarAppSupportPINVOKE.PointSourceManager_getOverviewFraction(swigCPtr);
    if (LidarAppSupportPINVOKE.SWIGPendingException.Pending) throw LidarAppSupportPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual PointSource createOverviewPointSource() {
    IntPtr cPtr = (SwigDerivedClassHasMethod("createOverviewPointSource", swigMethodTypes2)) ? LidarAppSupportPINVOKE.PointSourceManager_createOverviewPointSourceSwigExplicitPointSourceManager(swigCPtr) : LidarAppSupportPINVOKE.PointSourceManager_createOverviewPointSource(swigCPtr);
    // The wrapper is created without ownership, so disposing it leaves the native point source
    // alone.
    PointSource ret = (cPtr == IntPtr.Zero) ? null : new PointSource(cPtr, false);
    if (LidarAppSupportPINVOKE.SWIGPendingException.Pending) throw LidarAppSupportPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }
  /// <summary>
  /// Parameter signatures used by the reflection lookup, one array for each virtual method.
  /// </summary>
  private static Type[] swigMethodTypes0 = { typeof(uint) };
  private static Type[] swigMethodTypes1 = new Type[0];
  public delegate IntPtr SwigDelegatePointSourceManager_0(uint idx);
  public delegate double SwigDelegatePointSourceManager_1();

  protected void setNumSources(uint numSources) {
    LidarAppSupportPINVOKE.PointSourceManager_setNumSources(swigCPtr, numSources);
    if (LidarAppSupportPINVOKE.SWIGPendingException.Pending) throw LidarAppSupportPINVOKE.SWIGPendingException.Retrieve();
  }

  private static Type[] swigMethodTypes2 = new Type[0];
  public delegate IntPtr SwigDelegatePointSourceManager_2();

  private void SwigDirectorConnect() {
    // Only overridden methods get a delegate; the rest stay null and are passed to the native
    // connect call as null.
    if (SwigDerivedClassHasMethod("createPointSource", swigMethodTypes0))
      swigDelegate0 = new SwigDelegatePointSourceManager_0(SwigDirectorcreatePointSource);
    if (SwigDerivedClassHasMethod("getOverviewFraction", swigMethodTypes1))
      swigDelegate1 = new SwigDelegatePointSourceManager_1(SwigDirectorgetOverviewFraction);
    if (SwigDerivedClassHasMethod("createOverviewPointSource", swigMethodTypes2))
      swigDelegate2 = new SwigDelegatePointSourceManager_2(SwigDirectorcreateOverviewPointSource);
    LidarAppSupportPINVOKE.PointSourceManager_director_connect(swigCPtr, swigDelegate0, swigDelegate1, swigDelegate2);
  }

  private bool SwigDerivedClassHasMethod(string methodName, Type[] methodTypes) {
    System.Reflection.MethodInfo methodInfo = GetType().GetMethod(methodName, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, methodTypes, null);
    // A type is not a subclass of itself: a subclass that overrides getOverviewFraction yields
    // that subclass here and so true, while one that does not yields PointSourceManager and false.
    bool hasDerivedMethod = methodInfo.DeclaringType.IsSubclassOf(typeof(PointSourceManager));
    return hasDerivedMethod;
  }

  private IntPtr SwigDirectorcreatePointSource(uint idx) {
    // A null result from the override becomes a zero pointer for the native caller.
    return PointSource.getCPtr(createPointSource(idx)).Handle;
  }

  private double SwigDirectorgetOverviewFraction() {
    return getOverviewFraction();
  }

  private IntPtr SwigDirectorcreateOverviewPointSource() {
    return PointSource.getCPtr(createOverviewPointSource()).Handle;
  }

}

/// <summary>
/// Opaque holder of a native pointer; futureUse is ignored and the parameterless constructor gives
/// a null pointer.
/// </summary>
public class SWIGTYPE_p_TelveLix__PointCloudInfo {
  private HandleRef swigCPtr;

  public SWIGTYPE_p_TelveLix__PointCloudInfo(IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  public SWIGTYPE_p_TelveLix__PointCloudInfo() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  public static HandleRef getCPtr(SWIGTYPE_p_TelveLix__PointCloudInfo obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
}

public class SWIGTYPE_p_TelveLix__RTree {
  private HandleRef swigCPtr;

  public SWIGTYPE_p_TelveLix__RTree(IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  public SWIGTYPE_p_TelveLix__RTree() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  public static HandleRef getCPtr(SWIGTYPE_p_TelveLix__RTree obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
}

}

/*
 * Wraps a native progress-reporting object behind a handle and forwards each call to it through
 * LidarDSDKPINVOKE, rethrowing any exception the native call left pending. The protected
 * constructor creates a native object owned by this wrapper, then registers callbacks so that
 * native code calling reportProgress, getCancelled or displayWarning reaches a subclass's
 * overrides. Dispose deletes the native object once, and only when this wrapper owns it.
 */
using System;
using System.Runtime.InteropServices;

namespace TelveLix.LidarSDK {

public class ProgressDelegate : IDisposable {
  /// <summary>
  /// HandleRef keeps this wrapper from being collected while a native call is using the pointer.
  /// </summary>
  private HandleRef swigCPtr;
  /// <summary>
  /// Cleared before the native delete so that the object is deleted at most once.
  /// </summary>
  protected bool swigCMemOwn;

  /// <summary>
  /// cMemoryOwn decides whether Dispose deletes the native object or leaves it to its other owner.
  /// </summary>
  public ProgressDelegate(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  public static HandleRef getCPtr(ProgressDelegate obj) {
    // A null wrapper becomes a zero handle, so the native side receives a null pointer.
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Covers wrappers that were never disposed, so an owned native object is still freed.
  /// </summary>
  ~ProgressDelegate() {
    Dispose();
  }

  public virtual void Dispose() {
    // The lock keeps the finalizer and an explicit Dispose from deleting the same native object
    // twice.
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          LidarDSDKPINVOKE.delete_ProgressDelegate(swigCPtr);
        }
        // Zeroed even when not owned, so a second Dispose skips the whole block.
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }

  public virtual void reportProgress(double progress, string message) {
    LidarDSDKPINVOKE.ProgressDelegate_reportProgress(swigCPtr, progress, message);
    // The native call records its failure instead of throwing, so each wrapper checks the pending
    // flag and rethrows it here.
    if (LidarDSDKPINVOKE.SWIGPendingException.Pending) throw LidarDSDKPINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual bool getCancelled() {
    bool ret = LidarDSDKPINVOKE.ProgressDelegate_getCancelled(swigCPtr);
    if (LidarDSDKPINVOKE.SWIGPendingException.Pending) throw LidarDSDKPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public void setTotal(double total) {
    LidarDSDKPINVOKE.ProgressDelegate_setTotal(swigCPtr, total);
    if (LidarDSDKPINVOKE.SWIGPendingException.Pending) throw LidarDSDKPINVOKE.SWIGPendingException.Retrieve();
  }

  public void updateCompleted(double delta, string message) {
    LidarDSDKPINVOKE.ProgressDelegate_updateCompleted(swigCPtr, delta, message);
    if (LidarDSDKPINVOKE.SWIGPendingException.Pending) throw LidarDSDKPINVOKE.SWIGPendingException.Retrieve();
  }

  public double getProgress() {
    double ret = LidarDSDKPINVOKE.ProgressDelegate_getProgress(swigCPtr);
    if (LidarDSDKPINVOKE.SWIGPendingException.Pending) throw LidarDSDKPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public void warning(string format) {
    LidarDSDKPINVOKE.ProgressDelegate_warning(swigCPtr, format);
    if (LidarDSDKPINVOKE.SWIGPendingException.Pending) throw LidarDSDKPINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void displayWarning(string message) {
    // With an override present, the explicit native entry is used, so the base behaviour runs
    // instead of being routed back into the override.
    if (SwigDerivedClassHasMethod("displayWarning", swigMethodTypes2))
      LidarDSDKPINVOKE.ProgressDelegate_displayWarningSwigExplicitProgressDelegate(swigCPtr, message);
    else
      LidarDSDKPINVOKE.ProgressDelegate_displayWarning(swigCPtr, message);
    if (LidarDSDKPINVOKE.SWIGPendingException.Pending) throw LidarDSDKPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// For subclasses: builds a new owned native object, and connects callbacks only after
  /// construction has not failed.
  /// </summary>
  protected ProgressDelegate() : this(LidarDSDKPINVOKE.new_ProgressDelegate(), true) {
    if (LidarDSDKPINVOKE.SWIGPendingException.Pending) throw LidarDSDKPINVOKE.SWIGPendingException.Retrieve();
    SwigDirectorConnect();
  }

  /// <summary>
  /// Only methods a subclass overrides get a delegate; the rest stay null when passed to the native
  /// side.
  /// </summary>
  private void SwigDirectorConnect() {
    if (SwigDerivedClassHasMethod("reportProgress", swigMethodTypes0))
      swigDelegate0 = new SwigDelegateProgressDelegate_0(SwigDirectorreportProgress);
    if (SwigDerivedClassHasMethod("getCancelled", swigMethodTypes1))
      swigDelegate1 = new SwigDelegateProgressDelegate_1(SwigDirectorgetCancelled);
    if (SwigDerivedClassHasMethod("displayWarning", swigMethodTypes2))
      swigDelegate2 = new SwigDelegateProgressDelegate_2(SwigDirectordisplayWarning);
    LidarDSDKPINVOKE.ProgressDelegate_director_connect(swigCPtr, swigDelegate0, swigDelegate1, swigDelegate2);
  }

  private bool SwigDerivedClassHasMethod(string methodName, Type[] methodTypes) {
    System.Reflection.MethodInfo methodInfo = this.GetType().GetMethod(methodName, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, methodTypes, null);
    // GetMethod with the exact parameter types returns the most-derived declaration, e.g. a
    // subclass overriding getCancelled gives that subclass, which is true here; without an
    // override it gives ProgressDelegate, which is false.
    bool hasDerivedMethod = methodInfo.DeclaringType.IsSubclassOf(typeof(ProgressDelegate));
    return hasDerivedMethod;
  }

  /// <summary>
  /// Entered from native code and dispatched virtually, so the subclass's override runs.
  /// </summary>
  private void SwigDirectorreportProgress(double progress, string message) {
    reportProgress(progress, message);
  }

  private bool SwigDirectorgetCancelled() {
    return getCancelled();
  }

  private void SwigDirectordisplayWarning(string message) {
    displayWarning(message);
  }

  public delegate void SwigDelegateProgressDelegate_0(double progress, string message);
  public delegate bool SwigDelegateProgressDelegate_1();
  public delegate void SwigDelegateProgressDelegate_2(string message);

  /// <summary>
  /// Held in fields so the garbage collector keeps them alive while native code holds them.
  /// </summary>
  private SwigDelegateProgressDelegate_0 swigDelegate0;
  private SwigDelegateProgressDelegate_1 swigDelegate1;
  private SwigDelegateProgressDelegate_2 swigDelegate2;

  /// <summary>
  /// Parameter lists that pick out the exact overload of each method checked.
  /// </summary>
  private static Type[] swigMethodTypes0 = new Type[] { typeof(double), typeof(string) };
  private static Type[] swigMethodTypes1 = new Type[] {  };
  private static Type[] swigMethodTypes2 = new Type[] { typeof(string) };
}

}

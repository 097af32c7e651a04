// Stands in for the native lidar library behind the SWIG classes: its objects live in a managed
// table, and a handle in that table stands for a native pointer. A failing call stores its error
// for the wrapper to throw, as SWIG's pending exceptions do.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace TelveLix.LidarSDK {

class NativeLibrary {
  static readonly Dictionary<IntPtr, object> objects = new Dictionary<IntPtr, object>();
  static long lastHandle;

  public class SWIGPendingException {
    [ThreadStatic] static Exception pending;

    public static bool Pending {
      get { return pending != null; }
    }

    public static Exception Retrieve() {
      Exception e = pending;
      pending = null;
      return e;
    }

    internal static void Set(Exception e) {
      pending = e;
    }
  }

  internal static IntPtr Add(object obj) {
    lock (objects) {
      IntPtr handle = new IntPtr(++lastHandle);
      objects[handle] = obj;
      return handle;
    }
  }

  internal static T Get<T>(HandleRef handle) {
    return Get<T>(handle.Handle);
  }

  internal static T Get<T>(IntPtr handle) {
    lock (objects) {
      object obj;
      if (!objects.TryGetValue(handle, out obj))
        throw new InvalidOperationException("no native object at handle " + handle);
      return (T)obj;
    }
  }

  internal static void Delete(HandleRef handle) {
    lock (objects) objects.Remove(handle.Handle);
  }

  protected static T Run<T>(Func<T> call) {
    try {
      return call();
    } catch (Exception e) {
      SWIGPendingException.Set(e);
      return default(T);
    }
  }

  protected static void Run(Action call) {
    Run(() => { call(); return 0; });
  }

  internal static void Unsupported(string format) {
    throw new NotSupportedException(format + " is not supported: only LAS point files can be read");
  }
}

}

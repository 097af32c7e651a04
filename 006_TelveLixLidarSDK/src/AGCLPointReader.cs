/*
 * Wraps a native point reader that is initialised either from a path with zone and latitude band
 * or from an earlier query result, each time with a list of collections and an ordering parameter
 * object. Every native call is followed by a check for a pending native-side exception, which is
 * then rethrown as a managed exception.
 */
namespace TelveLix.LidarSDK {
    using System;
    using System.Runtime.InteropServices;

    public class AGCLPointReader : PointReader {
        private HandleRef swigCPtr;

        /// <summary>
        /// Hands the base class the pointer converted to its base type, while keeping the original
        /// pointer for this class's own native calls; cMemoryOwn decides whether Dispose deletes
        /// the native object.
        /// </summary>
        public AGCLPointReader(IntPtr cPtr, bool cMemoryOwn) : base(LidarAppSupportPINVOKE.AGCLPointReader_SWIGUpcast(cPtr), cMemoryOwn) {
            swigCPtr = new HandleRef(this, cPtr);
        }

        public static HandleRef getCPtr(AGCLPointReader obj) {
            return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
        }

        ~AGCLPointReader() {
            Dispose();
        }

        /// <summary>
        /// Deletes the native reader only when owned, then zeroes the handle so a later call, such
        /// as from the finalizer, skips the native delete.
        /// </summary>
        public override void Dispose() {
            lock(this) {
                if(swigCPtr.Handle != IntPtr.Zero) {
                    if (swigCMemOwn) {
                        swigCMemOwn = false;
                        LidarAppSupportPINVOKE.delete_AGCLPointReader(swigCPtr);
                    }
                    swigCPtr = new HandleRef(null, IntPtr.Zero);
                }
                GC.SuppressFinalize(this);
                base.Dispose();
            }
        }

        public void init(string path, int zone, char latitude_band, string[] collections, uint count, AGCLPointReader_OrderParams order) {
            LidarAppSupportPINVOKE.AGCLPointReader_init__SWIG_0(swigCPtr, path, zone, latitude_band, collections, count, AGCLPointReader_OrderParams.getCPtr(order));
            if (LidarAppSupportPINVOKE.SWIGPendingException.Pending) throw LidarAppSupportPINVOKE.SWIGPendingException.Retrieve();
        }

        public void init(SWIGTYPE_p_QueryResult_S result, string[] collections, uint count, AGCLPointReader_OrderParams order) {
            LidarAppSupportPINVOKE.AGCLPointReader_init__SWIG_1(swigCPtr, SWIGTYPE_p_QueryResult_S.getCPtr(result), collections, count, AGCLPointReader_OrderParams.getCPtr(order));
            if (LidarAppSupportPINVOKE.SWIGPendingException.Pending) throw LidarAppSupportPINVOKE.SWIGPendingException.Retrieve();
        }

        public AGCLPointReader() : this(LidarAppSupportPINVOKE.new_AGCLPointReader(), true) {
            if (LidarAppSupportPINVOKE.SWIGPendingException.Pending) throw LidarAppSupportPINVOKE.SWIGPendingException.Retrieve();
        }

    }
}

/*
 * Wraps a native point writer that takes points from a PointSource and is initialised either with
 * a path, name, description, zone, latitude band, start time and time and position precisions, or
 * with an opaque database handle and collection. After each native call, a pending native
 * exception is rethrown in managed code.
 */
namespace TelveLix.LidarSDK {
    using System;
    using System.Runtime.InteropServices;

    public class AGCLPointWriter : SimplePointWriter {
        private HandleRef swigCPtr;

        /// <summary>
        /// The base class receives the pointer converted to its base type; this class keeps the
        /// original for its own native calls.
        /// </summary>
        public AGCLPointWriter(IntPtr cPtr, bool cMemoryOwn) : base(LidarAppSupportPINVOKE.AGCLPointWriter_SWIGUpcast(cPtr), cMemoryOwn) {
            swigCPtr = new HandleRef(this, cPtr);
        }

        public static HandleRef getCPtr(AGCLPointWriter obj) {
            return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
        }

        ~AGCLPointWriter() {
            Dispose();
        }

        /// <summary>
        /// Deletes the native writer only when owned, clears the handle so repeated calls skip the
        /// delete, then lets the base class dispose.
        /// </summary>
        public override void Dispose() {
            lock(this) {
                if(swigCPtr.Handle != IntPtr.Zero) {
                    if (swigCMemOwn) {
                        swigCMemOwn = false;
                        LidarAppSupportPINVOKE.delete_AGCLPointWriter(swigCPtr);
                    }
                    swigCPtr = new HandleRef(null, IntPtr.Zero);
                }
                GC.SuppressFinalize(this);
                base.Dispose();
            }
        }

        public void init(PointSource src, string path, string name, string description, int zone, char latitude_band, long start_time, uint time_precision_us, uint horizontal_precision_mm, uint vertical_precision_mm) {
            LidarAppSupportPINVOKE.AGCLPointWriter_init__SWIG_0(swigCPtr, PointSource.getCPtr(src), path, name, description, zone, latitude_band, start_time, time_precision_us, horizontal_precision_mm, vertical_precision_mm);
            if (LidarAppSupportPINVOKE.SWIGPendingException.Pending) throw LidarAppSupportPINVOKE.SWIGPendingException.Retrieve();
        }

        /// <summary>
        /// A null database or collection argument becomes a zero pointer through getCPtr.
        /// </summary>
        public void init(PointSource src, SWIGTYPE_p_void database, SWIGTYPE_p_Collection_S collection) {
            LidarAppSupportPINVOKE.AGCLPointWriter_init__SWIG_1(swigCPtr, PointSource.getCPtr(src), SWIGTYPE_p_void.getCPtr(database), SWIGTYPE_p_Collection_S.getCPtr(collection));
            if (LidarAppSupportPINVOKE.SWIGPendingException.Pending) throw LidarAppSupportPINVOKE.SWIGPendingException.Retrieve();
        }

        public AGCLPointWriter() : this(LidarAppSupportPINVOKE.new_AGCLPointWriter(), true) {
            if (LidarAppSupportPINVOKE.SWIGPendingException.Pending) throw LidarAppSupportPINVOKE.SWIGPendingException.Retrieve();
        }

    }
}

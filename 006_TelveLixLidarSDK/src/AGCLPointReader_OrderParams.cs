/*
 * Holds ordering options for the point reader in a native structure: time precision in
 * microseconds, horizontal and vertical precision in millimetres, a duplicate-expansion flag and a
 * class list. Each property and method reads or writes the native structure directly, so nothing
 * is cached on the managed side, and each native call is followed by a pending-exception check
 * that rethrows in managed code. An instance reaches the reader's init by handle, so disposing it
 * before that call makes the reader receive a zero pointer.
 */
namespace TelveLix.LidarSDK {
    using System;
    using System.Runtime.InteropServices;

    public class AGCLPointReader_OrderParams  : IDisposable {
        private HandleRef swigCPtr;
        /// <summary>
        /// True when this wrapper must delete the native structure; it is cleared in Dispose before
        /// the delete, so the delete runs at most once.
        /// </summary>
        protected bool swigCMemOwn;

        /// <summary>
        /// Wraps an existing native structure; with cMemoryOwn false the wrapper never deletes it.
        /// </summary>
        public AGCLPointReader_OrderParams(IntPtr cPtr, bool cMemoryOwn) {
            swigCMemOwn = cMemoryOwn;
            swigCPtr = new HandleRef(this, cPtr);
        }

        public static HandleRef getCPtr(AGCLPointReader_OrderParams obj) {
            return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
        }

        /// <summary>
        /// If Dispose already ran, the zeroed handle makes this call skip the native delete.
        /// </summary>
        ~AGCLPointReader_OrderParams() {
            Dispose();
        }

        /// <summary>
        /// The lock stops two concurrent Dispose calls from both deleting the native structure;
        /// SuppressFinalize keeps the finalizer from running again after an explicit call.
        /// </summary>
        public virtual void Dispose() {
            lock(this) {
                if(swigCPtr.Handle != IntPtr.Zero) {
                    if (swigCMemOwn) {
                        swigCMemOwn = false;
                        LidarAppSupportPINVOKE.delete_AGCLPointReader_OrderParams(swigCPtr);
                    }
                    swigCPtr = new HandleRef(null, IntPtr.Zero);
                }
                GC.SuppressFinalize(this);
            }
        }

        public uint time_precision_us {
            set {
                LidarAppSupportPINVOKE.AGCLPointReader_OrderParams_time_precision_us_set(swigCPtr, value);
                if (LidarAppSupportPINVOKE.SWIGPendingException.Pending) throw LidarAppSupportPINVOKE.SWIGPendingException.Retrieve();
            }
            get {
                uint ret = LidarAppSupportPINVOKE.AGCLPointReader_OrderParams_time_precision_us_get(swigCPtr);
                if (LidarAppSupportPINVOKE.SWIGPendingException.Pending) throw LidarAppSupportPINVOKE.SWIGPendingException.Retrieve();
                return ret;
            }
        }

        public uint horizontal_precision_mm {
            set {
                LidarAppSupportPINVOKE.AGCLPointReader_OrderParams_horizontal_precision_mm_set(swigCPtr, value);
                if (LidarAppSupportPINVOKE.SWIGPendingException.Pending) throw LidarAppSupportPINVOKE.SWIGPendingException.Retrieve();
            }
            get {
                uint ret = LidarAppSupportPINVOKE.AGCLPointReader_OrderParams_horizontal_precision_mm_get(swigCPtr);
                if (LidarAppSupportPINVOKE.SWIGPendingException.Pending) throw LidarAppSupportPINVOKE.SWIGPendingException.Retrieve();
                return ret;
            }
        }

        public uint vertical_precision_mm {
            set {
                LidarAppSupportPINVOKE.AGCLPointReader_OrderParams_vertical_precision_mm_set(swigCPtr, value);
                if (LidarAppSupportPINVOKE.SWIGPendingException.Pending) throw LidarAppSupportPINVOKE.SWIGPendingException.Retrieve();
            }
            get {
                uint ret = LidarAppSupportPINVOKE.AGCLPointReader_OrderParams_vertical_precision_mm_get(swigCPtr);
                if (LidarAppSupportPINVOKE.SWIGPendingException.Pending) throw LidarAppSupportPINVOKE.SWIGPendingException.Retrieve();
                return ret;
            }
        }

        public bool expand_duplicates {
            set {
                LidarAppSupportPINVOKE.AGCLPointReader_OrderParams_expand_duplicates_set(swigCPtr, value);
                if (LidarAppSupportPINVOKE.SWIGPendingException.Pending) throw LidarAppSupportPINVOKE.SWIGPendingException.Retrieve();
            }
            get {
                bool ret = LidarAppSupportPINVOKE.AGCLPointReader_OrderParams_expand_duplicates_get(swigCPtr);
                if (LidarAppSupportPINVOKE.SWIGPendingException.Pending) throw LidarAppSupportPINVOKE.SWIGPendingException.Retrieve();
                return ret;
            }
        }

        /// <summary>
        /// No setter is exposed; the count goes to the native constructor, so a different count
        /// needs a new object.
        /// </summary>
        public byte num_classes {
            get {
                byte ret = LidarAppSupportPINVOKE.AGCLPointReader_OrderParams_num_classes_get(swigCPtr);
                if (LidarAppSupportPINVOKE.SWIGPendingException.Pending) throw LidarAppSupportPINVOKE.SWIGPendingException.Retrieve();
                return ret;
            }
        }

        /// <summary>
        /// The getter returns null for a zero native pointer, otherwise a wrapper that has no
        /// Dispose and so never frees the memory it points to. The setter passes only the wrapper's
        /// pointer, and a null value becomes a zero pointer through getCPtr.
        /// </summary>
        public SWIGTYPE_p_unsigned_char class_list {
            set {
                LidarAppSupportPINVOKE.AGCLPointReader_OrderParams_class_list_set(swigCPtr, SWIGTYPE_p_unsigned_char.getCPtr(value));
                if (LidarAppSupportPINVOKE.SWIGPendingException.Pending) throw LidarAppSupportPINVOKE.SWIGPendingException.Retrieve();
            }
            get {
                IntPtr cPtr = LidarAppSupportPINVOKE.AGCLPointReader_OrderParams_class_list_get(swigCPtr);
                SWIGTYPE_p_unsigned_char ret = (cPtr == IntPtr.Zero) ? null : new SWIGTYPE_p_unsigned_char(cPtr, false);
                if (LidarAppSupportPINVOKE.SWIGPendingException.Pending) throw LidarAppSupportPINVOKE.SWIGPendingException.Retrieve();
                return ret;
            }
        }

        /// <summary>
        /// Creates and owns a native structure, passing num_classes to its native constructor; the
        /// managed side does no range check, so get_class_list and set_class_list hand any byte
        /// index straight to native code.
        /// </summary>
        public AGCLPointReader_OrderParams(byte num_classes) : this(LidarAppSupportPINVOKE.new_AGCLPointReader_OrderParams(num_classes), true) {
            if (LidarAppSupportPINVOKE.SWIGPendingException.Pending) throw LidarAppSupportPINVOKE.SWIGPendingException.Retrieve();
        }

        /// <summary>
        /// Returns the native result as an int, while set_class_list takes its value as a byte.
        /// </summary>
        public int get_class_list(byte idx) {
            int ret = LidarAppSupportPINVOKE.AGCLPointReader_OrderParams_get_class_list(swigCPtr, idx);
            if (LidarAppSupportPINVOKE.SWIGPendingException.Pending) throw LidarAppSupportPINVOKE.SWIGPendingException.Retrieve();
            return ret;
        }

        public void set_class_list(byte idx, byte value) {
            LidarAppSupportPINVOKE.AGCLPointReader_OrderParams_set_class_list(swigCPtr, idx, value);
            if (LidarAppSupportPINVOKE.SWIGPendingException.Pending) throw LidarAppSupportPINVOKE.SWIGPendingException.Retrieve();
        }

    }
}

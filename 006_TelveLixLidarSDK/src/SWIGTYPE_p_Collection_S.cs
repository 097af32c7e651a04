/*
 * Carries an opaque native collection pointer between native calls; it gives no access to the
 * contents, owns nothing and has no Dispose.
 */
namespace TelveLix.LidarSDK {
    using System;
    using System.Runtime.InteropServices;
    
    public class SWIGTYPE_p_Collection_S {
        private HandleRef swigCPtr;

        /// <summary>
        /// The second argument is ignored.
        /// </summary>
        public SWIGTYPE_p_Collection_S(IntPtr cPtr, bool futureUse) {
            swigCPtr = new HandleRef(this, cPtr);
        }

        public SWIGTYPE_p_Collection_S() {
            swigCPtr = new HandleRef(null, IntPtr.Zero);
        }

        public static HandleRef getCPtr(SWIGTYPE_p_Collection_S obj) {
            return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
        }
    }
}

/*
 * Carries an opaque native byte pointer, such as the class list, between native calls; it owns
 * nothing and has no Dispose.
 */
namespace TelveLix.LidarSDK {
    using System;
    using System.Runtime.InteropServices;
    
    public class SWIGTYPE_p_unsigned_char {
        private HandleRef swigCPtr;

        /// <summary>
        /// The second argument is ignored.
        /// </summary>
        public SWIGTYPE_p_unsigned_char(IntPtr cPtr, bool futureUse) {
            swigCPtr = new HandleRef(this, cPtr);
        }

        public SWIGTYPE_p_unsigned_char() {
            swigCPtr = new HandleRef(null, IntPtr.Zero);
        }

        public static HandleRef getCPtr(SWIGTYPE_p_unsigned_char obj) {
            return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
        }
    }
}

/*
 * Reads system memory figures through the kernel32 call GlobalMemoryStatusEx, which fills this
 * object in place; the sequential layout must keep the native struct's field order and sizes. get
 * returns null when the call fails or the library or entry point cannot be found.
 */
using System;
using System.Runtime.InteropServices;

namespace TelveLix.GeoViewer.Base
{
    /// <summary>
    /// The system's memory figures (GlobalMemoryStatusEx), in bytes; MemoryLoad is a percentage.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class MemoryStatus
    {
        /// <summary>
        /// The native call reads this length before filling the rest, so it must hold the
        /// marshalled size.
        /// </summary>
        private uint m_length = (uint)Marshal.SizeOf(typeof(MemoryStatus));
        public uint MemoryLoad;
        public ulong TotalPhysical;
        public ulong AvailablePhysical;
        public ulong TotalPageFile;
        public ulong AvailablePageFile;
        public ulong TotalVirtual;
        public ulong AvailableVirtual;
        /// <summary>
        /// Unexposed, but it keeps the layout as large as the native struct.
        /// </summary>
        private ulong m_availableExtendedVirtual;

        /// <summary>
        /// Null when the figures are not available, as off Windows.
        /// </summary>
        public static MemoryStatus get()
        {
            MemoryStatus status = new MemoryStatus();
            try
            {
                // A false return leaves the figures unreliable, so null is returned.
                return GlobalMemoryStatusEx(status) ? status : null;
            }
            catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException)
            {
                return null;
            }
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool GlobalMemoryStatusEx([In, Out] MemoryStatus buffer);
    }
}

/*
 * Declares two kernel32 calls that query physical and virtual memory and free disk space.
 * MemoryStatus must match MEMORYSTATUSEX field for field: two uints and seven ulongs, 4 + 4 + 7 ×
 * 8 = 64 bytes. Both calls return false on failure, and SetLastError keeps the error code for
 * Marshal.GetLastWin32Error.
 */
using System;
using System.Runtime.InteropServices;

namespace TelveLix.Utils
{
  internal static class NativeMethods
  {
    /// <summary>
    ///  MEMORYSTATUSEX: Length must be set to 64 before the call.
    /// </summary>
    [StructLayout( LayoutKind.Sequential )]
    public struct MemoryStatus
    {
      public uint Length;
      public uint MemoryLoad;
      public ulong TotalPhysical;
      public ulong AvailablePhysical;
      public ulong TotalPageFile;
      public ulong AvailablePageFile;
      public ulong TotalVirtual;
      public ulong AvailableVirtual;
      public ulong AvailableExtendedVirtual;
    }

    [DllImport( "kernel32.dll", SetLastError = true )]
    [return: MarshalAs( UnmanagedType.Bool )]
    public static extern bool GlobalMemoryStatusEx( ref MemoryStatus status );

    [DllImport( "kernel32.dll", EntryPoint = "GetDiskFreeSpaceExW", CharSet = CharSet.Unicode, SetLastError = true )]
    [return: MarshalAs( UnmanagedType.Bool )]
    public static extern bool GetDiskFreeSpace( String root, ref long freeUser, ref long totalUser, ref long freeAll );
  }
}

using System;
using System.IO;
using System.Windows.Input;
using System.Runtime.InteropServices;

namespace TelveLix.GeoViewer.Base
{
    public class Utils
    {
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool IsPROJEnvValid()
        {
            /// if we succeed, PROJ is in the environment
            return (Module1.ClearLastStatus() == 0) ? true : false;
        }



        /// <summary>
        /// Maps one button to the engine's bit: left 1, right 2, middle 4. Any other button, such
        /// as XButton1, is reported as left.
        /// </summary>
        public static uint SystemToViewerMouseFlags(MouseButton b)
        {
            switch (b)
            {
                case MouseButton.Left:
                    return 1u;
                case MouseButton.Middle:
                    return 4u;
                case MouseButton.Right:
                    return 2u;
                default:
                    return 1u;

            }
        }

        /// <summary>
        /// Combines all pressed buttons into one mask with the same bits, e.g. left plus right
        /// gives 1 | 2 = 3; no button pressed gives 0.
        /// </summary>
        public static uint SystemToViewerMouseFlags(MouseEventArgs e)
        {
            int b = 0;

            if (e.LeftButton == MouseButtonState.Pressed)
                b |= 1;

            if (e.MiddleButton == MouseButtonState.Pressed)
                b |= 4;
            if (e.RightButton == MouseButtonState.Pressed)
                b |= 2;

            return (uint)b;
        }


        /// <summary>
        /// Returns the engine's status code unchanged; InitStatusString and TermStatusString are
        /// expected to be paired around use of status strings.
        /// </summary>
        public static uint InitStatusString()
        {
            return Module1.initializeStatusStrings();
        }

        public static uint TermStatusString()
        {
            return Module1.terminateStatusStrings();
        }

        /// <summary>
        /// Sets PROJSO, the path of the PROJ library, in this process's environment.
        /// </summary>
        public static void SetEnvPROJSO(string path)
        {
            Environment.SetEnvironmentVariable("PROJSO", path);
        }

        public static void SetEnvGDAL_DATA(string path)
        {
            Environment.SetEnvironmentVariable("GDAL_DATA", path);
        }

        /// <summary>
        /// Free bytes for this user, total bytes for this user and free bytes in all of the drive
        /// with the given root; false, with the counters untouched, when the drive cannot be read.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool GetDiskFreeSpace(string root, ref ulong userFree, ref ulong userTotal, ref ulong allFree)
        {
            try
            {
                DriveInfo drive = new DriveInfo(root);
                ulong free = (ulong)drive.AvailableFreeSpace, total = (ulong)drive.TotalSize, all = (ulong)drive.TotalFreeSpace;
                userFree = free;
                userTotal = total;
                allFree = all;
                return true;
            }
            catch (Exception e) when (e is IOException || e is ArgumentException || e is UnauthorizedAccessException)
            {
                return false;
            }
        }
    }


}

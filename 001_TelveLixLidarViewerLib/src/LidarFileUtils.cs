/*
 * OpenFile chooses a reader from the file extension, compared case-insensitively: .sid gets an
 * MG4PointReader, and .las or .laz gets a LASPointReader. It runs init on the reader and returns
 * it as a PointReader. If init throws, the reader it created is disposed and the exception is
 * rethrown to the caller. CloseFile simply disposes the source it is given.
 */
using System;

namespace TelveLix.LidarViewerLib
{
    // class to wrap access to the LiDAR SDK and limit the amount of code that
    // actually calls it.  That makes it easier to swap out for the IRE SDK.
    public static class LidarFileUtils
    {
        public static TelveLix.LidarSDK.PointReader OpenFile(string fileName)
        {
            TelveLix.LidarSDK.PointReader pr = null;

            TelveLix.LidarSDK.MG4PointReader sr = null;
            TelveLix.LidarSDK.LASPointReader lr = null;

            try
            {
                // Only the name's ending is checked, not the file contents, so "SCAN.LAZ" matches
                // the LAS branch.
                if (fileName.EndsWith(".sid", StringComparison.OrdinalIgnoreCase))
                {
                    sr = new LidarSDK.MG4PointReader();
                    sr.init(fileName);
                    pr = sr;
                }
                else if (fileName.EndsWith(".las", StringComparison.OrdinalIgnoreCase) || fileName.EndsWith(".laz", StringComparison.OrdinalIgnoreCase))
                {
                    lr = new LidarSDK.LASPointReader();
                    lr.init(fileName);
                    pr = lr;
                }
                else
                {
                    // This is thrown inside the try block, so it goes through the catch below.
                    // There both readers are still null and the exception is rethrown unchanged.
                    throw new InvalidOperationException("file type not supported");
                }

            }
            catch (Exception)
            {
                pr = null;

                // ensure no resource leaks
                if (sr != null)
                {
                    sr.Dispose();
                }

                if (lr != null)
                {
                    lr.Dispose();
                }

                // A bare throw rethrows the original exception with its stack trace.
                throw;
            }

            return pr;
        }

        public static void CloseFile(LidarSDK.PointSource pointSource)
        {
            // A null pointSource throws NullReferenceException.
            pointSource.Dispose();
        }

        public static IntPtr CreateManager()
        {
            return IntPtr.Zero;
        }

        public static IntPtr CreateMosaic(IntPtr manager)
        {
            return IntPtr.Zero;
        }

        public static void AddToManager(IntPtr manager, LidarSDK.PointSource pointSource)
        {
        }
    }
}

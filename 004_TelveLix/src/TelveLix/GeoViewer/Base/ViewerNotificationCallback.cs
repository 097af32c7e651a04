/*
 * Declares the viewer's notifications as abstract methods: decoding and downloading state changes
 * and their error statuses. It also holds a native callback pointer, which getImp returns as is
 * and which stays null until it is set.
 */
using System.Runtime.InteropServices;
using TelveLix.GeoViewer.LTIThreadedViewer;

namespace TelveLix.GeoViewer.Base
{
    public abstract class ViewerNotificationCallback
    {

        private protected unsafe LTIThreadedViewer.ViewerNotificationCallback* m_imp = null;

        public abstract void viewerDecoding([MarshalAs(UnmanagedType.U1)]bool decoding);

        public abstract void viewerDownloading([MarshalAs(UnmanagedType.U1)] bool downloading);

        public abstract void viewerDecodeHadError(uint sts);

        public abstract void viewerDownloadingHadError(uint sts);

        internal unsafe LTIThreadedViewer.ViewerNotificationCallback* getImp()
        {
            return m_imp;
        }
    }
}

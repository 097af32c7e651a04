using System;
using System.Collections.Generic;
using System.ComponentModel;
using SlimDX;
using TelveLix.LidarAppSupport;

using LidarSDK = TelveLix.LidarSDK;

namespace TelveLix.LidarViewerLib
{
    /// <summary>
    /// A lidar point source as the 3D view shows it: the points read so far as vertices, their
    /// bounding boxes, and the camera that looks at them. Points are read in the background a
    /// chunk at a time; NewData is raised through the caller's synchronization context (the UI
    /// thread) after each chunk and at the end. A read that fails, for example because a layer's
    /// reader was closed under it, ends like a finished one with the points read so far.
    /// </summary>
    public class ViewablePointSource : INotifyPropertyChanged
    {
        private readonly LidarSDK.PointSource m_source;
        private BackgroundWorker m_worker;
        private double m_progressValue;

        public ViewablePointSource(LidarSDK.PointSource pointSource, string name)
        {
            m_source = pointSource;

            // minX, maxX, minY, maxY, minZ, maxZ
            double[] b = pointSource.getBounds();
            DeclaredBoundingBox = new BoundingBox3(new Point3(b[0], b[2], b[4]), new Point3(b[1], b[3], b[5]));

            Camera = new Camera();
            Camera.UpdateBoundingBox(DeclaredBoundingBox);
            Actions = new PointSourceActions(this);
            Points = new List<Vertex>();
            PointsLock = new object();
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public event NewDataHandler NewData;

        internal Camera Camera { get; private set; }
        internal PointSourceActions Actions { get; private set; }
        internal List<Vertex> Points { get; private set; }
        internal object PointsLock { get; private set; }
        internal PointSourceStatus Status { get; private set; }

        /// <summary>The bounds the source declares.</summary>
        public BoundingBox3 DeclaredBoundingBox { get; private set; }

        /// <summary>Bounds of the points held now; null while there are none.</summary>
        public BoundingBox3 DataBoundingBox { get; private set; }

        /// <summary>Bounds of every point read so far, over all reads; null before the first.</summary>
        public BoundingBox3 AccumulativeBoundingBox { get; private set; }

        /// <summary>Bounds of the first chunk of points read.</summary>
        public BoundingBox3 FirstBoundingBox { get; private set; }

        /// <summary>A read keeps only the points inside this box; null keeps all.</summary>
        public BoundingBox3 ViewportBoundingBox { get; set; }

        public Vector3 CameraTarget
        {
            get { return Camera.Center; }
        }

        /// <summary>Percentage of the current read done.</summary>
        public double ProgressValue
        {
            get { return m_progressValue; }
            private set
            {
                m_progressValue = value;
                Notify("ProgressValue");
            }
        }

        /// <summary>
        /// Drops the points held and reads them again: at most settings.MaxNumPointsToRead,
        /// taking every n-th point of the source, in chunks of settings.RenderChunkSize. Sets
        /// settings.HasRGB from the source's channels.
        /// </summary>
        internal void ReadInBackground(DisplayProperties settings)
        {
            CancelReadInBackground();

            settings.HasRGB = Array.IndexOf(m_source.getChannelNames(), LidarSDK.LidarDSDK.CHANNEL_NAME_Red) >= 0;

            lock (PointsLock)
            {
                Points.Clear();
                DataBoundingBox = null;
            }

            long count = m_source.getNumPoints();
            uint max = settings.MaxNumPointsToRead;
            uint step = (uint)Math.Max(1, (count + max - 1) / max);
            var buffer = new LidarSDK.PointData[settings.RenderChunkSize];
            BoundingBox3 viewport = ViewportBoundingBox;

            var worker = new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
            worker.DoWork += (sender, e) => Read(worker, count, step, buffer, viewport);
            worker.ProgressChanged += (sender, e) =>
            {
                if (worker != m_worker) return;
                ProgressValue = e.ProgressPercentage;
                RaiseNewData();
            };
            worker.RunWorkerCompleted += (sender, e) =>
            {
                if (worker != m_worker) return;
                m_worker = null;
                Status = PointSourceStatus.Loaded;
                RaiseNewData();
            };

            m_worker = worker;
            Status = PointSourceStatus.Loading;
            ProgressValue = 0;
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Stops the current read; the points read so far stay.
        /// </summary>
        internal void CancelReadInBackground()
        {
            if (m_worker == null) return;
            m_worker.CancelAsync();
            m_worker = null;
            Status = PointSourceStatus.Loaded;
        }

        internal void SynchronizeSettings(ViewablePointSource other)
        {
            Camera.SetParameters(other.Camera);
        }

        private void Read(BackgroundWorker worker, long count, uint step, LidarSDK.PointData[] buffer, BoundingBox3 viewport)
        {
            long first = 0;
            while (first < count && !worker.CancellationPending)
            {
                uint n = m_source.read(first, step, buffer);
                if (n == 0) break;
                first += n * step;

                var chunk = new List<Vertex>((int)n);
                var box = new BoundingBox3(new Point3(double.PositiveInfinity, double.PositiveInfinity, double.PositiveInfinity),
                    new Point3(double.NegativeInfinity, double.NegativeInfinity, double.NegativeInfinity));
                for (int i = 0; i < n; ++i)
                {
                    LidarSDK.PointData p = buffer[i];
                    Point3 pt = new Point3(p.X, p.Y, p.Z);
                    if (viewport != null && !viewport.Contains(pt)) continue;

                    box.Min = box.Min.GrowMin(pt);
                    box.Max = box.Max.GrowMax(pt);
                    // 16-bit channels, the high byte kept
                    Vertex v = new Vertex();
                    v.Set((float)p.X, (float)p.Y, (float)p.Z, 0xFF000000u | (uint)(p.Red >> 8) << 16 | (uint)(p.Green >> 8) << 8 | (uint)(p.Blue >> 8));
                    chunk.Add(v);
                }

                lock (PointsLock)
                {
                    // a cancelled read adds nothing, so a new read starts from empty
                    if (worker.CancellationPending) return;
                    Points.AddRange(chunk);
                    if (chunk.Count > 0)
                    {
                        DataBoundingBox = Union(DataBoundingBox, box);
                        AccumulativeBoundingBox = Union(AccumulativeBoundingBox, box);
                        if (FirstBoundingBox == null) FirstBoundingBox = box;
                    }
                }

                worker.ReportProgress((int)(100 * Math.Min(first, count) / count));
            }
        }

        private static BoundingBox3 Union(BoundingBox3 a, BoundingBox3 b)
        {
            return a == null ? b : new BoundingBox3(a.Min.GrowMin(b.Min), a.Max.GrowMax(b.Max));
        }

        private void RaiseNewData()
        {
            if (NewData != null)
                NewData(this, new NewDataEventArgs());
        }

        internal void Notify(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

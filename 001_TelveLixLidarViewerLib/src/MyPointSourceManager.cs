using System.Collections.Generic;

using LidarSDK = TelveLix.LidarSDK;

namespace TelveLix.LidarViewerLib
{
    /// <summary>
    /// Holds the point sources of the checked lidar layers for a MosaicFilter, which asks for them
    /// by index when it is initialised.
    /// </summary>
    public class MyPointSourceManager : LidarSDK.PointSourceManager
    {
        private readonly List<LidarSDK.PointSource> m_sources = new List<LidarSDK.PointSource>();

        public void Add(LidarSDK.PointSource pointSource)
        {
            m_sources.Add(pointSource);
            setNumSources((uint)m_sources.Count);
        }

        public override LidarSDK.PointSource createPointSource(uint idx)
        {
            return m_sources[(int)idx];
        }
    }
}

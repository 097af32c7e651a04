using System;
using TelveLix.GeoViewer.Types;

namespace TelveLix.GeoViewer.Base
{
    /// <summary>
    /// Opens the tiles of a LTIMultiImageStageViewerX: the viewer calls openTile when a tile is
    /// added or rebuilt and closeTile when it is removed, and asks whether and in which order a
    /// tile is drawn. Layer managers derive from it; this base holds no tiles.
    /// </summary>
    public class LTIViewerImageStageManager : IDisposable
    {
        /// <summary>Sets p to the tile's pipeline; the base knows no tile.</summary>
        public virtual uint openTile(uint id, ref Pipeline p)
        {
            return LT_STATUS.Failure;
        }

        public virtual uint closeTile(uint id, Pipeline p)
        {
            return LT_STATUS.Success;
        }

        /// <summary>Only enabled tiles are drawn.</summary>
        public virtual bool isTileEnabled(uint id)
        {
            return true;
        }

        /// <summary>Tiles are drawn from the lowest z-order up; equal ones in the order they were added.</summary>
        public virtual int getTileZOrder(uint id)
        {
            return 0;
        }

        public virtual void Dispose()
        {
        }
    }
}

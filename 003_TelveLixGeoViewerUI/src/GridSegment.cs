using System.Windows.Shapes;
using TelveLix.GeoViewer.Types;

namespace TelveLix.GeoViewer.UI
{
    /// <summary>
    /// One line of the grid overlay. It is put on the canvas (or recorded by a mock dispatch) when
    /// made and taken off again by Release.
    /// </summary>
    public class GridSegment
    {
        private GridDispatch m_dispatch;
        private Path m_path;

        public GridSegment(GridDispatch dispatch, LTIGeomIntPoint start, LTIGeomIntPoint end)
        {
            m_dispatch = dispatch;
            m_path = m_dispatch.addSegmentToCanvas(start, end);
        }

        public void Release()
        {
            m_dispatch.removeFromCanvas(m_path);
        }
    }
}

/*
 * Viewer kind; every 2D name is 0 and every 3D name is 1, and Map is 2.
 */
namespace TelveLix.GeoViewer.Types
{
	public enum LTIViewerType
	{
		Viewer2D = 0,
		LTIViewerType2D = Viewer2D,
		LTI_VIEWERTYPE_2D = Viewer2D,
		LTI_VIEWER_2D = Viewer2D,
		VIEWER_TYPE_2D = Viewer2D,

		Viewer3D = 1,
		LTIViewerType3D = Viewer3D,
		LTI_VIEWERTYPE_3D = Viewer3D,
		LTI_VIEWER_3D = Viewer3D,
		LTI_VIEWER_TYPE_3D = Viewer3D,

		Map = 2
	}
}

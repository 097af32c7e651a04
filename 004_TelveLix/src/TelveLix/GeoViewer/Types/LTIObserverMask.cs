/*
 * Bit flags telling an observer which changes happened; they combine with bitwise or.
 */
namespace TelveLix.GeoViewer.Types
{
	[System.Flags]
	public enum LTIObserverMask
	{
		OMASK_CONTENT = 1,
		LTI_OBSERVER_CONTENT_CHANGED = OMASK_CONTENT,
		OMASK_SCENE = 2,
		LTI_OBSERVER_SCENE_CHANGED = OMASK_SCENE,
		OMASK_SIZE = 4
	}
}

namespace TelveLix.GeoViewer.Types
{
	/// <summary>
	/// Mouse mode of the viewers. Names that mean one mode share its value; modes that stand as
	/// separate labels of one switch have separate values. The measurement names pair by position:
	/// MeasurementDistance/distance, MeasurementEditPoint/height, MeasurementDelete/dist_hdelta,
	/// OverlayClose/dist_hdelta_azimuth.
	/// </summary>
	public enum LTIViewerAction
	{
		NONE = 0,
		LTI_VIEWERACTION_NONE = NONE,
		LTV_UIMODE_NONE = NONE,

		PAN = 1,
		CLTIPan = PAN,
		LTI_VIEWERACTION_PAN = PAN,
		LTI_VIEWER_ACTION_PAN = PAN,
		Pan = PAN,

		ZOOMIN = 2,
		CLTIZIn = ZOOMIN,
		LTI_VIEWERACTION_ZOOMIN = ZOOMIN,
		LTI_VIEWER_ACTION_ZOOM_IN = ZOOMIN,

		ZOOMOUT = 3,
		CLTIZOut = ZOOMOUT,
		LTI_VIEWERACTION_ZOOMOUT = ZOOMOUT,

		/// <summary>Smooth zoom: dragging zooms in or out.</summary>
		LTI_VIEWERACTION_ZOOMIN100 = 4,
		CLTIWinZoom = LTI_VIEWERACTION_ZOOMIN100,
		FIXEDZOOM = LTI_VIEWERACTION_ZOOMIN100,
		ZoomInOut = LTI_VIEWERACTION_ZOOMIN100,

		LTI_VIEWERACTION_ORBIT = 5,
		CLTIRotate = LTI_VIEWERACTION_ORBIT,
		RotateAzimuthAndElevation = LTI_VIEWERACTION_ORBIT,

		LTI_VIEWERACTION_SELECTION = 6,
		SELECT = LTI_VIEWERACTION_SELECTION,
		DragSelection = LTI_VIEWERACTION_SELECTION,

		LTI_VIEWERACTION_MEASURE = 7,
		CLTIMeasurement = LTI_VIEWERACTION_MEASURE,
		MEASURE = LTI_VIEWERACTION_MEASURE,
		MeasurementDistance = LTI_VIEWERACTION_MEASURE,
		distance = LTI_VIEWERACTION_MEASURE,

		MeasurementEditPoint = 8,
		height = MeasurementEditPoint,

		MeasurementDelete = 9,
		REMOVEPOINTMODE = MeasurementDelete,
		dist_hdelta = MeasurementDelete,

		/// <summary>The measurement is sealed; its control points are moved.</summary>
		OverlayClose = 10,
		LTI_VIEWERACTION_MEAOBJ_MOVE_CONTROLPOINT = OverlayClose,
		dist_hdelta_azimuth = OverlayClose,

		Pause = 11,
		LTI_VIEWERACTION_PAUSED = Pause,

		HDPAN = 12,
		CLTIWinZoomOut = 13,
		CLTI3DMeasurement = 14,
		MEASURELINE = 15,
		NAVIGATIONMODE = 16,
		RotateZ = 17,
		RotateTilt = 18,
		RedPoint = 19,
		Controller2D = 20,
		QuickpanSelection = 21,
		ZoomFull = 22,
		LTI_VIEWERACTION_INSPECT = 23
	}
}

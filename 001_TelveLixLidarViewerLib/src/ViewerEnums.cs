namespace TelveLix.LidarViewerLib
{
    public enum RenderStatus
    {
        None,
        Rendering,
        Rendered,
        RenderError
    }

    /// <summary>
    /// What a drag on the 3D view does. Zoom is another name for SmoothZoom.
    /// </summary>
    public enum NavigationMode
    {
        None,
        Pan,
        Rotate,
        Select,
        SmoothZoom,
        ZoomIn,
        ZoomOut,
        Fly,
        Yaw,
        Tilt,
        Zoom = SmoothZoom
    }

    /// <summary>
    /// Which height range the colour gradient spans. ZUserClamp is another name for Custom: both
    /// use UserGradientMin and UserGradientMax.
    /// </summary>
    public enum GradientModes
    {
        File,
        Accumulative,
        Current,
        First,
        Custom,
        ZUserClamp = Custom
    }

    /// <summary>
    /// NotReady is another name for Uninitialized: no points read yet.
    /// </summary>
    public enum PointSourceStatus
    {
        Uninitialized,
        NotReady = Uninitialized,
        Loading,
        Loaded
    }
}

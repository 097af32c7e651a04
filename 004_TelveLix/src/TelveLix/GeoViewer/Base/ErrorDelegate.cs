namespace TelveLix.GeoViewer.Base
{
    /// <summary>
    /// Reports a failed layer, e.g. a base map server that cannot be reached, with its status.
    /// </summary>
    public delegate void ErrorDelegate(uint layerId, uint status);
}

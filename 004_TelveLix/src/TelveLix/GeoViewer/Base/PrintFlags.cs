namespace TelveLix.GeoViewer.Base
{
    /// <summary>
    /// How a print is sized. The dialog sets NATIVE, FITPAGE or FITPAGES; the print command reads
    /// the same values as UseDynamicRange, Color and UseDynamicRangeScaled.
    /// </summary>
    public enum PrintFlags
    {
        NATIVE = 0,
        UseDynamicRange = NATIVE,
        FITPAGE = 1,
        Color = FITPAGE,
        FITPAGES = 2,
        UseDynamicRangeScaled = FITPAGES
    }
}

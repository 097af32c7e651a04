/*
 * Holds one source band's zero-based index and alpha flag, and shows it as a one-based number or
 * "Alpha".
 */
using System;

namespace TelveLix.GeoViewer.Library.BandSelectUtils
{
    public class SourceBandItem
    {
        public SourceBandItem(int sourceIndex, bool isAlpha)
        {
            Index = (ushort)sourceIndex;
            IsAlpha = isAlpha;
        }

        public ushort Index { get; private set; }

        public bool IsAlpha { get; private set; }

        public override string ToString()
        {
            // Index 0 shows as "1"; alpha items ignore Index.
            return IsAlpha ? "Alpha" : String.Format("{0}", Index + 1);
        }
    }
}

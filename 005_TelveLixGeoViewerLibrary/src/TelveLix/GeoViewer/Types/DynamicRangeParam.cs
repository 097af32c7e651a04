/*
 * Holds an original and a current min/max pair, fixed at construction. As a MarshalByRefObject it
 * crosses application-domain boundaries by reference instead of being copied.
 */
using System;

namespace TelveLix.GeoViewer.Types
{
    public class DynamicRangeParam:MarshalByRefObject
    {
        public double OriginalMin { get; private set; }

        public double OriginalMax { get; private set; }

        public double CurrentMin { get; private set; }

        public double CurrentMax { get; private set; }

        /// <summary>
        /// Arguments are stored as given, with no check that min is at most max.
        /// </summary>
        public DynamicRangeParam(double oMin, double oMax, double cMin, double cMax)
        {
            OriginalMin = oMin;
            OriginalMax = oMax;
            CurrentMin = cMin;
            CurrentMax = cMax;
        }
    }
}

/*
 * Holds a color, a data type and a value kept as text. Convert turns a list of these into
 * LTISampleParams by parsing each value as a double.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using TelveLix.GeoViewer.Types;

namespace TelveLix.GeoViewer.Types
{
    public class SampleParams:MarshalByRefObject
    {
        public LTIColor Color { get; private set; }

        public LTIDataType DataType { get; private set; }

        public string Data { get; private set; }

        public SampleParams(LTIColor color, LTIDataType dataType, string data)
        {
            Color = color;
            DataType = dataType;
            Data = data;
        }

        public static LTISampleParams[] Convert(List<SampleParams> src)
        {
            // A null or empty list gives null rather than an empty array. Double.Parse uses the
            // current culture and throws on text that is not a number.
            return src != null && src.Count > 0 ? src.Select(s => new LTISampleParams(s.Color, s.DataType, Double.Parse(s.Data))).ToArray() : null;
        }
    }
}

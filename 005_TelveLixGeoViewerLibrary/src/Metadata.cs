/*
 * Builds the text shown for each kind of layer metadata. Every class passes a title to the
 * LayerMetadata base and fills Text in its constructor, so the text is fixed at creation and does
 * not follow later changes to the source object. The image, vector and lidar classes write
 * labelled property lines. The geographic class derives the outer edges of the image from its
 * upper-left pixel centre and resolution. Binary data becomes a hex dump and key-value lists
 * become padded name/value lines, while the text and XML classes store the given string unchanged.
 */
using System;
using System.Collections.Generic;
using System.Text;
using TelveLix.GeoViewer.Types;
using System.Globalization;

namespace TelveLix.GeoViewer.Library
{
    public class RootMetadata : LayerMetadata
    {
        public RootMetadata(string name)
            : base(name)
        {
            Text = "";
        }
    }
    public class ImagePropertiesMetadata : LayerMetadata
    {
        public ImagePropertiesMetadata(ImageProps image, LTIImageFormat format, LTIImageSubFormat subformat)
            : base("Image properties")
        {
            LTIColorSpace cs = image.ColorSpace;

            string colorSpaceText = Converters.MyToString(cs);
            // An RGB or RGBA space with more bands than its channels is labelled multispectral
            // with an RGB transform; for example, RGB with 4 bands and an alpha band prints
            // MULTISPECTRAL Alpha with RGB Color Transform.
            if ((cs == LTIColorSpace.LTI_COLORSPACE_RGB && image.NumBands > 3)
                || (cs == LTIColorSpace.LTI_COLORSPACE_RGBA && image.NumBands > 4))
            {
                colorSpaceText = string.Format("MULTISPECTRAL{0} with RGB Color Transform", image.HasAlphaBand ? " Alpha" : string.Empty);
            }
            else
                if ((cs == LTIColorSpace.LTI_COLORSPACE_GRAYSCALE && image.NumBands > 1)
                   || (cs == LTIColorSpace.LTI_COLORSPACE_GRAYSCALEA && image.NumBands > 2)
                   || cs == LTIColorSpace.LTI_COLORSPACE_MULTISPECTRAL)
                {
                    // Grayscale with extra bands, or any MULTISPECTRAL space, gets this plain
                    // label; every other case keeps the prefix-stripped name from Converters.
                    colorSpaceText = string.Format("MULTISPECTRAL{0}", image.HasAlphaBand ? " Alpha" : string.Empty);
                }

            string newline = Environment.NewLine;

            Text = "";
            Text += "Width:             " + image.Width.ToString() + newline;
            Text += "Height:            " + image.Height.ToString() + newline;
            Text += "Number of bands:   " + image.NumBands.ToString() + newline;
            Text += newline;
            Text += "Color space:       " + colorSpaceText + newline;
            Text += "Sample type:       " + Converters.MyToString(image.DataType) + newline;
            Text += "Bits per sample:   " + image.BitsPerSample.ToString() + newline;
            Text += newline;

            // A zero format adds no Format line at all; a zero subformat prints the format alone,
            // and otherwise the line reads format/subformat.
            if (format != 0)
            {
                if (subformat == 0)
                    Text += "Format:            " + Converters.MyToString(format) + newline;
                else
                    Text += "Format:            " + Converters.MyToString(format) + "/"
                    + Converters.MyToString(subformat) + newline;
            }

            // The compression section appears only when all three sizes are positive, which also
            // keeps the divisions below from dividing by zero. Example: nominal 300 and physical
            // 100 print Compression ratio: 3.0 : 1.
            if (image.PhysicalSize > 0 &&
                image.NominalSizeWithAlpha > 0 &&
                image.NominalSizeWithoutAlpha > 0)
            {
                Text += newline;

                Text += string.Format(CultureInfo.InvariantCulture, "Compression ratio: {0:F1} : 1",
                    (double)image.NominalSizeWithAlpha / (double)image.PhysicalSize) + newline;

                // The alpha-free ratio is added only when the two nominal sizes differ.
                if (image.NominalSizeWithAlpha != image.NominalSizeWithoutAlpha)
                {
                    Text += string.Format(CultureInfo.InvariantCulture, "  CR w/o alpha:    {0:F1} : 1",
                        (double)image.NominalSizeWithoutAlpha / (double)image.PhysicalSize) + newline;
                }
                
                if (image.PerBandCR != null)
                {
                    // Loops up to NumBands, so PerBandCR must hold at least that many entries or
                    // indexing throws; bands are numbered from 1 in the text.
                    for (int i = 0; i < image.NumBands; i++)
                    {
                        Text += string.Format(CultureInfo.InvariantCulture, "  Band {0} ratio {1:F1} : 1"
                             , (i + 1), image.PerBandCR[i]) + newline;
                    }
                }
            }
        }
    }

    public class VectorPropertiesMetadata : LayerMetadata
    {
        public VectorPropertiesMetadata(VectorProps vector, LTIImageFormat format, LTIImageSubFormat subformat)
            : base("Vector properties")
        {
            string newline = Environment.NewLine;

            Text = "";
            // Layers are numbered from 0 in the text, unlike the 1-based band numbers in the image
            // properties.
            int numLayers = vector.FeatureLayers.Count;
            Text += "Number of shape layers: ".PadRight(30) + numLayers.ToString() + newline;
            Text += newline;
            for (int i = 0; i < numLayers; i++)
            {
                VectorProps.FeatureLayer layer = vector.FeatureLayers[i];
                Text += ("Layer " + i.ToString() + " name: ").PadRight(30) + layer.Name + newline;
                Text += ("Layer " + i.ToString() + " feature count: ").PadRight(30) + layer.NumFeatures + newline;
            }

            Text += newline;

            // Unlike the image properties, this prints a Format line even when the format is zero.
            if (subformat == 0)
                Text += "Format: ".PadRight(30) + Converters.MyToString(format) + newline;
            else
                Text += "Format: ".PadRight(30) + Converters.MyToString(format) + "/"
                    + Converters.MyToString(subformat) + newline;
        }
    }

    public class LidarPropertiesMetadata : LayerMetadata
    {
        public LidarPropertiesMetadata(LidarProps lidar)
            : base("Lidar properties")
        {
            string newline = Environment.NewLine;

            Text = "";
            Text += "Format: ".PadRight(30) + lidar.FileFormat + newline;
            // The point count uses invariant N0 grouping, so 1234567 prints as 1,234,567; the min
            // and max values use the current culture's default formatting.
            Text += "Number of points: ".PadRight(30) + lidar.NumPoints.ToString("N0", CultureInfo.InvariantCulture) + newline;
            Text += "MinX: ".PadRight(30) + lidar.MinX + newline;
            Text += "MaxX: ".PadRight(30) + lidar.MaxX + newline;
            Text += "MinY: ".PadRight(30) + lidar.MinY + newline;
            Text += "MaxY: ".PadRight(30) + lidar.MaxY + newline;
            Text += "MinZ: ".PadRight(30) + lidar.MinZ + newline;
            Text += "MaxZ: ".PadRight(30) + lidar.MaxZ + newline;


            // N with no precision gives two decimals in the invariant culture, so a scale of 0.001
            // prints as 0.00.
            Text += "Scale X: ".PadRight(30) + lidar.ScaleX.ToString("N", CultureInfo.InvariantCulture) + newline;
            Text += "Scale Y: ".PadRight(30) + lidar.ScaleY.ToString("N", CultureInfo.InvariantCulture) + newline;
            Text += "Scale Z: ".PadRight(30) + lidar.ScaleZ.ToString("N", CultureInfo.InvariantCulture) + newline;

            Text += "Offset X: ".PadRight(30) + lidar.OffsetX.ToString("N", CultureInfo.InvariantCulture) + newline;
            Text += "Offset Y: ".PadRight(30) + lidar.OffsetY.ToString("N", CultureInfo.InvariantCulture) + newline;
            Text += "Offset Z: ".PadRight(30) + lidar.OffsetZ.ToString("N", CultureInfo.InvariantCulture) + newline;

            Text += "Supported fields: ".PadRight(30) + lidar.ChannelNames + newline;
        }
    }

    /// <summary>
    /// Describes the extents, resolution and coordinate reference system of an image.
    /// </summary>
    public class GeographicPropertiesMetadata : LayerMetadata
    {
        /// <summary>
        /// Prints up to ten decimals and drops trailing zeros; string.Format without a culture
        /// applies the current culture's decimal separator.
        /// </summary>
        static string stDoubleFormat = "{0:0.##########}";

        public GeographicPropertiesMetadata(ImageProps image)
            : base("Geographic properties")
        {
            string newline = Environment.NewLine;

            Text = "";
            double left, right, top, bottom;

            // The Min and Max calls below pick the edges whatever the signs of the resolutions.
            ComputeExtents(image, out left, out right, out top, out bottom);
            Text +="Left:          " + string.Format(stDoubleFormat, Math.Min(left, right)) + newline;
            Text +="Top:           " + string.Format(stDoubleFormat, Math.Max(top, bottom)) + newline;
            Text +="Right:         " + string.Format(stDoubleFormat, Math.Max(left, right)) + newline;
            Text +="Bottom:        " + string.Format(stDoubleFormat, Math.Min(top, bottom)) + newline;

            Text += newline;

            Text +="X resolution:  " + string.Format(stDoubleFormat, image.XRes ) + newline;
            Text +="Y resolution:  " + string.Format(stDoubleFormat, image.YRes ) + newline;
            Text += newline;

            Text += "CRS name:      " + image.WKT.CRSName + newline;

            Text += newline;

            Text += "WKT:           " + image.WKT.ToPrettyString() + newline;
        }

        /// <summary>
        /// Pixel values sit at cell centres, so each edge lies half a cell beyond the first or last
        /// centre. Example: ulx 100, xres 10 and width 3 give left 95 and right 100 + 20 + 5 = 125.
        /// A negative yres makes top the larger value.
        /// </summary>
        static private void ComputeExtents(ImageProps image, out double left, out double right, out double top, out double bottom )
        {
            double xres = image.XRes;
            double yres = image.YRes;
            double ulx = image.UpperLeftX;
            double uly = image.UpperLeftY;
            double wid = image.Width;
            double hgt = image.Height;

            left = ulx - xres / 2;
            right = ulx + xres * (wid - 1) + xres / 2;
            top = uly - yres / 2;
            bottom = uly + yres * (hgt - 1) + yres / 2;
        }
    }

    public class TextMetadata : LayerMetadata
    {
        public TextMetadata(string name, string ptext)
            : base(name)
        {
            Text = ptext;
        }
    }

    public class XMLMetadata : LayerMetadata
    {
        public XMLMetadata(string name, string ptext)
            : base(name)
        {
            Text = ptext;
        }
    }

    public class BinaryMetadata : LayerMetadata
    {
        static class HexUtil
        {
            public static string BytesToHex(byte[] bytes, int length, int bytesPerLine)
            {
                // Null or empty input gives an empty string. The length argument sets how many
                // bytes are dumped, and each line shows an 8-digit hex offset, the bytes as hex
                // pairs, then their printable characters.
                if (bytes == null || bytes.Length == 0)
                    return "";

                StringBuilder s = new StringBuilder("");
                for (int i = 0; i < length; i += bytesPerLine)
                {
                    s.AppendFormat("{0:X8}   ", i);
                    // The last line may be short, and three spaces of padding per missing byte
                    // keep the character column aligned. Example: 20 bytes at 16 per line give a
                    // second line of 4 bytes followed by (16-4)*3+3 = 39 spaces.
                    int n = Math.Min(bytesPerLine, bytes.Length - i);
                    for (int j = 0; j < n; j++)
                        s.AppendFormat("{0:X2} ", bytes[i + j]);
                    s.Append(new string(' ', (bytesPerLine - n) * 3 + 3));
                    for (int j = 0; j < n; j++)
                        s.Append(ByteToChar(bytes, i + j));
                    s.Append(Environment.NewLine);
                }

                return s.ToString();
            }
            static char ByteToChar(byte[] b, int offset)
            {
                byte tb = b[offset];
                // Bytes outside 32..127 print as a dot, so control bytes and values above 127
                // never reach the ASCII decoder.
                if (tb < 32 || tb > 127)
                    return '.';

                char[] c = Encoding.ASCII.GetChars(b, offset, 1);
                return c[0];
            }
        }

        public BinaryMetadata(string name, byte[] data)
            : base(name)
        {
            // Dumps the whole array at 16 bytes per line; data must not be null, since data.Length
            // is read here.
            Text = HexUtil.BytesToHex(data, data.Length, 16);
        }
    }

    public class KVPMetadata : LayerMetadata
    {
        private KVPDictionary KVPList { get; set; }
  
        public KVPMetadata(string name, KVPDictionary list)
            : base(name)
        {
            KVPList = list;
            Text = CreateText();            
        }

        private string CreateText()
        {
            string ptext = "";

            // Writes one line per key in the dictionary's enumeration order: the key padded to 40
            // characters, two spaces, then the value. A null value becomes an empty string through
            // Convert.ToString.
            foreach (string key in KVPList.Keys)
            {
                // Values that are not strings are converted to their invariant text form.
                // Longer values are cut to their first 512 characters.
                string val = Convert.ToString(KVPList[key], CultureInfo.InvariantCulture);
                
                if (val.Length > 512)
                    val= val.Remove(512);
                string newKey = key.PadRight(40);

                ptext = ptext + newKey + "  " + val + Environment.NewLine;               
            }
            return ptext;
        }

    }
} // Namespace

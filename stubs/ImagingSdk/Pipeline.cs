// Stand-in for the imaging engine's image pipeline: the reader behind each layer and the viewer's
// mosaic of them. Raster files are decoded with the framework's decoders (BMP, PNG, JPEG, TIFF, GIF)
// and placed by a world file beside them, else in pixel space; WMS maps and OpenStreetMap tiles are
// fetched over HTTP and decoded the same way; lidar points are read through the lidar SDK and drawn
// as dots coloured by height. Sampling is nearest neighbour, reprojection moves the corners only.
// JPIP and image-server streams, vector files and other formats fail with a status naming the format.
// Scenes are exported through the framework's encoders and printed on the printer's device context.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ProjNet.CoordinateSystems;
using ProjNet.CoordinateSystems.Transformations;
using TelveLix.GeoViewer.Types;
using TelveLix.LidarSDK;

namespace TelveLix.GeoViewer.Base
{
    using LTIGeoCoord = TelveLix.GeoViewer.Types.LTIGeoCoord;
    using LTIScene = TelveLix.GeoViewer.Types.LTIScene;

    public class Pipeline
    {
        /// <summary>
        /// Reads the pixel window x0..x1, y0..y1 (edges, full-resolution pixels of the source) into
        /// w x h output pixels of NumBands samples each; NaN marks a pixel without data.
        /// </summary>
        internal delegate float[] Reader(double x0, double y0, double x1, double y1, int w, int h);

        class Raster
        {
            internal int Width, Height;
            internal float[] Data;
        }

        static readonly byte[][] s_gradients =
        {
            new byte[] { 0, 0, 255, 0, 255, 255, 0, 255, 0, 255, 255, 0, 255, 0, 0 },
            new byte[] { 0, 0, 0, 255, 255, 255 }
        };

        Reader m_read;
        Func<LTIScene, int, int, byte[]> m_mosaic;
        Func<LTIGeoCoord> m_mapGeo;
        LTIGeoCoord m_geo;
        ImageHistogram[] m_histograms;
        readonly Dictionary<string, Raster> m_cache = new Dictionary<string, Raster>();
        bool m_bypass, m_failed;
        uint m_layerId;
        ErrorDelegate m_onError;
        PointData[] m_points;
        int m_maxPoints = 500000, m_gradient;
        double m_zMin, m_zMax;

        Pipeline()
        {
            DataType = LTIDataType.Byte;
            NumBands = 3;
        }

        public LTIImageFormat Format { get; private set; }

        public int Width { get; private set; }

        public int Height { get; private set; }

        public int NumBands { get; private set; }

        public LTIDataType DataType { get; private set; }

        public bool HasAlphaBand { get; private set; }

        public bool IsReprojected { get; private set; }

        /// <summary>File size in bytes; 0 for streamed and lidar sources.</summary>
        public long PhysicalSize { get; private set; }

        /// <summary>No-data value of each band; null when the source has none.</summary>
        public LTISampleParams[] NoDataPixel { get; set; }

        public LTIColorSpace ColorSpace
        {
            get
            {
                return NumBands == 1 ? LTIColorSpace.LTI_COLORSPACE_GRAYSCALE
                    : HasAlphaBand ? LTIColorSpace.LTI_COLORSPACE_RGBA : LTIColorSpace.LTI_COLORSPACE_RGB;
            }
        }

        public int BitsPerSample
        {
            get { return DataType == LTIDataType.Byte ? 8 : DataType == LTIDataType.UInt16 ? 16 : 32; }
        }

        public long NominalSizeWithAlpha
        {
            get { return (long)Width * Height * NumBands * BitsPerSample / 8; }
        }

        public long NominalSizeWithoutAlpha
        {
            get { return (long)Width * Height * (HasAlphaBand ? NumBands - 1 : NumBands) * BitsPerSample / 8; }
        }

        /// <summary>
        /// Upper-left corner of the upper-left pixel and pixel size; set it to reinterpret the source
        /// in another system. The mosaic reports the viewer's map.
        /// </summary>
        public LTIGeoCoord GeoCoord
        {
            get { return m_mapGeo != null ? m_mapGeo() : m_geo; }
            set { m_geo = value; }
        }

        /// <summary>
        /// One histogram a band, with 256 buckets over 0..255 for bytes and over the band's range
        /// otherwise, taken from the whole source read at no more than 512 pixels a side.
        /// </summary>
        public ImageHistogram[] Histograms
        {
            get
            {
                if (m_histograms == null)
                {
                    double scale = Math.Max(1.0, Math.Max(Width, Height) / 512.0);
                    float[] data = m_read(0, 0, Width, Height, (int)Math.Max(1, Width / scale), (int)Math.Max(1, Height / scale));
                    m_histograms = Enumerable.Range(0, NumBands).Select(b => histogram(data, b)).ToArray();
                }
                return m_histograms;
            }
        }

        ImageHistogram histogram(float[] data, int band)
        {
            double[] values = Enumerable.Range(0, data.Length / NumBands).Select(i => (double)data[i * NumBands + band]).Where(v => !double.IsNaN(v)).ToArray();
            double min = values.Length > 0 ? values.Min() : 0, max = values.Length > 0 ? values.Max() : 0;
            double mean = values.Length > 0 ? values.Average() : 0, variance = values.Length > 0 ? values.Average(v => (v - mean) * (v - mean)) : 0;
            double lo = DataType == LTIDataType.Byte ? 0 : min, hi = DataType == LTIDataType.Byte ? 256 : max;
            uint[] buckets = new uint[256];
            foreach (double v in values)
                buckets[hi > lo ? (int)Math.Min(255, (v - lo) / (hi - lo) * 256) : 0]++;
            return new ImageHistogram { Buckets = buckets, Count = values.Length, DataType = DataType, Min = min, Max = max, Mean = mean, Variance = variance, StdDev = Math.Sqrt(variance) };
        }

        #region Opening

        /// <summary>
        /// Opens a BMP, PNG, JPEG, TIFF or GIF file. With readWorldFile, a world file beside it
        /// (.tfw/.tifw/.wld style) places it; otherwise it lies in pixel space without a CRS.
        /// </summary>
        public static Pipeline OpenFile(string fileName, bool readWorldFile)
        {
            string ext = Path.GetExtension(fileName).ToLowerInvariant();
            LTIImageFormat format;
            switch (ext)
            {
                case ".tif": case ".tiff": format = LTIImageFormat.LTI_FORMAT_TIFF; break;
                case ".bmp": format = LTIImageFormat.LTI_FORMAT_BMP; break;
                case ".png": format = LTIImageFormat.LTI_FORMAT_PNG; break;
                case ".jpg": case ".jpeg": case ".jpe": format = LTIImageFormat.LTI_FORMAT_JPEG; break;
                case ".gif": format = LTIImageFormat.LTI_FORMAT_GIF; break;
                default:
                    throw new StatusException(LT_STATUS.Failure, string.Format("Cannot open {0}: the {1} format is not supported (BMP, PNG, JPEG, TIFF and GIF are)", fileName, ext.TrimStart('.').ToUpperInvariant()));
            }
            BitmapSource frame = BitmapDecoder.Create(new Uri(Path.GetFullPath(fileName)), BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad).Frames[0];
            Pipeline p = new Pipeline { Format = format, Width = frame.PixelWidth, Height = frame.PixelHeight, PhysicalSize = new FileInfo(fileName).Length };
            p.m_read = p.decode(frame);
            p.m_geo = (readWorldFile ? readWorld(fileName) : null) ?? new LTIGeoCoord(0, 0, 1, 1, 0, 0, null);
            return p;
        }

        /// <summary>Gray, RGB or RGBA samples of the frame, as its pixel format holds them.</summary>
        Reader decode(BitmapSource frame)
        {
            PixelFormat f = frame.Format;
            bool gray = f == PixelFormats.BlackWhite || f == PixelFormats.Gray2 || f == PixelFormats.Gray4 || f == PixelFormats.Gray8 || f == PixelFormats.Gray16 || f == PixelFormats.Gray32Float;
            bool wide = f == PixelFormats.Gray16 || f == PixelFormats.Rgb48 || f == PixelFormats.Rgba64 || f == PixelFormats.Prgba64;
            bool real = f == PixelFormats.Gray32Float;
            HasAlphaBand = !gray && (f == PixelFormats.Bgra32 || f == PixelFormats.Pbgra32 || f == PixelFormats.Rgba64 || f == PixelFormats.Prgba64
                || f == PixelFormats.Rgba128Float || f == PixelFormats.Prgba128Float);
            if (frame.Palette != null)
                foreach (Color c in frame.Palette.Colors)
                    HasAlphaBand |= !gray && c.A < 255;
            NumBands = gray ? 1 : HasAlphaBand ? 4 : 3;
            DataType = real ? LTIDataType.Float32 : wide ? LTIDataType.UInt16 : LTIDataType.Byte;
            PixelFormat target = gray ? (real ? PixelFormats.Gray32Float : wide ? PixelFormats.Gray16 : PixelFormats.Gray8)
                : wide ? (HasAlphaBand ? PixelFormats.Rgba64 : PixelFormats.Rgb48) : PixelFormats.Bgra32;
            BitmapSource source = f == target ? frame : new FormatConvertedBitmap(frame, target, null, 0);
            int n = Width * Height, channels = target.BitsPerPixel / (real ? 32 : wide ? 16 : 8);
            float[] data = new float[n * NumBands];
            if (real)
            {
                source.CopyPixels(data, Width * 4, 0);
            }
            else if (wide)
            {
                ushort[] pixels = new ushort[n * channels];
                source.CopyPixels(pixels, Width * channels * 2, 0);
                for (int i = 0; i < data.Length; i++)
                    data[i] = pixels[i];
            }
            else
            {
                byte[] pixels = new byte[n * channels];
                source.CopyPixels(pixels, Width * channels, 0);
                for (int i = 0; i < n; i++)
                    for (int b = 0; b < NumBands; b++)
                        data[i * NumBands + b] = pixels[i * channels + (gray || b == 3 ? b : 2 - b)];
            }
            return sampler(data, Width, Height, NumBands);
        }

        /// <summary>The world file's extension: first and last letter of the image's, then "w" (".tif" gives ".tfw").</summary>
        static string worldExtension(string ext)
        {
            return ext.Length > 2 ? "." + ext[1] + ext[ext.Length - 1] + "w" : ext + "w";
        }

        /// <summary>World file lines A, D, B, E, C, F; C and F are the centre of the upper-left pixel.</summary>
        static LTIGeoCoord readWorld(string fileName)
        {
            string ext = Path.GetExtension(fileName);
            foreach (string candidate in new[] { worldExtension(ext), ext + "w", ".wld" })
            {
                string path = Path.ChangeExtension(fileName, candidate);
                if (File.Exists(path))
                {
                    double[] v = File.ReadAllLines(path).Where(l => l.Trim().Length > 0).Take(6).Select(l => double.Parse(l, CultureInfo.InvariantCulture)).ToArray();
                    return new LTIGeoCoord(v[4] - (v[0] + v[2]) / 2, v[5] - (v[1] + v[3]) / 2, v[0], v[3], v[2], v[1], null);
                }
            }
            return null;
        }

        /// <summary>
        /// A WMS layer: getMapUrl is a GetMap request whose WIDTH, HEIGHT and BBOX are replaced for
        /// each view; the layer's box (in srs, "EPSG:n") is laid out as 65536 pixels on its long side.
        /// A failed request is reported once through onError until a request succeeds again.
        /// </summary>
        public static Pipeline OpenWMS(string getMapUrl, double minx, double miny, double maxx, double maxy, string srs, uint layerId, ErrorDelegate onError)
        {
            double res = Math.Max(maxx - minx, maxy - miny) / 65536;
            int epsg = 0;
            bool coded = srs != null && (srs.Equals("CRS:84", StringComparison.OrdinalIgnoreCase) ? (epsg = 4326) > 0
                : srs.StartsWith("EPSG:", StringComparison.OrdinalIgnoreCase) && int.TryParse(srs.Substring(5), out epsg));
            Pipeline p = new Pipeline { Format = LTIImageFormat.LTI_FORMAT_WMS, m_layerId = layerId, m_onError = onError };
            p.Width = (int)Math.Ceiling((maxx - minx) / res);
            p.Height = (int)Math.Ceiling((maxy - miny) / res);
            p.m_geo = new LTIGeoCoord(minx, maxy, res, -res, 0, 0, coded ? new WKT(epsg).ToString() : null);
            p.m_read = (x0, y0, x1, y1, w, h) =>
            {
                double left = Math.Min(x0, x1), right = Math.Max(x0, x1), top = Math.Min(y0, y1), bottom = Math.Max(y0, y1);
                string box = string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", minx + left * res, maxy - bottom * res, minx + right * res, maxy - top * res);
                string url = Regex.Replace(getMapUrl, "(?<=[?&])(WIDTH|HEIGHT|BBOX)=[^&]*", m =>
                    m.Groups[1].Value + "=" + (m.Groups[1].Value.ToUpperInvariant() == "WIDTH" ? w.ToString() : m.Groups[1].Value.ToUpperInvariant() == "HEIGHT" ? h.ToString() : box), RegexOptions.IgnoreCase);
                Raster r = p.fetch(url);
                if (r == null)
                    return Enumerable.Repeat(float.NaN, w * h * 3).ToArray();
                double sx = r.Width / (right - left), sy = r.Height / (bottom - top);
                return sampler(r.Data, r.Width, r.Height, 3)((x0 - left) * sx, (y0 - top) * sy, (x1 - left) * sx, (y1 - top) * sy, w, h);
            };
            return p;
        }

        /// <summary>
        /// OpenStreetMap tiles server/z/x/y.png in Web Mercator (wkt), 2^log2TileSize pixels a side,
        /// levels 0..maxLevel; each view takes the level whose pixels are closest to the screen's.
        /// Failed tiles are reported as OpenWMS reports failed maps.
        /// </summary>
        public static Pipeline OpenOSM(string server, int log2TileSize, int maxLevel, string wkt, uint layerId, ErrorDelegate onError)
        {
            const double Extent = 20037508.342789244;
            int tile = 1 << log2TileSize, levels = Math.Min(maxLevel, 30 - log2TileSize);
            Pipeline p = new Pipeline { Format = LTIImageFormat.LTI_FORMAT_OSM, m_layerId = layerId, m_onError = onError };
            p.Width = p.Height = tile << levels;
            p.m_geo = new LTIGeoCoord(-Extent, Extent, 2 * Extent / p.Width, -2 * Extent / p.Width, 0, 0, wkt);
            p.m_read = (x0, y0, x1, y1, w, h) =>
            {
                int z = Math.Max(0, levels - (int)Math.Floor(Math.Log(Math.Max(1, Math.Abs(x1 - x0) / w), 2)));
                double f = Math.Pow(2, levels - z);
                float[] result = new float[w * h * 3];
                Raster r = null;
                int lastX = -1, lastY = -1;
                for (int j = 0; j < h; j++)
                {
                    double py = (y0 + (j + 0.5) * (y1 - y0) / h) / f;
                    for (int i = 0; i < w; i++)
                    {
                        double px = (x0 + (i + 0.5) * (x1 - x0) / w) / f;
                        int tx = (int)Math.Floor(px / tile), ty = (int)Math.Floor(py / tile), k = (j * w + i) * 3;
                        if (tx != lastX || ty != lastY)
                        {
                            r = tx >= 0 && ty >= 0 && tx < 1 << z && ty < 1 << z ? p.fetch(string.Format("{0}/{1}/{2}/{3}.png", server.TrimEnd('/'), z, tx, ty)) : null;
                            lastX = tx;
                            lastY = ty;
                        }
                        int s = r == null ? 0 : ((int)((py - ty * tile) * r.Height / tile) * r.Width + (int)((px - tx * tile) * r.Width / tile)) * 3;
                        for (int b = 0; b < 3; b++)
                            result[k + b] = r == null ? float.NaN : r.Data[s + b];
                    }
                }
                return result;
            };
            return p;
        }

        public static Pipeline OpenJPIP(string server, int port, string layerName)
        {
            throw new StatusException(LT_STATUS.Failure, string.Format("Cannot open jpip://{0}:{1}/{2}: JPIP (JPEG 2000) streams are not supported", server, port, layerName));
        }

        public static Pipeline OpenImageServer(string server, string catalog, string imageName, bool isSpatialIndex)
        {
            throw new StatusException(LT_STATUS.Failure, string.Format("Cannot open {0} from {1}: image server streams are not supported", imageName, server));
        }

        public static Pipeline OpenVector(string fileName)
        {
            throw new StatusException(LT_STATUS.Failure, string.Format("Cannot open {0}: vector ({1}) files are not supported", fileName, Path.GetExtension(fileName).TrimStart('.').ToUpperInvariant()));
        }

        /// <summary>
        /// A point cloud drawn as dots coloured by height, the highest point of a pixel on top. The
        /// pixel size gives about one point a pixel, with the points on the upper bounds in the last
        /// column and row; there is no CRS. The caller keeps and closes the reader.
        /// </summary>
        public static Pipeline OpenLidar(PointSource reader)
        {
            double[] b = reader.getBounds();
            double res = Math.Sqrt((b[1] - b[0]) * (b[3] - b[2]) / Math.Max(1, reader.getNumPoints()));
            if (!(res > 0))
                res = 1;
            Pipeline p = new Pipeline { Format = LTIImageFormat.LTI_FORMAT_LIDAR, m_zMin = b[4], m_zMax = b[5] };
            p.Width = (int)Math.Floor((b[1] - b[0]) / res) + 1;
            p.Height = (int)Math.Floor((b[3] - b[2]) / res) + 1;
            p.m_geo = new LTIGeoCoord(b[0], b[3], res, -res, 0, 0, null);
            p.m_read = (x0, y0, x1, y1, w, h) =>
            {
                PointData[] points = p.m_points;
                if (points == null || p.m_bypass)
                {
                    long count = reader.getNumPoints();
                    points = new PointData[Math.Min(count, p.m_maxPoints)];
                    Array.Resize(ref points, (int)reader.read(0, (uint)Math.Max(1, (count + points.Length - 1) / Math.Max(1, points.Length)), points));
                    p.m_points = points;
                }
                float[] result = Enumerable.Repeat(float.NaN, w * h * 3).ToArray();
                double[] top = new double[w * h];
                byte[] ramp = s_gradients[Math.Abs(p.m_gradient) % s_gradients.Length];
                foreach (PointData pt in points)
                {
                    int i = (int)Math.Floor(((pt.X - b[0]) / res - x0) / (x1 - x0) * w), j = (int)Math.Floor(((b[3] - pt.Y) / res - y0) / (y1 - y0) * h);
                    if (i < 0 || j < 0 || i >= w || j >= h || (!float.IsNaN(result[(j * w + i) * 3]) && pt.Z < top[j * w + i]))
                        continue;
                    top[j * w + i] = pt.Z;
                    double t = Math.Max(0, Math.Min(1, (pt.Z - p.m_zMin) / (p.m_zMax - p.m_zMin))) * (ramp.Length / 3 - 1);
                    int s = Math.Min((int)t, ramp.Length / 3 - 2);
                    for (int c = 0; c < 3; c++)
                        result[(j * w + i) * 3 + c] = (float)(ramp[s * 3 + c] + (ramp[s * 3 + 3 + c] - ramp[s * 3 + c]) * (t - s));
                }
                return result;
            };
            return p;
        }

        /// <summary>A viewer's mosaic: its map's geo coordinates and its drawing of a scene.</summary>
        internal static Pipeline Mosaic(Func<LTIGeoCoord> geo, Func<LTIScene, int, int, byte[]> render)
        {
            return new Pipeline { m_mapGeo = geo, m_mosaic = render };
        }

        #endregion

        #region Reading and drawing

        static Reader sampler(float[] data, int width, int height, int bands)
        {
            return (x0, y0, x1, y1, w, h) =>
            {
                float[] result = new float[w * h * bands];
                for (int j = 0; j < h; j++)
                {
                    int y = (int)Math.Floor(y0 + (j + 0.5) * (y1 - y0) / h);
                    for (int i = 0; i < w; i++)
                    {
                        int x = (int)Math.Floor(x0 + (i + 0.5) * (x1 - x0) / w);
                        bool inside = x >= 0 && y >= 0 && x < width && y < height;
                        for (int b = 0; b < bands; b++)
                            result[(j * w + i) * bands + b] = inside ? data[(y * width + x) * bands + b] : float.NaN;
                    }
                }
                return result;
            };
        }

        /// <summary>A map image or tile as RGB samples, transparent pixels as no data; null when it failed.
        /// The download asserts its web permission, as the native engine needs none: a project
        /// script's sandbox grants it no web access.</summary>
        Raster fetch(string url)
        {
            Raster raster;
            lock (m_cache)
                if (!m_bypass && m_cache.TryGetValue(url, out raster))
                    return raster;
            try
            {
                new WebPermission(NetworkAccess.Connect, url).Assert();
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.UserAgent = "GeoViewer";
                request.Timeout = 20000;
                using (WebResponse response = request.GetResponse())
                using (Stream stream = response.GetResponseStream())
                using (MemoryStream memory = new MemoryStream())
                {
                    stream.CopyTo(memory);
                    memory.Position = 0;
                    BitmapSource image = new FormatConvertedBitmap(BitmapDecoder.Create(memory, BitmapCreateOptions.None, BitmapCacheOption.OnLoad).Frames[0], PixelFormats.Bgra32, null, 0);
                    byte[] pixels = new byte[image.PixelWidth * image.PixelHeight * 4];
                    image.CopyPixels(pixels, image.PixelWidth * 4, 0);
                    raster = new Raster { Width = image.PixelWidth, Height = image.PixelHeight, Data = new float[pixels.Length / 4 * 3] };
                    for (int i = 0; i < raster.Data.Length; i++)
                        raster.Data[i] = pixels[i / 3 * 4 + 3] == 0 ? float.NaN : pixels[i / 3 * 4 + 2 - i % 3];
                }
                m_failed = false;
            }
            catch (Exception)
            {
                raster = null;
                if (!m_failed && m_onError != null)
                    m_onError(m_layerId, LT_STATUS.Failure);
                m_failed = true;
            }
            lock (m_cache)
            {
                if (m_cache.Count > 256)
                    m_cache.Clear();
                m_cache[url] = raster;
            }
            return raster;
        }

        /// <summary>Every band of the sample at k lies within tolerance of the no-data pixel.</summary>
        bool isNoData(float[] s, int k, int tolerance)
        {
            for (int b = 0; b < Math.Min(NumBands, NoDataPixel.Length); b++)
                if (Math.Abs(s[k + b] - NoDataPixel[b].Value) > tolerance)
                    return false;
            return true;
        }

        /// <summary>
        /// Draws the source over premultiplied BGRA pixels (w x h) that show the geo window gx0..gx1,
        /// gy0..gy1: bands through bandMap (null: gray or the first three), min..max stretched to
        /// 0..255 (NaN: the byte range, else the source's range), faded by opacity and its alpha band.
        /// With fill, pixels within tolerance of the no-data pixel stay transparent.
        /// </summary>
        internal void Draw(byte[] pixels, int w, int h, double gx0, double gy0, double gx1, double gy1,
            ushort[] bandMap, double min, double max, double opacity, bool fill, int tolerance)
        {
            LTIGeoCoord g = GeoCoord;
            double x0 = (gx0 - g.m_xUL) / g.m_xRes, x1 = (gx1 - g.m_xUL) / g.m_xRes, y0 = (gy0 - g.m_yUL) / g.m_yRes, y1 = (gy1 - g.m_yUL) / g.m_yRes;
            if (Math.Max(x0, x1) <= 0 || Math.Min(x0, x1) >= Width || Math.Max(y0, y1) <= 0 || Math.Min(y0, y1) >= Height)
                return;
            float[] s = m_read(x0, y0, x1, y1, w, h);
            int colour = HasAlphaBand ? NumBands - 1 : NumBands;
            int[] map = Enumerable.Range(0, 3).Select(c => Math.Min(NumBands - 1, bandMap != null && bandMap.Length > 0 ? bandMap[Math.Min(c, bandMap.Length - 1)] : colour < 3 ? 0 : c)).ToArray();
            if (double.IsNaN(min))
            {
                min = DataType == LTIDataType.Byte ? 0 : map.Min(b => Histograms[b].Min);
                max = DataType == LTIDataType.Byte ? 255 : map.Max(b => Histograms[b].Max);
            }
            double alphaMax = Types.Utils.MaxValue(DataType);
            for (int i = 0; i < w * h; i++)
            {
                int k = i * NumBands;
                if (float.IsNaN(s[k]) || fill && NoDataPixel != null && isNoData(s, k, tolerance))
                    continue;
                double a = opacity * (HasAlphaBand ? s[k + NumBands - 1] / alphaMax : 1);
                for (int c = 0; c < 3; c++)
                    pixels[i * 4 + 2 - c] = (byte)(Math.Max(0, Math.Min(255, (s[k + map[c]] - min) / (max - min) * 255)) * a + pixels[i * 4 + 2 - c] * (1 - a));
                pixels[i * 4 + 3] = (byte)(255 * a + pixels[i * 4 + 3] * (1 - a));
            }
        }

        /// <summary>Premultiplied BGRA pixels of the scene (image positions at its magnification).</summary>
        byte[] render(LTIScene scene, int w, int h)
        {
            if (m_mosaic != null)
                return m_mosaic(scene, w, h);
            byte[] pixels = new byte[w * h * 4];
            LTIGeoCoord g = m_geo;
            double m = scene.magnification;
            Draw(pixels, w, h, g.m_xUL + scene.ulX / m * g.m_xRes, g.m_yUL + scene.ulY / m * g.m_yRes,
                g.m_xUL + (scene.ulX + scene.width) / m * g.m_xRes, g.m_yUL + (scene.ulY + scene.height) / m * g.m_yRes, null, double.NaN, double.NaN, 1, false, 0);
            return pixels;
        }

        /// <summary>Red, green and blue samples of premultiplied BGRA pixels, into the buffer's bands.</summary>
        internal static unsafe void WriteSamples(byte[] pixels, TelveLix.LTISceneBuffer* buffer)
        {
            for (int i = 0; i < buffer->width * buffer->height; i++)
                for (int b = 0; b < buffer->numBands && b < 3; b++)
                {
                    int a = pixels[i * 4 + 3];
                    buffer->samples[i * buffer->numBands + b] = new TelveLix.LTISample { value = a == 0 ? 0 : pixels[i * 4 + 2 - b] * 255 / a, dataType = LTIDataType.Byte, color = LTIColor.LTI_COLOR_RED + b };
                }
        }

        internal static unsafe Types.LTISceneBuffer NewSceneBuffer(byte[] pixels, int w, int h)
        {
            TelveLix.LTISceneBuffer* buffer = (TelveLix.LTISceneBuffer*)Module1.calloc(1, (ulong)sizeof(TelveLix.LTISceneBuffer));
            buffer->width = w;
            buffer->height = h;
            buffer->numBands = 3;
            buffer->samples = (TelveLix.LTISample*)Module1.calloc((ulong)w * (ulong)h * 3, (ulong)sizeof(TelveLix.LTISample));
            WriteSamples(pixels, buffer);
            return new Types.LTISceneBuffer(buffer);
        }

        internal void ClearCache()
        {
            lock (m_cache)
                m_cache.Clear();
            m_points = null;
        }

        /// <summary>While set, every view is read again from the source.</summary>
        internal void BypassCache(bool bypass)
        {
            m_bypass = bypass;
        }

        #endregion

        #region Reprojection

        /// <summary>
        /// The geo coordinates in the target system, from the reprojected corners; null when either
        /// system is unknown or the corners cannot be reprojected.
        /// </summary>
        public LTIGeoCoord IsOKToReproject(WKT target)
        {
            LTIGeoCoord g = GeoCoord;
            try
            {
                CoordinateSystemFactory factory = new CoordinateSystemFactory();
                MathTransform transform = new CoordinateTransformationFactory()
                    .CreateFromCoordinateSystems(factory.CreateFromWkt(g.m_wkt), factory.CreateFromWkt(target.ToString())).MathTransform;
                double x0 = g.m_xUL, y0 = g.m_yUL, x1 = g.m_xUL + Width * g.m_xRes, y1 = g.m_yUL + Height * g.m_yRes;
                transform.Transform(ref x0, ref y0);
                transform.Transform(ref x1, ref y1);
                if (new[] { x0, y0, x1, y1 }.Any(v => double.IsNaN(v) || double.IsInfinity(v)))
                    return null;
                return new LTIGeoCoord(x0, y0, (x1 - x0) / Width, (y1 - y0) / Height, 0, 0, target.ToString());
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>Places the source in the target system (IsOKToReproject); Failure when it cannot.</summary>
        public uint Reproject(WKT target)
        {
            LTIGeoCoord g = IsOKToReproject(target);
            if (g == null)
                return LT_STATUS.Failure;
            m_geo = g;
            IsReprojected = true;
            return LT_STATUS.Success;
        }

        #endregion

        #region Settings

        /// <summary>Vector sources never open here, so there is no line to style.</summary>
        public void SetVectorLayerStyle(Color color, VectorPenStyle style)
        {
        }

        /// <summary>Every source is read whole for each view, so it always has its best quality.</summary>
        public void BlockForBestQuality(bool block)
        {
        }

        /// <summary>Heights colour from gradient.Min to gradient.Max; an empty range keeps the current one.</summary>
        public void SetLidarLayerColorGradientRange(GradientData gradient)
        {
            if (gradient.Max > gradient.Min)
            {
                m_zMin = gradient.Min;
                m_zMax = gradient.Max;
            }
        }

        /// <summary>0: blue to red through green and yellow; 1: black to white (taken modulo 2).</summary>
        public void SetLidarLayerColorGradientTable(int index)
        {
            m_gradient = index;
        }

        public void SetLidarLayerMaxNumPoints(int maxPoints)
        {
            m_maxPoints = Math.Max(1, maxPoints);
            m_points = null;
        }

        #endregion

        #region Export

        /// <summary>
        /// Writes the scene (image positions at its magnification) as PNG, JPEG (quality: flags),
        /// TIFF, BMP or GIF by the file's extension, with a world file beside it if asked; alpha
        /// keeps transparency. Cancelled when interrupt stops returning Success.
        /// </summary>
        public uint ExportToFile(LTIScene scene, string file, bool worldFile, uint flags, Func<uint> interrupt, Func<float, uint> progress, bool alpha)
        {
            string ext = Path.GetExtension(file).ToLowerInvariant();
            BitmapEncoder encoder = ext == ".png" ? new PngBitmapEncoder()
                : ext == ".jpg" || ext == ".jpeg" ? new JpegBitmapEncoder { QualityLevel = flags > 0 && flags <= 100 ? (int)flags : 75 }
                : ext == ".tif" || ext == ".tiff" ? new TiffBitmapEncoder()
                : ext == ".bmp" ? new BmpBitmapEncoder()
                : ext == ".gif" ? (BitmapEncoder)new GifBitmapEncoder()
                : throw new StatusException(LT_STATUS.Failure, string.Format("Cannot export {0}: the {1} format is not supported (PNG, JPEG, TIFF, BMP and GIF are)", file, ext.TrimStart('.').ToUpperInvariant()));
            int w = (int)Math.Round(scene.width), h = (int)Math.Round(scene.height);
            byte[] pixels = new byte[w * h * 4];
            for (int y = 0; y < h; y += 256)
            {
                if (interrupt() != LT_STATUS.Success)
                    return LT_STATUS.Cancelled;
                int rows = Math.Min(256, h - y);
                Buffer.BlockCopy(render(new LTIScene(scene.ulX, scene.ulY + y, w, rows, scene.magnification), w, rows), 0, pixels, y * w * 4, w * rows * 4);
                progress((float)(y + rows) / h);
            }
            BitmapSource image = BitmapSource.Create(w, h, 96, 96, PixelFormats.Pbgra32, null, pixels, w * 4);
            encoder.Frames.Add(BitmapFrame.Create(new FormatConvertedBitmap(image, alpha ? PixelFormats.Bgra32 : PixelFormats.Bgr24, null, 0)));
            using (FileStream stream = File.Create(file))
                encoder.Save(stream);
            if (worldFile)
            {
                LTIGeoCoord g = GeoCoord;
                double xRes = g.m_xRes / scene.magnification, yRes = g.m_yRes / scene.magnification;
                File.WriteAllLines(Path.ChangeExtension(file, worldExtension(ext)), new[] {
                    xRes, 0, 0, yRes, g.m_xUL + (scene.ulX + 0.5) * xRes, g.m_yUL + (scene.ulY + 0.5) * yRes }.Select(v => v.ToString("R", CultureInfo.InvariantCulture)));
            }
            return LT_STATUS.Success;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        struct DOCINFO
        {
            public int cbSize;
            public string lpszDocName, lpszOutput, lpszDatatype;
            public int fwType;
        }

        [DllImport("gdi32.dll", CharSet = CharSet.Unicode)]
        static extern int StartDocW(IntPtr dc, ref DOCINFO info);

        [DllImport("gdi32.dll")]
        static extern int StartPage(IntPtr dc);

        [DllImport("gdi32.dll")]
        static extern int EndPage(IntPtr dc);

        [DllImport("gdi32.dll")]
        static extern int EndDoc(IntPtr dc);

        [DllImport("gdi32.dll")]
        static extern int AbortDoc(IntPtr dc);

        /// <summary>
        /// Prints the scene on the device context that printer (a PrinterCommunication) created:
        /// NATIVE one image pixel a device pixel, FITPAGE fitted to one page, FITPAGES a scene
        /// measured in inches over as many pages as it takes. Throws a StatusException without a
        /// device context or when the document does not start.
        /// </summary>
        public uint ExportToPrinter(LTIScene scene, Func<uint> interrupt, PrintFlags flags, PrinterCommunicationInterface printer)
        {
            PrinterCommunication communication = printer as PrinterCommunication;
            PrinterProperties page = printer.GetPrinterProperties();
            IntPtr dc = communication != null ? communication.GetPrinterDC() : IntPtr.Zero;
            if (dc == IntPtr.Zero || page == null)
                throw new StatusException(LT_STATUS.Failure, "Cannot print: the printer has no device context");
            double f = flags == PrintFlags.NATIVE ? 1 : flags == PrintFlags.FITPAGE ? Math.Min(page.numPixelsX / scene.width, page.numPixelsY / scene.height) : page.dpiX;
            int width = (int)Math.Ceiling(scene.width * f), height = (int)Math.Ceiling(scene.height * f);
            DOCINFO doc = new DOCINFO { cbSize = Marshal.SizeOf(typeof(DOCINFO)), lpszDocName = "GeoViewer" };
            if (StartDocW(dc, ref doc) <= 0)
                throw new StatusException(LT_STATUS.Failure, "Cannot print: the printer did not start the document");
            for (int top = 0; top < height; top += page.numPixelsY)
                for (int left = 0; left < width; left += page.numPixelsX)
                {
                    if (interrupt() != LT_STATUS.Success)
                    {
                        AbortDoc(dc);
                        return LT_STATUS.Cancelled;
                    }
                    int w = Math.Min(page.numPixelsX, width - left), h = Math.Min(page.numPixelsY, height - top);
                    GCHandle pinned = GCHandle.Alloc(render(new LTIScene(scene.ulX * f + left, scene.ulY * f + top, w, h, scene.magnification * f), w, h), GCHandleType.Pinned);
                    try
                    {
                        StartPage(dc);
                        using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(w, h, w * 4, System.Drawing.Imaging.PixelFormat.Format32bppPArgb, pinned.AddrOfPinnedObject()))
                        using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromHdc(dc))
                        {
                            graphics.PageUnit = System.Drawing.GraphicsUnit.Pixel;
                            graphics.DrawImage(bitmap, new System.Drawing.Rectangle(0, 0, w, h));
                        }
                        EndPage(dc);
                    }
                    finally
                    {
                        pinned.Free();
                    }
                }
            EndDoc(dc);
            return LT_STATUS.Success;
        }

        #endregion
    }
}

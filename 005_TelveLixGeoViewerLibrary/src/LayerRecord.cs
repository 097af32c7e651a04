/*
 * Defines the layer records that a tree of map layers holds, for local files, layer groups and
 * remote image services, with the per-layer display state each record carries: color ramp, dynamic
 * range, band selection and opacity. LayerRecord is the shared base, and each subclass supplies
 * its own FullName, which is the path or URL that identifies its source. InitializeDynamicRange
 * takes a layer's image and histograms and turns the project's dynamic range mode into the
 * starting LayerDynamicRange. LazyLayerEnumeratingCollection and its subclasses hand out records
 * one at a time and build each record only when enumeration first reaches its slot. Image and
 * Enabled changes are reported through LayerPropertyChanged.
 */
using TelveLix.GeoViewer.Base;
using TelveLix.GeoViewer.Types;
using TelveLix.TreeControl;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

using TelveLix.LidarSDK;

namespace TelveLix.GeoViewer.Library
{
   /// <summary>
   /// Base for every layer node in the tree. The constructor fills in defaults that hold until a
   /// loader or caller replaces them: no image or vector data, TIFF as the source format, not a
   /// base layer, enabled, no parent, and new default ramp, range, band and opacity objects.
   /// </summary>
   public abstract class LayerRecord : Node
   {
      /// <summary>
      /// Shared by all subclasses, so the first record created gets id 0 and each later one gets
      /// the next value.
      /// </summary>
      private static UInt32 s_nextLayerId;

      /// <summary>
      /// The metadata root is named after the name given here, and the layer id is used up even if
      /// a subclass constructor throws afterwards.
      /// </summary>
      protected LayerRecord(bool isFolder, string name) : base(isFolder)
      {
         Image = null;
         VectorProps = null;
         Name = name;
         IsBaseLayer = false;
         SourceFormat = LTIImageFormat.TIFF;
         SourceSubFormat = LTIImageSubFormat.LTI_SUBFORMAT_NOT_APPLICABLE;
         NoDataPixelOverride = null;
         UseImagePixelValues = false;
         Metadata = new RootMetadata(Name);
         LayerId = s_nextLayerId++;
         Enabled = true;
         Parent = null;

         ColorRamp = new LayerColorRamp();
         DynamicRange = new LayerDynamicRange();
         BandSelect = new LayerBandSelect();
         Opacity = new LayerOpacity();
      }

      /// <summary>
      /// Works out the starting display range for Image and stores it as both the original and
      /// current range. It needs Image, BandSelect.BandMap and the histograms already set. The
      /// aggregate histogram is built from the bands in the current band map, so the result depends
      /// on the band selection when this is called.
      /// </summary>
      public void InitializeDynamicRange(HistogramList histograms)
      {
         DataModel.DynamicRangeMode drMode =
            ProjectSettings.SingletonInstance.DynamicRangeMode;

         double low =
            TelveLix.GeoViewer.Types.Utils.MinValue(Image.DataType);
         double high =
            TelveLix.GeoViewer.Types.Utils.MaxValue(Image.DataType);

         // One histogram over the selected bands; its Min, Max, Mean and StdDev feed the branches
         // below.
         ImageHistogram agg =
            histograms.aggregate(BandSelect.BandMap);

         // 8-bit images always get their type's full range, whatever the project mode says.
         if (Image.DataType == LTIDataType.LTI_DATATYPE_UINT8)
         {
            low = TelveLix.GeoViewer.Types.Utils.MinValue(
                     LTIDataType.LTI_DATATYPE_UINT8);
            high = TelveLix.GeoViewer.Types.Utils.MaxValue(
                      LTIDataType.LTI_DATATYPE_UINT8);
         }
         else
         {
            double numStdDev;

            // MinMax uses the image metadata's min or max for the selected bands when present, and
            // otherwise falls back to the histogram extremes, each bound on its own.
            if (drMode == DataModel.DynamicRangeMode.MinMax)
            {
               low = Image.getMetadataMin(BandSelect.BandMap) ?? agg.Min;
               high = Image.getMetadataMax(BandSelect.BandMap) ?? agg.Max;
            }
            else if (drMode == DataModel.DynamicRangeMode.StdDev)
            {
               if (Image != null && histograms != null)
               {
                  numStdDev = ProjectSettings.SingletonInstance.DynamicRangeNumStdDev;
                  // A setting of zero or less falls back to 3. Worked case: mean 100, standard
                  // deviation 20 and 3 give a range of 40 to 160.
                  if (numStdDev <= 0.0)
                     numStdDev = 3.0;

                  low = agg.Mean - numStdDev * agg.StdDev;
                  high = agg.Mean + numStdDev * agg.StdDev;
               }
            }
            else if (drMode == DataModel.DynamicRangeMode.Off)
            {
               // With the mode Off, only complex data uses the standard deviation range; other
               // types keep the full type range set at the top.
               if (Image.DataType == LTIDataType.LTI_DATATYPE_FCOMPLEX ||
                   Image.DataType == LTIDataType.LTI_DATATYPE_DCOMPLEX)
               {
                  numStdDev = ProjectSettings.SingletonInstance.DynamicRangeNumStdDev;
                  if (numStdDev <= 0.0)
                     numStdDev = 3.0;

                  low = agg.Mean - numStdDev * agg.StdDev;
                  high = agg.Mean + numStdDev * agg.StdDev;
               }
            }
         }

         // Clamps the result to the data type's limits. For example, mean 10 and standard
         // deviation 20 with 3 give -50, which becomes the type minimum for an unsigned type.
         low = Math.Max(low, TelveLix.GeoViewer.Types.Utils.MinValue(Image.DataType));
         high = Math.Min(high, TelveLix.GeoViewer.Types.Utils.MaxValue(Image.DataType));

         DynamicRange.init(low, high);
      }

      /// <summary>
      /// Backing delegate for LayerPropertyChanged; listeners are added and removed through the
      /// event accessors below.
      /// </summary>
      private PropertyChangedEventHandler notifyPropertyChangedEvent;
      public event PropertyChangedEventHandler LayerPropertyChanged
      {
         add { notifyPropertyChangedEvent += value; }
         remove { notifyPropertyChangedEvent -= value; }
      }

      private void NotifyPropertyChanged(String p)
      {
         if (notifyPropertyChangedEvent != null)
         {
            notifyPropertyChangedEvent(this, new PropertyChangedEventArgs(p));
         }
      }

      public UInt32 LayerId { get; private set; }

      public bool IsBaseLayer { get; set; }

      public string Copyright { get; set; }

      private ImageProps m_image;
      public ImageProps Image
      {
         get { return m_image; }
         // Raises "Image" on every assignment, including one with the same value.
         set
         {
            m_image = value;
            NotifyPropertyChanged("Image");
         }
      }

      public VectorProps VectorProps { get; set; }

      public LidarProps LidarProps { get; set; }

      public LayerColorRamp ColorRamp
      {
         get;
         set;
      }

      public LayerDynamicRange DynamicRange
      {
         get;
         set;
      }

      public LayerBandSelect BandSelect
      {
         get;
         set;
      }

      public LayerOpacity Opacity
      {
         get;
         set;
      }

      public ErrorDelegate ErrorCallback
      {
         get;
         set;
      }

      public WKT AutoCRS
      {
         get;
         set;
      }


      // Convenience properties
      public bool IsVector
      {
         get { return FormatSupport.IsVector(SourceFormat); }
      }

      public bool IsLidar
      {
         get
         {
            return FormatSupport.IsLidar(SourceFormat, SourceSubFormat);
         }
      }

      /// <summary>
      /// Stored as the tree node's IsChecked, so checking the node in the tree and setting Enabled
      /// are the same thing. "Enabled" is raised only when the value actually changes.
      /// </summary>
      public bool Enabled
      {
         get { return IsChecked; }
         set
         {
            if (IsChecked != value)
            {
               IsChecked = value;
               if (notifyPropertyChangedEvent != null)
                  notifyPropertyChangedEvent(this, new PropertyChangedEventArgs("Enabled"));
            }
         }
      }

      public LTIImageFormat SourceFormat { get; set; }
      public LTIImageSubFormat SourceSubFormat { get; set; }

      public System.Windows.Media.Color VectorColor { get; set; }

      public VectorPenStyle VectorStyle { get; set; }

      /// <summary>
      /// The original fields keep a second enabled flag and gradient index next to the current
      /// ones; the default constructor does not set gradientIdx, so it starts at 0.
      /// </summary>
      public class LayerColorRamp
      {
         public bool enabled = false;
         public ushort gradientIdx;

         public bool originalEnabled = false;
         public ushort originalGradientIdx = 0;
      }

      /// <summary>
      /// Holds two ranges: original, set by init, and current, which the user adjusts. Both start
      /// at 0 to 1. The initialized flag records whether init has run since the last reset that
      /// cleared it.
      /// </summary>
      public class LayerDynamicRange
      {
         public bool initialized { get; private set; }

         public double currentMin { get; private set; }
         public double currentMax { get; private set; }
         public double originalMin { get; private set; }
         public double originalMax { get; private set; }

         /// <summary>
         /// Rebuilds a range from saved parameters. With a null argument it keeps 0 to 1 and stays
         /// uninitialized.
         /// </summary>
         public LayerDynamicRange(DynamicRangeParam dynamicRange)
         {
            originalMin = currentMin = 0.0;
            originalMax = currentMax = 1.0;

            if (dynamicRange != null)
            {
               init(dynamicRange.OriginalMin, dynamicRange.OriginalMax);
               setCurrent(dynamicRange.CurrentMin, dynamicRange.CurrentMax);
            }
         }

         public LayerDynamicRange()
         {
            originalMin = currentMin = 0.0;
            originalMax = currentMax = 1.0;
         }

         /// <summary>
         /// Sets both ranges to the same values without checking their order, so min greater than
         /// max is stored as given.
         /// </summary>
         public void init(double min, double max)
         {
            initialized = true;

            originalMin = currentMin = min;

            originalMax = currentMax = max;
         }

         /// <summary>
         /// Copies the original range back into the current one. By default it also clears
         /// initialized; pass false to keep the flag.
         /// </summary>
         public void reset(bool unInitialize = true)
         {
            if (unInitialize)
               initialized = false;

            currentMin = originalMin;
            currentMax = originalMax;
         }

         /// <summary>
         /// The minimum is checked against the maximum still in place. From current 0 to 1,
         /// setCurrent(5, 10) sets min to 0, since 5 &gt;= 1 gives 1 - 1, and then max to 10,
         /// ending at 0 to 10.
         /// </summary>
         public void setCurrent(double min, double max)
         {
            setMin(min);
            setMax(max);
         }

         /// <summary>
         /// Keeps min below the current max. With max 10, setMin(12) stores 9.
         /// </summary>
         public void setMin(double min)
         {
            if (min >= currentMax)
            {
               currentMin = currentMax - 1.0;
            }
            else
            {
               currentMin = min;
            }
         }

         /// <summary>
         /// Keeps max above the current min. With min 5, setMax(3) stores 6.
         /// </summary>
         public void setMax(double max)
         {
            if (max <= currentMin)
            {
               currentMax = currentMin + 1.0;
            }
            else
            {
               currentMax = max;
            }
         }
      }

      /// <summary>
      /// Band order used to view the image, which is also the band list InitializeDynamicRange
      /// builds its histogram from.
      /// </summary>
      public class LayerBandSelect : INotifyPropertyChanged
      {
         private ushort[] m_bandMap;
         public ushort[] BandMap
         {
            get { return m_bandMap; }
            set
            {
               // Raises "BandMap" on every assignment, while Enabled raises only on a change.
               m_bandMap = value;
               NotifyPropertyChanged("BandMap");
            }
         }

         private bool m_enabled;

         public bool Enabled
         {
            get { return m_enabled; }
            set
            {
               if (m_enabled != value)
               {
                  m_enabled = value;
                  NotifyPropertyChanged("Enabled");
               }
            }
         }

         private PropertyChangedEventHandler notifyPropertyChangedEvent;
         public event PropertyChangedEventHandler PropertyChanged
         {
            add { notifyPropertyChangedEvent += value; }
            remove { notifyPropertyChangedEvent -= value; }
         }

         private void NotifyPropertyChanged(String p)
         {
            if (notifyPropertyChangedEvent != null)
            {
               notifyPropertyChangedEvent(this, new PropertyChangedEventArgs(p));
            }
         }
      }

      public LTISampleParams[] NoDataPixelOverride
      {
         get;
         set;
      }

      public bool UseImagePixelValues
      {
         get;
         set;
      }

      public class LayerOpacity
      {
         public double Alpha;
      }

      public LayerMetadata Metadata
      {
         get;
         private set;
      }

      public void AddMetadata(LayerMetadata data)
      {
         this.Metadata.Add(data);
      }

      public bool MetadataAdded
      {
         get;
         set;
      }

      public abstract String FullName
      {
         get;
      }
   }

   /// <summary>
   /// The collection is its own enumerator: each GetEnumerator call resets one shared index and
   /// returns this object. Two enumerations running at the same time therefore move the same
   /// position, and Dispose does nothing.
   /// </summary>
   public class LazyLayerEnumeratingCollection : IEnumerable<LayerRecord>, IEnumerator<LayerRecord>
   {
      private int m_index;
      private LayerRecord[] m_layers;

      /// <summary>
      /// Starts with an array of nulls, so every record is made by MakeLayer the first time
      /// enumeration reaches it.
      /// </summary>
      protected LazyLayerEnumeratingCollection(int size)
      {
         m_layers = new LayerRecord[size];
      }

      public LazyLayerEnumeratingCollection(LayerRecord[] layers)
      {
         m_layers = layers;
      }

      /// <summary>
      /// The base version returns the slot as it is, so a null entry in an array passed to the
      /// public constructor stays null.
      /// </summary>
      protected virtual LayerRecord MakeLayer(int index)
      {
         return m_layers[index];
      }

      /// <summary>
      /// Reset puts the index at -1, so the first MoveNext moves to slot 0.
      /// </summary>
      public System.Collections.IEnumerator GetEnumerator()
      {
         Reset();
         return this;
      }

      public Object Current
      {
         get { return m_layers[m_index]; }
      }

      public bool MoveNext()
      {
         if (++m_index >= m_layers.Length)
            return false;

         // Made records are cached in the array, so a later enumeration returns the same objects
         // without building them again.
         if (m_layers[m_index] == null)
            m_layers[m_index] = MakeLayer(m_index);

         return true;
      }

      public void Reset()
      {
         m_index = -1;
      }

      public void Dispose()
      {
      }

      LayerRecord IEnumerator<LayerRecord>.Current
      {
         get { return m_layers[m_index]; }
      }

      IEnumerator<LayerRecord> IEnumerable<LayerRecord>.GetEnumerator()
      {
         Reset();
         return this;
      }
   }

   /// <summary>
   /// Record for a layer read from a file. Name is the file name alone and FullName is the path as
   /// passed in.
   /// </summary>
   public class FileLayerRecord : LayerRecord
   {
      private string m_fullName;

      public FileLayerRecord(string fileName, bool readWorldFiles, System.Windows.Media.Color vectorColor, VectorPenStyle vectorStyle) :
         base(false, Path.GetFileName(fileName))
      {
         this.m_fullName = fileName;
         this.ReadWorldFiles = readWorldFiles;
         this.VectorColor = vectorColor;
         this.VectorStyle = vectorStyle;
      }

      public bool ReadWorldFiles { get; set; }

      public override string FullName
      {
         get { return m_fullName; }
      }

      public LidarSDK.PointReader PointReader { get; set; }
   }

   /// <summary>
   /// Builds one FileLayerRecord per path when enumeration reaches it, and all of them share the
   /// world-file flag, color and pen style given here.
   /// </summary>
   public class FileLayerRecordCollection : LazyLayerEnumeratingCollection
   {
      private string[] m_paths;
      private bool m_readWorldFiles;
      private System.Windows.Media.Color m_vectorColor;
      private VectorPenStyle m_vectorStyle;

      public FileLayerRecordCollection(string[] paths, bool readWorldFiles, System.Windows.Media.Color vectorColor, VectorPenStyle vectorStyle) :
         base(paths.Length)
      {
         m_paths = paths;
         m_readWorldFiles = readWorldFiles;
         m_vectorColor = vectorColor;
         m_vectorStyle = vectorStyle;
      }

      protected override LayerRecord MakeLayer(int index)
      {
         return new FileLayerRecord(m_paths[index], m_readWorldFiles, m_vectorColor, m_vectorStyle);
      }
   }

   /// <summary>
   /// Folder node that groups other layers under a name.
   /// </summary>
   public class VirtualLayerRecord : LayerRecord
   {
      public VirtualLayerRecord(string name) :
         base(true, name)
      {
         // A null name is rejected with ArgumentNullException after the base constructor has
         // already run.
         if (base.Name == null)
            throw new ArgumentNullException("name", "Layer group name must be specified");
      }

      public override string FullName
      {
         get { return this.Name; }
      }
   }

   /// <summary>
   /// Record for an image served by a remote image server, addressed by server, catalog and item
   /// name.
   /// </summary>
   public class ExpressServerLayerRecord : LayerRecord
   {
      public ExpressServerLayerRecord(string server, string catalog, string imageName, bool isSpatialIndex) :
         base(false, Path.GetFileName(imageName))
      {
         if (server.StartsWith("http://", true, null) ||
            server.StartsWith("https://", true, null))
         {
            Server = server;
         }
         else
         {
            Server = "http://" + server;
         }
         
         
         Catalog = catalog;
         ImageName = imageName;
         IsSpatialIndex = isSpatialIndex;
      }

      public string Server { get; private set; }
      public string ImageName { get; private set; }
      public string Catalog { get; private set; }
      public bool IsSpatialIndex { get; private set; }

      public override string FullName
      {
         get
         {
            return String.Format("{0}/telvelix/iserv/getimage?cat={1}&item={2}",
               Server, Catalog, ImageName);
         }
      }
   }

   /// <summary>
   /// Record for one WMS layer. It keeps the server, the extra query text, the format and the
   /// bounding box that the GetMap URL is built from.
   /// </summary>
   public class WMSLayerRecord : LayerRecord
   {
      public WMSLayerRecord(string server, string userParams, string layerName, string format,
         BoundingBox bbox, System.Windows.Media.Color? viewerBackground) :
         base(false, layerName)
      {
         Server = server;
         UserParams = userParams;
         LayerName = layerName;
         Format = format;
         BoundingBox = bbox;
         ViewerBackground = viewerBackground;
      }

      public string Server { get; private set; }
      public string UserParams { get; private set; }
      public string LayerName { get; private set; }
      public string LayerTitle { get; set; }
      public string SRS { get { return BoundingBox.SRS; } }
      public string Format { get; set; }
      public string BBOX
      {
         get 
         {
            // Six decimal places are kept in the order minx,miny,maxx,maxy. The invariant culture
            // decides the decimal separator.
            return string.Format(System.Globalization.CultureInfo.InvariantCulture,
               "{0:f6},{1:f6},{2:f6},{3:f6}",
               BoundingBox.minx, BoundingBox.miny, BoundingBox.maxx, BoundingBox.maxy);
         }
      }

      public BoundingBox BoundingBox { get; set; }

      public System.Windows.Media.Color? ViewerBackground { get; private set; }

      public static string BuildGetCapabilitiesUrl(string server, string userParams)
      {
         if (string.IsNullOrEmpty(server))
            return string.Empty;

         // userParams is added as it stands, so the caller must include any leading "&".
         string url = String.Format("http://{0}?SERVICE=WMS&REQUEST=GetCapabilities&VERSION=1.1.1",
            server);

         if (!string.IsNullOrEmpty(userParams))
            url += userParams;

         return url;
      }

      public override string FullName
      {
         get { return BuildGetCapabilitiesUrl(Server, UserParams); }
      }

      /// <summary>
      /// Turns the background into the hex RGB form used for BGCOLOR. A missing or transparent
      /// color gives white, "0xFFFFFF".
      /// </summary>
      private string GetViewerBackgroundColorString()
      {
         if (!ViewerBackground.HasValue ||
            ViewerBackground == System.Windows.Media.Colors.Transparent)
         {
            return "0xFFFFFF";
         }

         // Alpha is dropped; a color with R 255, G 128 and B 0 gives "0xFF8000".
         return string.Format("0x{0}{1}{2}",
            ViewerBackground.Value.R.ToString("X2"),
            ViewerBackground.Value.G.ToString("X2"),
            ViewerBackground.Value.B.ToString("X2"));
      }

      /// <summary>
      /// Builds a GetMap request with a fixed 100 by 100 size, using the record's layer, format,
      /// bounds, SRS and background.
      /// </summary>
      public string GetPartialWmsGetMapUrl()
      {
         string url = string.Format(
            "http://{0}?SERVICE=WMS&REQUEST=GetMap&STYLES=&HEIGHT=100&WIDTH=100&VERSION=1.1.1&EXCEPTIONS=application/vnd.ogc.se_xml" +
               "&LAYERS={1}&FORMAT={2}&BBOX={3}&SRS={4}&BGCOLOR={5}",
            Server, LayerName, Format, BBOX,
            SRS, GetViewerBackgroundColorString());

         // Added after the fixed parameters, so a value that repeats one of them yields a
         // duplicate key in the query.
         if (!string.IsNullOrEmpty(UserParams))
            url += UserParams;

         // Only the exact string "image/png" asks for a transparent background.
         if (Format == "image/png")
            url += "&TRANSPARENT=TRUE";

         return url;
      }
   }

   /// <summary>
   /// Record for a tiled map source. It keeps the tile size as a power of two, the deepest level
   /// and a WKT string, and its FullName is just the server.
   /// </summary>
   public class OSMLayerRecord : LayerRecord
   {
      public OSMLayerRecord(string server, string layerName, int log2tileSize, int maxLevel, string wkt) :
         base(false, layerName)
      {
         Server = server;
         LayerName = layerName;
         Log2TileSize = log2tileSize;
         MaxLevel = maxLevel;
         WKT = wkt;
      }

      public string Server { get; private set; }
      public string LayerName { get; private set; }
      public int Log2TileSize { get; private set; }
      public int MaxLevel { get; private set; }
      public string WKT { get; private set; }

      public override string FullName
      {
         get { return Server; }
      }
   }

   /// <summary>
   /// Builds a WMSLayerRecord for each layer tag when enumeration reaches it. Every record shares
   /// the server, extra parameters, format and background given here.
   /// </summary>
   public class WMSLayerRecordCollection : LazyLayerEnumeratingCollection
   {
      private List<LayerTagCollection> m_layerTags;
      private string m_server;
      private string m_userParams;
      private string m_srs;
      private string m_format;
      private System.Windows.Media.Color? m_viewerBackground;

      public WMSLayerRecordCollection(List<LayerTagCollection> tags, string server,
         string userParams, string srs, string format, System.Windows.Media.Color? viewerBackground) :
         base(tags.Count)
      {
         m_layerTags = tags;
         m_server = server;
         m_userParams = userParams;
         m_srs = srs;
         m_format = format;
         m_viewerBackground = viewerBackground;
      }

      /// <summary>
      /// Picks the first bounding box whose SRS string equals the requested SRS exactly.
      /// </summary>
      protected override LayerRecord MakeLayer(int index)
      {
         var n = from bb in m_layerTags[index].BoundingBoxes
                  where bb.SRS == m_srs
                  select bb;

         var q = from bb in n
                  select bb;

         // First throws InvalidOperationException when the layer has no bounding box in the
         // requested SRS, and that exception surfaces from MoveNext during enumeration.
         BoundingBox bbox = q.First<BoundingBox>();

         WMSLayerRecord record = new WMSLayerRecord(m_server, m_userParams,
            m_layerTags[index].LayerName, m_format, bbox, m_viewerBackground);

         return record;
      }
   }

   /// <summary>
   /// Record for a JPIP image stream, with an error callback passed on to the base ErrorCallback.
   /// </summary>
   public class JPIPLayerRecord : LayerRecord
   {
      public JPIPLayerRecord(string server, int port, string layerName, ErrorDelegate callback) :
         base(false, layerName)
      {
         Server = server;
         Port = port;
         LayerName = layerName;
         ErrorCallback = callback;
      }

      public string Server { get; private set; }
      public string LayerName { get; private set; }
      public Int32 Port { get; private set; }

      public override string FullName
      {
         get { return string.Format("jpip://{0}:{1}/{2}", Server, Port, LayerName); }
      }
   }
}

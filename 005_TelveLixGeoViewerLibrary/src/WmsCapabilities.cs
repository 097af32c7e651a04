/*
 * Downloads a WMS GetCapabilities document over HTTP and turns it into a layer tree and a sorted
 * list of GetMap formats, accepting only version 1.1.1 documents with a WMT_MS_Capabilities root.
 * GetCapabilities clears prior results, records the URL and calls QueryWmsServer, which fetches
 * the text with GetServerCapabilitiesResponse and hands it to ParseServerResponse; that checks the
 * version, reads the formats and recursively parses Layer elements. Per layer, SRSs, the lat/lon
 * box, bounding boxes and the scale hint are taken from the layer itself or, when absent, from
 * ancestors, so parents must be parsed before children. Public methods report failure as false
 * plus an error string instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Xml;
using System.Xml.Linq;

using TelveLix.GeoViewer.Base;
using TelveLix.GeoViewer.Types;

namespace TelveLix.GeoViewer.Library
{
  public class WmsCapabilities
  {
    #region Private Data

    /// <summary>
    /// Both start empty; the request sends them only when both are non-empty, otherwise it uses
    /// default credentials.
    /// </summary>
    private string m_userName;
    private string m_password;
    private string m_capabilitiesXml;
    /// <summary>
    /// Milliseconds, passed to HttpWebRequest.Timeout; the default 100000 is 100 seconds.
    /// </summary>
    private int m_timeout;
    /// <summary>
    /// Holds a single synthetic root tag after a query; the top Layer and its descendants hang
    /// beneath it.
    /// </summary>
    private LayerTagCollection m_layers;
    private List<string> m_getMapFormats;

    // Constant XML tags used in parsing the WMS capabilities XML
    private static string XML_111_ROOT = "WMT_MS_Capabilities";
    /// <summary>
    /// These are plain XName strings with no namespace, so elements and attributes match only by
    /// exact, case-sensitive local name.
    /// </summary>
    private static string XML_VERSION = "version";
    private static string XML_LAYER = "Layer";
    private static string XML_SRS = "SRS";
    private static string XML_NAME = "Name";
    private static string XML_TITLE = "Title";
    private static string XML_LAT_LON_BOUNDING_BOX = "LatLonBoundingBox";
    private static string XML_MAXX = "maxx";
    private static string XML_MAXY = "maxy";
    private static string XML_MINX = "minx";
    private static string XML_MINY = "miny";
    private static string XML_RESX = "resx";
    private static string XML_RESY = "resy";
    private static string XML_BOUNDING_BOX = "BoundingBox";
    private static string XML_OPAQUE = "opaque";
    private static string XML_SCALE_HINT = "ScaleHint";
    private static string XML_MAX = "max";
    private static string XML_MIN = "min";
    private static string XML_GET_MAP = "GetMap";
    private static string XML_FORMAT = "Format";

    #endregion // Private Data

    #region Accessors
    /// <summary>
    /// The live list, filled in sorted order by ParseGetMapFormats and emptied by
    /// ClearCapabilities.
    /// </summary>
    public List<string> GetMapFormats
    {
      get { return m_getMapFormats; }
    }

    public string CapabilitiesURL { get; private set; }

    public ObservableCollection<LayerTagCollection> Layers
    {
      get { return this.m_layers; }
    }

    /// <summary>
    /// A re-serialized copy of the last response that loaded as XML, kept even if later parsing
    /// fails.
    /// </summary>
    public string CapabilitiesXml
    {
      get { return this.m_capabilitiesXml; }
    }

    public int Timeout
    {
      get { return this.m_timeout; }
      set { this.m_timeout = value; }
    }
    #endregion // Accessors

    #region Constructor

    public WmsCapabilities()
    {
      m_layers = new LayerTagCollection();
      m_userName = string.Empty;
      m_password = string.Empty;
      m_getMapFormats = new List<string>();
      this.CapabilitiesURL = string.Empty;
      m_capabilitiesXml = string.Empty;
      m_timeout = 100000;
    }

    #endregion // Constructor

    /// <summary>
    /// Accepts only the root WMT_MS_Capabilities with version 1.1.1; for example "1.1" gives
    /// revision 0 and fails, and "1.3.0" fails.
    /// </summary>
    private static bool IsSupportedVersion(string rootElementName, string version)
    {
      if (string.IsNullOrEmpty(rootElementName) || string.IsNullOrEmpty(version))
      {
        return false;
      }

      if (WmsCapabilities.XML_111_ROOT != rootElementName)
      {
        return false;
      }

      const string DELIM = ".";
      var splitVersion = version.Split(DELIM.ToCharArray(), 4);

      var major = 0;
      var minor = 0;
      var revision = 0;

      if (splitVersion.Length > 0)
      {
        // Convert.ToInt16 throws on non-numeric or empty parts and on values above 32767; the
        // exception surfaces as the query's error message.
        major = Convert.ToInt16(splitVersion[0]);
      }

      if (splitVersion.Length > 1)
      {
        minor = Convert.ToInt16(splitVersion[1]);
      }

      if (splitVersion.Length > 2)
      {
        revision = Convert.ToInt16(splitVersion[2]);
      }

      // version is 1.1.1
      if ((1 == major) && (1 == minor) && (1 == revision))
      {
        return true;
      }

      return false;
    }

    /// <summary>
    /// Name is optional and becomes empty when absent; Title is required.
    /// </summary>
    private static void ParseNameAndTitle(XElement layer, LayerTagCollection tag)
    {
      tag.LayerName = layer.Elements(XML_NAME).Any() ? layer.Element(XML_NAME).Value : string.Empty;

      try
      {
        // A missing Title makes Element return null, and the resulting exception is replaced by a
        // GeoViewerException.
        tag.LayerTitle = layer.Element(XML_TITLE).Value;
      }
      catch (Exception)
      {
        throw new GeoViewerException("Layer missing required Title element");
      }
    }

    // Get the SRS's at this layer and parents
    private static void ParseSRSs(XElement layer, LayerTagCollection tag)
    {
      // Collects non-empty SRS element texts from this Layer and every enclosing Layer, own ones
      // first.
      var SRSs = from n in
                   layer.AncestorsAndSelf(XML_LAYER).Where(n => n.GetType() == typeof(XElement))
                   from n2
                     in n.Elements(XML_SRS).ToArray()
                   select n2.Value.ToString()
                     into n
                     where n.Length > 0
                     select n;

      // Distinct keeps the first occurrence, so an SRS repeated by a parent is added once at the
      // child's position.
      foreach (string SRS in SRSs.Distinct())
        tag.SRSs.Add(SRS);
    }

    //<summary>
    //Search up the tag for a non-null LatLonBoundingBox
    //</summary>
    private static LatLonBoundingBox FindFirstParentLatLonBoundingBox(LayerTagCollection tag)
    {
      // If the tag has no parent, immediately return undefined
      if (tag.Parent == null)
        return null;

      // Look for a parent with a non-null Lat/Lon BBox
      LayerTagCollection currentTag = tag;
      // Parents are already parsed when a child is, so the first parent with a box already holds
      // any box it inherited.
      while (currentTag.Parent != null)
      {
        currentTag = (LayerTagCollection)currentTag.Parent;
        if (currentTag.LatLonBoundingBox != null)
        {
          return currentTag.LatLonBoundingBox;
        }
      }

      // If no lat/lon bbox is found, we must throw an exception since this is a Required element
      throw new GeoViewerException("No LatLonBoundingBox found in Layer or parents");
    }

    /// <summary>
    /// Uses the layer's own LatLonBoundingBox if present, otherwise a new box built from the
    /// nearest parent tag's.
    /// </summary>
    private static void ParseLatLonBoundingBox(XElement layer, LayerTagCollection tag)
    {
      XElement llbbox = layer.Element(XML_LAT_LON_BOUNDING_BOX);

      // If the layer has a LLBBox, parse it
      if (llbbox != null)
      {
        // Arguments go in max x, max y, min x, min y order, parsed with invariant culture; a
        // missing attribute throws.
        tag.LatLonBoundingBox = new LatLonBoundingBox(double.Parse(llbbox.Attribute(XML_MAXX).Value, CultureInfo.InvariantCulture),
                                                      double.Parse(llbbox.Attribute(XML_MAXY).Value, CultureInfo.InvariantCulture),
                                                      double.Parse(llbbox.Attribute(XML_MINX).Value, CultureInfo.InvariantCulture),
                                                      double.Parse(llbbox.Attribute(XML_MINY).Value, CultureInfo.InvariantCulture));
      }
      else
      {
        // If the layer doesn't have a llbbox, search up the tree for the first non-null parent's llbbox
        var parentBox = FindFirstParentLatLonBoundingBox(tag);
        // Null only for a tag with no parent, such as the root tag filled by the top Layer; it is
        // then left without a box.
        if (parentBox != null)
          tag.LatLonBoundingBox = new LatLonBoundingBox(parentBox);
      }
    }

    /// <summary>
    /// Adds BoundingBox elements from this element and then each XML ancestor, skipping any SRS
    /// already seen, so the nearest definition of an SRS wins. Boxes lacking a resolution get one
    /// derived from a reference box that has both resx and resy.
    /// </summary>
    private static void ParseUniqueBoundingBoxes(XElement layer, ref LayerTagCollection tag, ref List<string> SRSs)
    {
      var bboxes = layer.Elements(XML_BOUNDING_BOX);
      foreach (var bbox in bboxes)
      {
        // A missing SRS attribute yields null, which is tracked like any other value, so only the
        // first SRS-less box is kept.
        var SRS = (string)bbox.Attribute(XML_SRS);
        // Check for uniqueness in the SRS
        if (SRSs.Exists(n => SRS == n) == false)
        {
          double? resx = null;
          double? resy = null;
          var xAttrib = bbox.Attribute(XML_RESX);
          if (xAttrib != null)
          {
            resx = double.Parse(xAttrib.Value, CultureInfo.InvariantCulture);
          }
          var yAttrib = bbox.Attribute(XML_RESY);
          if (yAttrib != null)
          {
            resy = double.Parse(yAttrib.Value, CultureInfo.InvariantCulture);
          }
          var box = new BoundingBox(double.Parse(bbox.Attribute(XML_MAXX).Value, CultureInfo.InvariantCulture),
                                                           double.Parse(bbox.Attribute(XML_MAXY).Value, CultureInfo.InvariantCulture),
                                                           double.Parse(bbox.Attribute(XML_MINX).Value, CultureInfo.InvariantCulture),
                                                           double.Parse(bbox.Attribute(XML_MINY).Value, CultureInfo.InvariantCulture),
                                                           resx,
                                                           resy,
                                                           SRS);
          tag.BoundingBoxes.Add(box);
          SRSs.Add(SRS);
        }
      }
      // The first box with both resolutions, possibly from a deeper element, serves as the
      // reference.
      BoundingBox referenceBox = tag.BoundingBoxes.Find((BoundingBox n) => { return n.resx.HasValue && n.resy.HasValue; });
      if (referenceBox != null)
      {
        List<BoundingBox> listWithoutValues = tag.BoundingBoxes.FindAll((BoundingBox n) => { return !n.resx.HasValue || !n.resy.HasValue; });
        foreach (BoundingBox box in listWithoutValues)
        {
          if (referenceBox != null)
          {
            // Reproject the reference box into this box's SRS to derive its resolution from the reference pixel extent.
            double origWidth = (referenceBox.maxx - referenceBox.minx) / referenceBox.resx.Value;
            double origHeight = (referenceBox.maxy - referenceBox.miny) / referenceBox.resy.Value;
            // The reference size in pixels: for example 0..10 by 0..5 at resolution 0.01 is 1000
            // by 500 pixels, a diagonal of about 1118.03.
            double referenceDiagonal = Math.Sqrt(origWidth * origWidth + origHeight * origHeight);
            var minGeoPointLatLon = new LTIGeomDblPoint(referenceBox.minx, referenceBox.miny);
            var maxGeoPointLatLon = new LTIGeomDblPoint(referenceBox.maxx, referenceBox.maxy);
            string srs = referenceBox.SRS ?? string.Empty;
            // Only an "EPSG:" prefix is removed, in any case; a box whose SRS (or the reference's)
            // is not a plain integer after that is left without a derived resolution.
            if (srs.StartsWith("epsg:", true, null))
            {
              srs = srs.Substring(5);
            }
            int fromCode;
            if (!int.TryParse(srs, out fromCode))
              continue;
            var fromWKT = new WKT(fromCode);
            srs = box.SRS ?? string.Empty;
            if (srs.StartsWith("epsg:", true, null))
            {
              srs = srs.Substring(5);
            }
            int toCode;
            if (!int.TryParse(srs, out toCode))
              continue;
            var toWKT = new WKT(toCode);
            // Reprojection is attempted only when both EPSG codes map to a CRS that is not None.
            if (!fromWKT.IsNone() && !toWKT.IsNone())
            {
              try
              {
                WKT.ReprojectPoint(ref minGeoPointLatLon, fromWKT, toWKT);
                WKT.ReprojectPoint(ref maxGeoPointLatLon, fromWKT, toWKT);
                origWidth = maxGeoPointLatLon.x - minGeoPointLatLon.x;
                origHeight = maxGeoPointLatLon.y - minGeoPointLatLon.y;
                // The reprojected corner-to-corner span divided by the reference pixel diagonal:
                // corners spanning 1,000,000 by 500,000 units give about 1,118,034 / 1118.03, so
                // resx is about 1000.
                box.resx = Math.Sqrt(origWidth * origWidth + origHeight * origHeight) / referenceDiagonal;
                // resy is the negative of resx; a reprojection exception is swallowed and leaves
                // both unset, so the next recursion level may try again.
                box.resy = box.resx != null ? -box.resx : null;
              }
              catch
              {
              }
            }
          }
        }
      }

      // If the parent exists, search it for more unique boundingboxes
      if (layer.Parent != null)
      {
        // Recursion climbs through every XML ancestor, including non-Layer elements, until the
        // document root.
        ParseUniqueBoundingBoxes(layer.Parent, ref tag, ref SRSs);
      }
    }

    private static void ParseBoundingBoxes(XElement layer, LayerTagCollection tag)
    {
      // A fresh SRS list per layer makes uniqueness apply within one tag, not across the tree.
      var SRSs = new List<string>();
      ParseUniqueBoundingBoxes(layer, ref tag, ref SRSs);
    }

    /// <summary>
    /// Takes the first ScaleHint found on the layer or its nearest XML ancestor; max is passed
    /// before min.
    /// </summary>
    private static void ParseScaleHint(XElement layer, ref LayerTagCollection tag)
    {
      var shint = layer.Element(XML_SCALE_HINT);
      if (shint != null)
      {
        tag.ScaleHint = new ScaleHint(double.Parse(shint.Attribute(XML_MAX).Value, CultureInfo.InvariantCulture),
                                      double.Parse(shint.Attribute(XML_MIN).Value, CultureInfo.InvariantCulture));
      }
      else
      {
        if (layer.Parent != null)
        {
          ParseScaleHint(layer.Parent, ref tag);
        }
      }
    }

    /// <summary>
    /// Only the exact value "1" sets Opaque; anything else leaves the tag's existing value, and the
    /// attribute is not inherited.
    /// </summary>
    private static void ParseOpaque(XElement layer, LayerTagCollection tag)
    {
      var opaqueAtt = layer.Attribute(XML_OPAQUE);
      if (opaqueAtt != null && opaqueAtt.Value == "1")
      {
        tag.Opaque = true;
      }
    }

    /// <summary>
    /// Parses one Layer into the given tag, then its child Layers depth-first; Title is parsed
    /// first so a missing one stops parsing before anything else is filled.
    /// </summary>
    private void ParseLayers(XElement layer, ref LayerTagCollection tag)
    {
      // Required: each layer MUST have a title
      ParseNameAndTitle(layer, tag);

      // optional: multiple SRSs and boundingboxes can be specified
      ParseSRSs(layer, tag);

      // optional: single et of lat/lon coordinates
      ParseLatLonBoundingBox(layer, tag);

      // optional: multiple boundingboxes can be specified
      ParseBoundingBoxes(layer, tag);

      // optional: scale hint but may not be defined
      ParseScaleHint(layer, ref tag);

      ParseOpaque(layer, tag);

      // now recursively parse the rest of the layers
      foreach (XElement child in layer.Elements(XML_LAYER))
      {
        var curTag = new LayerTagCollection();
        // Parent must be set before the recursive call because the lat/lon fallback walks Parent
        // links.
        curTag.Parent = tag;
        tag.Children.Add(curTag);

        ParseLayers(child, ref curTag);
      }
    }

    /// <summary>
    /// Appends the Format values of one GetMap element, ordered by the default string comparer; the
    /// list is not cleared here.
    /// </summary>
    private void ParseGetMapFormats(XElement getMap)
    {
      var formats = from n in getMap.Elements(XML_FORMAT)
                    select n.Value
                      into n
                      orderby n
                      select n;

      foreach (string format in formats)
        m_getMapFormats.Add(format);
    }

    private void ParseServerResponse(XmlReader response, ref LayerTagCollection tag)
    {
      var document = XDocument.Load(response);

      var rootName = document.Root.Name.ToString();
      // A missing version attribute throws here rather than reporting a wrong version.
      if (IsSupportedVersion(rootName, document.Root.Attribute(XML_VERSION).Value) == false)
      {
        throw new GeoViewerException("Wrong server version");
      }

      // First throws when the document has no GetMap element; only the first one found is read.
      var getMap = document.Root.Descendants(XML_GET_MAP).First();
      ParseGetMapFormats(getMap);

      // The first Layer in document order fills the passed tag itself, so its name and title
      // replace the placeholder values set on the root tag.
      var element = document.Root.Descendants(XML_LAYER).First();
      ParseLayers(element, ref tag);
    }

    /// <summary>
    /// Returns true with the response body in capabilities, or false with a message in stError;
    /// both out values are reset first.
    /// </summary>
    public static bool GetServerCapabilitiesResponse(string getCapabilitiesUrl, string userName, string password, int timeout, ref string capabilities, ref string stError)
    {
      capabilities = string.Empty;
      stError = string.Empty;

      if (string.IsNullOrEmpty(getCapabilitiesUrl))
      {
        stError = "GetCapabilities URL was not specified";
        return false;
      }
      HttpWebRequest httpWebRequest = null;
      System.IO.Stream dataStream = null;
      HttpWebResponse httpWebResponse = null;

      try
      {
        // Create a Web request to the server
        httpWebRequest = (HttpWebRequest)WebRequest.Create(getCapabilitiesUrl);
        httpWebRequest.UserAgent = "TelveLix_GeoViewer/3.0";
        // Timeout is in milliseconds.
        httpWebRequest.Timeout = timeout;

        if (!string.IsNullOrEmpty(userName) && !string.IsNullOrEmpty(password))
        {
          httpWebRequest.Credentials = new NetworkCredential(userName, password);
        }
        else
        {
          httpWebRequest.Credentials = CredentialCache.DefaultCredentials;
        }
        httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();

        dataStream = httpWebResponse.GetResponseStream();
        var reader = new System.IO.StreamReader(dataStream);
        capabilities = reader.ReadToEnd();

        return true;
      }
      catch (WebException webEx)
      {
        // Produces the fixed text, two line breaks, "Status Code: " with the WebException status,
        // a line break and the exception message.
        stError = string.Format("{0}{3}{3}Status Code: {2}{3}{1}", "WMS server could not connect", webEx.Message, webEx.Status, Environment.NewLine);
      }
      catch (Exception ex)
      {
        stError = string.Copy(ex.Message);
      }
      finally
      {
        // The stream and response are closed whether reading succeeded or not.
        if (dataStream != null)
        {
          dataStream.Close();
        }
        if (httpWebResponse != null)
        {
          httpWebResponse.Close();
        }
        httpWebRequest = null;
      }

      return false;
    }

    /// <summary>
    /// Fills m_layers from the server's response; returns false with stError set on any fetch or
    /// parse failure.
    /// </summary>
    private bool QueryWmsServer(string getCapabilitiesUrl, ref string stError)
    {
      // Clear out the list
      this.Layers.Clear();

      var capabilities = string.Empty;
      System.Xml.XmlReader reader = null;
      if (GetServerCapabilitiesResponse(getCapabilitiesUrl, m_userName, m_password, m_timeout, ref capabilities, ref stError))
      {
        try
        {
          System.IO.TextReader textReader = new System.IO.StringReader(capabilities);
          
          var xmlReaderSettings = new XmlReaderSettings();
          // DTDs are parsed, but a null XmlResolver keeps external DTDs and entities from being
          // fetched.
          xmlReaderSettings.DtdProcessing = DtdProcessing.Parse;
          xmlReaderSettings.XmlResolver = null;
          reader = XmlReader.Create(textReader, xmlReaderSettings);

          // Start by placing a root node onto our collection of tags
          // This root node will encapsulate all other layers and allow the client to parse out the other layers
          var rootTag = new LayerTagCollection();
          rootTag.LayerName = "root";
          rootTag.LayerTitle = "";
          // The root tag is added before parsing, so a parse failure can leave it, partly filled,
          // in Layers.
          m_layers.Add(rootTag);

          // The text is read a second time only to store a formatted copy; the first reader is
          // still unread and goes to ParseServerResponse.
          textReader = new System.IO.StringReader(capabilities);
          var doc = XDocument.Load(XmlReader.Create(textReader, xmlReaderSettings));
          m_capabilitiesXml = doc.ToString(SaveOptions.None);
          ParseServerResponse(reader, ref rootTag);

          return true;
        }
        catch (Exception ex)
        {
          stError = ex.Message;
          // When the stored XML is non-empty but lacks the 1.1.1 root name, up to 255 of its
          // characters are appended to the error, with "..." if it was longer.
          if (string.IsNullOrEmpty (m_capabilitiesXml) == false && 
            m_capabilitiesXml.Contains("WMT_MS_Capabilities") == false)
          {
            stError = string.Format("{0}{1}{2}{3}", stError,
                                                    Environment.NewLine,
                                                    m_capabilitiesXml.Substring(0, Math.Min(255, m_capabilitiesXml.Length)),
                                                    m_capabilitiesXml.Length > 255 ? "..." : string.Empty);
          }
        }
        finally
        {
          if (reader != null)
          {
            reader.Close();
          }
        }
      }

      return false;
    }

    // Public methods

    public void ClearCapabilities()
    {
      // Clears the layer tree, formats and URL; the stored capabilities XML and Timeout are kept.
      this.Layers.Clear();
      m_getMapFormats.Clear();
      this.CapabilitiesURL = string.Empty;
    }

    public bool GetCapabilities(string getCapabilitiesUrl, ref string stError)
    {
      // Results are cleared first, so an empty URL returns false with empty collections and
      // stError unchanged.
      ClearCapabilities();

      if (string.IsNullOrEmpty(getCapabilitiesUrl))
      {
        return false;
      }
      // The URL is recorded before querying, so it stays set even when the query fails.
      this.CapabilitiesURL = getCapabilitiesUrl;

      return QueryWmsServer(getCapabilitiesUrl, ref stError);
    }
  }
}

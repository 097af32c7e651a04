/*
 * Option objects handed to export and print. ExportOptions and PrintOptions each build their own
 * PrintExportCommonOptions in their constructors, so the two never share one instance. The
 * GeoTIFF, PNG and JPEG subclasses add one format setting each, starting from the default
 * constants on ExportOptions.
 */
using System.Collections.Generic;

using TelveLix.GeoViewer.Types;

namespace TelveLix.GeoViewer.Library
{
    /// <summary>
    /// Common options used by Export and Print
    /// </summary>
    public class PrintExportCommonOptions
    {
        public PrintExportCommonOptions()
        {
            // Starts empty rather than null, so callers can add layer entries straight away.
            SelectedLayerIds = new Dictionary<uint, bool>();
            // Stays null until a caller assigns a scene.
            Scene = null;
        }

        // result grid
        public double GeoUnitsPerPixel { get; set; }

        public string GeoUnitName { get; set; }

        public Dictionary<uint, bool> SelectedLayerIds { get; set; }
        
        public LTIScene Scene { get; set; }

        public PrintExportTarget Target { get; set; }
    }

    /// <summary>
    /// Export options shared by general Export's settings
    /// </summary>
    public class ExportOptions
    {
        /// <summary>
        /// The JpegExportOptions constructor copies this into Quality, so a new JPEG export starts
        /// at 85 unless changed.
        /// </summary>
        public const int jpegQualityDefault = 85;

        /// <summary>
        /// The PngExportOptions constructor copies this into Compression, giving 9 by default.
        /// </summary>
        public const int pngCompressionDefault = 9;

        /// <summary>
        /// The GeoTiffExportOptions constructor copies this, so LZW is off unless set.
        /// </summary>
        public const bool geoTiffUseLzwCompressionDefault = false;
        
        public ExportOptions()
        {
            Common = new PrintExportCommonOptions();
            // Set to an empty string rather than null, so string use needs no null check.
            FileName = string.Empty;
            WriteWorldFile = false;
        }

        /// <summary>
        /// A public field, unlike the auto-properties around it, but it is still filled in the
        /// constructor.
        /// </summary>
        public PrintExportCommonOptions Common;

        // result image dimensions
        public double ResolutionX { get; set; }

        public double ResolutionY { get; set; }

        public string FileName { get; set; }

        public bool WriteWorldFile { get; set; }

        /// <summary>
        /// Not set in the constructor, so it is null until assigned.
        /// </summary>
        public GridDefinitionInterface GridOptions { get; set; }
    }

    /// <summary>
    /// GeoTiff Export Options
    /// </summary>
    public class GeoTiffExportOptions : ExportOptions
    {
        public GeoTiffExportOptions()
        {
            UseLzwCompression = geoTiffUseLzwCompressionDefault;
        }

        public bool UseLzwCompression { get; set; }
    }

    /// <summary>
    /// PNG Export Options
    /// </summary>
    public class PngExportOptions : ExportOptions
    {
        public PngExportOptions()
        {
            Compression = pngCompressionDefault;
        }

        public int Compression { get; set; }
    }

    /// <summary>
    /// JPEG Export Options
    /// </summary>
    public class JpegExportOptions : ExportOptions
    {

        public JpegExportOptions()
        {
            Quality = jpegQualityDefault;
        }

        public int Quality { get; set; }
    }

    /// <summary>
    /// The object that carries values for printing
    /// </summary>
    public class PrintOptions
    {
        public PrintOptions()
        {
            Common = new PrintExportCommonOptions();
            // Starts as the concrete Base.PrinterCommunication. The property is typed by the
            // interface, so a caller may put another implementation in its place.
            PrinterCommunication = new Base.PrinterCommunication();
        }

        public double InchesX { get; set; }

        public double InchesY { get; set; }

        public Base.PrintFlags Flags { get; set; }

        public PrintExportCommonOptions Common { get; set; }

        // printer communication object
        public Base.PrinterCommunicationInterface PrinterCommunication { get; set; }
    }
}

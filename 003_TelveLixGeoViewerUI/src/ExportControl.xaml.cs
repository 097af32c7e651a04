/*
 * Holds the state of the export dialog and turns it into ExportOptions. Init must run before the
 * other members, since most of them call the dispatch it stores. SelectedExtent converts the
 * chosen extent into an image-pixel scene and sets the native size, which reruns the preset
 * sizing. The preset sizing and the ExportWidth, ExportHeight and Resolution setters all end in
 * setResolution, so width, height and resolution stay consistent. Grid settings are written into
 * the dispatch's grid definition, which the overlay shows, and buttonOK_Click gathers all of this,
 * checks the file and closes the window.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using TelveLix.GeoViewer.Library;
using TelveLix.GeoViewer.Types;

namespace TelveLix.GeoViewer.UI
{
    /// <summary>
    /// Export settings: file, size in pixels (or map units per pixel) and an optional split into
    /// tiles, which the grid overlay shows on the map while the dialog is open.
    /// </summary>
    public partial class ExportControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Null until OK passes its checks; the subclass follows the file extension.
        /// </summary>
        public ExportOptions Options { get; private set; }

        private IExportDispatch m_localDispatch;
        private PrintExportTarget m_target;
        // The extent's scene in map pixels at magnification 1; null for the other targets.
        private LTIScene m_extentScene;
        private Extent m_selectedExtent;
        private int m_imageWidth;
        private int m_imageHeight;
        /// <summary>
        /// Derived only in setResolution, rounded from the dispatch's results.
        /// </summary>
        private int m_exportWidth;
        private int m_exportHeight;
        private double m_resolution;
        private ExportDimensionType m_dimensionType;
        private GridInputType m_gridInput;
        /// <summary>
        /// Both start at 2 and are read as counts, map units or pixels according to GridInput.
        /// </summary>
        private double m_gridX = 2;
        private double m_gridY = 2;

        public ExportControl()
        {
            InitializeComponent();
        }

        public void Init(bool isMulti, IExportDispatch dispatch, PrintExportTarget exportTarget)
        {
            m_localDispatch = dispatch;
            m_target = exportTarget;
            FileName = m_localDispatch.GetPersistedFileName();
            MapUnits = m_localDispatch.MapUnits();
            if (!isMulti)
            {
                colorspaceWarning.Text = "";
            }
            // Set last: the bindings read the dispatch at once.
            DataContext = this;
        }

        public string FileName { get; set; }

        public bool WriteWorldFile { get; set; }

        public string MapUnits { get; private set; }

        /// <summary>
        /// The native size of what is exported, in map pixels at magnification 1.
        /// </summary>
        public int ImageWidth
        {
            get { return m_imageWidth; }
            // Every change reruns the preset sizing, which may overwrite the export size.
            set { m_imageWidth = value; updateDimensions(); }
        }

        public int ImageHeight
        {
            get { return m_imageHeight; }
            set { m_imageHeight = value; updateDimensions(); }
        }

        public Extent SelectedExtent
        {
            get { return m_selectedExtent; }
            set
            {
                m_selectedExtent = value;
                // The extent goes through the dispatch to geo coordinates and then to image
                // pixels, one corner at a time.
                LTIGeomDblBBox geoReg = m_localDispatch.latLonToGeoRegion(m_selectedExtent.BBox());
                LTIGeomDblPoint a = m_localDispatch.geoToImagePos(new LTIGeomDblPoint(geoReg.xMin, geoReg.yMin));
                LTIGeomDblPoint b = m_localDispatch.geoToImagePos(new LTIGeomDblPoint(geoReg.xMax, geoReg.yMax));
                // The corners may map in either order on an image axis.
                m_extentScene = new LTIScene(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Abs(b.x - a.x), Math.Abs(b.y - a.y), 1);
                // The width goes to the field and only the height goes through its setter, so
                // updateDimensions runs once with both sides new. The casts truncate: 1023.7 gives
                // 1023.
                m_imageWidth = (int)m_extentScene.width;
                ImageHeight = (int)m_extentScene.height;
            }
        }

        public Array DimensionTypes
        {
            get { return Enum.GetValues(typeof(ExportDimensionType)); }
        }

        public ExportDimensionType DimensionType
        {
            get { return m_dimensionType; }
            set
            {
                m_dimensionType = value;
                updateDimensions();
                NotifyPropertyChanged("DimensionType");
                // IsCustom is derived from DimensionType, so its bindings need their own notice.
                NotifyPropertyChanged("IsCustom");
            }
        }

        public bool IsCustom
        {
            get { return m_dimensionType == ExportDimensionType.Custom; }
        }

        public int ExportWidth
        {
            get { return m_exportWidth; }
            // The dispatch turns the typed width into a resolution; setResolution then recomputes
            // both sides from it, so the height follows and the width shown is the rounded value
            // derived back.
            set { setResolution(m_localDispatch.resolutionFromWidth(m_imageWidth, value)); }
        }

        public int ExportHeight
        {
            get { return m_exportHeight; }
            set { setResolution(m_localDispatch.resolutionfromHeight(m_imageHeight, value)); }
        }

        /// <summary>
        /// Map units per exported pixel; width and height follow it.
        /// </summary>
        public double Resolution
        {
            get { return m_resolution; }
            set { setResolution(value); }
        }

        /// <summary>
        /// The longest side of the preset sizes: Full keeps the native size, Custom keeps what was
        /// entered, the others scale down to their side without ever scaling up.
        /// </summary>
        private void updateDimensions()
        {
            // Without a native size there is nothing to scale, and Custom keeps what the user last
            // entered.
            if (m_imageWidth <= 0 || m_imageHeight <= 0 || m_dimensionType == ExportDimensionType.Custom)
            {
                return;
            }
            // Full, and any type not listed, keeps the longer native side, which gives a scale of
            // 1.
            int side = Math.Max(m_imageWidth, m_imageHeight);
            switch (m_dimensionType)
            {
                case ExportDimensionType.Print:
                    side = 3300;
                    break;
                case ExportDimensionType.Medium:
                    side = 1600;
                    break;
                case ExportDimensionType.Web:
                    side = 800;
                    break;
            }
            // For example, 5000 × 2000 at Web gives 800 / 5000 = 0.16, so the width becomes 800
            // and the height follows; 600 × 400 at Print gives 3300 / 600 > 1, which is clamped to
            // 1.
            double scale = Math.Min(1.0, side / (double)Math.Max(m_imageWidth, m_imageHeight));
            // Only the width sets the resolution; the height is derived from it in setResolution.
            setResolution(m_localDispatch.resolutionFromWidth(m_imageWidth, m_imageWidth * scale));
        }

        private void setResolution(double resolution)
        {
            m_resolution = resolution;
            m_exportWidth = (int)Math.Round(m_localDispatch.widthFromResolution(m_imageWidth, resolution));
            m_exportHeight = (int)Math.Round(m_localDispatch.heightFromResolution(m_imageHeight, resolution));
            NotifyPropertyChanged("Resolution");
            NotifyPropertyChanged("ExportWidth");
            NotifyPropertyChanged("ExportHeight");
        }

        /// <summary>
        /// Tiled export is a Pro feature. Turning it on lays the grid over what is exported.
        /// </summary>
        public bool GridEnabled
        {
            // The state lives in the dispatch's grid definition, not in this control.
            get { return m_localDispatch.GetGridDefinition().isEnabledGrid; }
            set
            {
                if (value && !m_localDispatch.IsLicensed())
                {
                    Messenger.Message(Window.GetWindow(this), "GeoViewer Pro Required", "Exporting in tiles is available in GeoViewer Pro");
                    // When refused, the setter goes on as if the grid were turned off: false is
                    // stored and the notification lets the bindings read false again.
                    value = false;
                }
                if (value)
                {
                    // Map and View targets let the dispatch place the overlay; other targets use
                    // the extent's scene, which is null until SelectedExtent is set.
                    if (m_target == PrintExportTarget.Map)
                    {
                        m_localDispatch.setGridOverlayToMap();
                    }
                    else if (m_target == PrintExportTarget.View)
                    {
                        m_localDispatch.setGridOverlayToView();
                    }
                    else
                    {
                        m_localDispatch.GetGridOverlay().Scene = m_extentScene;
                    }
                }
                m_localDispatch.GetGridDefinition().isEnabledGrid = value;
                // Runs after the flag is stored; otherwise applyGridInput would return early.
                applyGridInput();
                NotifyPropertyChanged("GridEnabled");
            }
        }

        public Array GridInputTypes
        {
            get { return Enum.GetValues(typeof(GridInputType)); }
        }

        public GridInputType GridInput
        {
            get { return m_gridInput; }
            set { m_gridInput = value; applyGridInput(); }
        }

        public double GridX
        {
            get { return m_gridX; }
            set { m_gridX = value; applyGridInput(); }
        }

        public double GridY
        {
            get { return m_gridY; }
            set { m_gridY = value; applyGridInput(); }
        }

        /// <summary>
        /// Across and down are tile counts, tile sizes in map units, or tile sizes in exported
        /// pixels; the grid overlay derives the other from each.
        /// </summary>
        private void applyGridInput()
        {
            GridDefinitionInterface grid = m_localDispatch.GetGridDefinition();
            // While the grid is off, entered values stay in the fields and are written once it is
            // enabled.
            if (!grid.isEnabledGrid)
            {
                return;
            }
            switch (m_gridInput)
            {
                case GridInputType.RowsColumns:
                    // Counts are truncated: 2.7 tiles become 2.
                    grid.xNumTilesGrid = (uint)m_gridX;
                    grid.yNumTilesGrid = (uint)m_gridY;
                    break;
                case GridInputType.Units:
                    grid.xIntervalGrid = m_gridX;
                    grid.yIntervalGrid = m_gridY;
                    break;
                case GridInputType.Pixels:
                    // Pixels become map units at the current resolution; for example, 512 px at
                    // 0.5 units per pixel is 256 units.
                    grid.xIntervalGrid = m_gridX * m_resolution;
                    grid.yIntervalGrid = m_gridY * m_resolution;
                    break;
            }
        }

        private void buttonBrowse_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Filter = "GeoTIFF (*.tif)|*.tif|PNG (*.png)|*.png|JPEG (*.jpg)|*.jpg|Bitmap (*.bmp)|*.bmp";
            // Preset so the dialog opens on the current name.
            dlg.FileName = FileName;
            if (dlg.ShowDialog(Window.GetWindow(this)) == true)
            {
                FileName = dlg.FileName;
                // FileName raises no notification of its own.
                NotifyPropertyChanged("FileName");
            }
        }

        public void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            // OK is the default button, so Enter leaves a typed value in its box: take it first.
            (System.Windows.Input.Keyboard.FocusedElement as TextBox)?.GetBindingExpression(TextBox.TextProperty)?.UpdateSource();
            if (String.IsNullOrEmpty(FileName))
            {
                Messenger.Message(Window.GetWindow(this), "Export", "Please choose the file to export to.");
                return;
            }
            // Tiles are named after the file, so it needs an extension.
            if (Path.GetExtension(FileName).Length == 0)
            {
                // For example, "map" becomes "map.tif" and so gets GeoTIFF options below.
                FileName += ".tif";
            }
            // Checked after the extension is added, so the final name is tested.
            if (m_localDispatch.imageAlreadyOpen(FileName))
            {
                Messenger.Error(Window.GetWindow(this), "Export", "The file is open as a layer. Please choose another file.");
                return;
            }

            // The options type carries the encoder's setting for the format.
            switch (Path.GetExtension(FileName).ToLowerInvariant())
            {
                case ".tif":
                case ".tiff":
                    Options = new GeoTiffExportOptions();
                    break;
                case ".png":
                    Options = new PngExportOptions();
                    break;
                case ".jpg":
                case ".jpeg":
                    Options = new JpegExportOptions();
                    break;
                // .bmp and any other extension fall back to the base options.
                default:
                    Options = new ExportOptions();
                    break;
            }
            Options.FileName = FileName;
            Options.WriteWorldFile = WriteWorldFile;
            // ResolutionX and ResolutionY carry the pixel size, not map units per pixel.
            Options.ResolutionX = m_exportWidth;
            Options.ResolutionY = m_exportHeight;
            Options.Common.Target = m_target;
            Options.Common.Scene = m_extentScene;
            Options.Common.GeoUnitsPerPixel = m_localDispatch.GetGeoUnitsPerPixel(m_imageWidth, m_exportWidth, m_imageHeight, m_exportHeight);
            Options.Common.GeoUnitName = MapUnits;
            // Applied again so that tile sizes given in pixels use the final resolution.
            applyGridInput();
            Options.GridOptions = m_localDispatch.GetGridDefinition();
            // The name is kept only once every check has passed.
            m_localDispatch.PersistFileName(FileName);

            var w = Window.GetWindow(this);
            // Without a host window the dialog is not closed, though Options is already set.
            if (w != null) { w.DialogResult = true; }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String p)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(p));
            }
        }
    }
}

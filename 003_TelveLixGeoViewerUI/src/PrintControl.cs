/*
 * A WPF user control that collects print settings for a scene (printer, orientation, paper size,
 * copies and a scaling mode) and works out how many pages the output needs. Init must run first:
 * it makes the control its own data context, creates Options and selects the first listed printer.
 * Through the SelectedPrinter setter, that selection loads the printer's orientations, paper sizes
 * and copy limit. Changes to orientation, paper size, mode, scene size or page counts all lead to
 * updatePages, which creates a printer device context for the current choices and recomputes
 * PagesX and PagesY. buttonOK_Click writes the final choices into Options and closes the hosting
 * window.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using TelveLix.GeoViewer.Base;
using TelveLix;
using TelveLix.GeoViewer.Types;
using TelveLix.WpfUtils;
using System.Windows.Threading;
using TelveLix.GeoViewer;
using TelveLix.GeoViewer.Library;
using System.Windows.Resources;

namespace TelveLix.GeoViewer.UI
{
    public partial class PrintControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Options exists only after Init, and every path that reaches Options.PrinterCommunication
        /// depends on it, so no printer-related setter may be used before Init.
        /// </summary>
        public TelveLix.GeoViewer.Library.PrintOptions Options { get; private set; }

        public PrintControl()
        {
            InitializeComponent();
        }

        private IPrintDispatch m_localDispatch;
        private TelveLix.GeoViewer.Library.PrintExportTarget m_target;

        /// <summary>
        /// The order of steps matters. SceneDimensions is set before Options exists, and its setter
        /// reaches updatePages, which stops early because no orientation is selected yet. The
        /// communication object must be assigned before ListPrinters. NumberCopies is set after
        /// SelectedPrinter has loaded MaxNumCopies, so it stays 0 if the printer reports a maximum
        /// below 1.
        /// </summary>
        public void Init(bool isMulti, IPrintDispatch dispatch, PrinterCommunicationInterface pcomm, TelveLix.GeoViewer.Library.PrintExportTarget printTarget, LTIGeomIntDim? sceneDimensions)
        {
            DataContext = this;
            if (sceneDimensions.HasValue)
            {
                // The integer scene size is widened to double so that the page arithmetic in
                // updatePages uses floating-point division.
                SceneDimensions = new LTIGeomDblDim((double)sceneDimensions.Value.width, (double)sceneDimensions.Value.height);
            }
            Options = new TelveLix.GeoViewer.Library.PrintOptions();
            Options.PrinterCommunication = pcomm;
            InstalledPrinters = Options.PrinterCommunication.ListPrinters();
            SelectedPrinter = InstalledPrinters.FirstOrDefault();
            NumberCopies = 1;
            Resolution = PrintResolution.Native;
            this.m_localDispatch = dispatch;
            this.m_target = printTarget;
            if (!isMulti)
            {
                colorspaceWarning.Text = "";//not a warning if exporting one scene.
            }
        }

        private string[] m_installedPrinters;
        public string[] InstalledPrinters
        {
            get { return m_installedPrinters; }
            set
            {
                m_installedPrinters = value;
                NotifyPropertyChanged("InstalledPrinters");
            }
        }

        private string m_selectedPrinter;
        /// <summary>
        /// A new printer resets orientation and paper size to its first entries; each of those
        /// setters runs updatePages. If a list comes back null or empty, the previous selection is
        /// kept. Resolution is then forced back to Native, which recomputes the page counts once
        /// more.
        /// </summary>
        public string SelectedPrinter
        {
            get { return m_selectedPrinter; }
            set
            {
                m_selectedPrinter = value;
                var props = Options.PrinterCommunication.GetPrinterInfo(m_selectedPrinter);
                AvailableOrientations = props.orientations;
                if (AvailableOrientations != null && AvailableOrientations.Length > 0)
                {
                    SelectedOrientation = AvailableOrientations[0];
                }
                AvailablePaperSizes = props.paperSizes;
                if (AvailablePaperSizes != null && AvailablePaperSizes.Length > 0)
                {
                    SelectedPaperSize = AvailablePaperSizes[0];
                }
                MaxNumCopies = props.maxNumCopies;
                Resolution = PrintResolution.Native;
                NotifyPropertyChanged("SelectedPrinter");
            }
        }

        private TelveLix.GeoViewer.Base.PrintSetting[] m_availableOrientations;
        public PrintSetting[] AvailableOrientations
        {
            get { return m_availableOrientations; }
            set
            {
                m_availableOrientations = value;
                NotifyPropertyChanged("AvailableOrientations");
            }
        }

        /// <summary>
        /// Assigning this public field directly skips both updatePages and the change notification.
        /// </summary>
        public TelveLix.GeoViewer.Base.PrintSetting m_selectedOrientation;
        public TelveLix.GeoViewer.Base.PrintSetting SelectedOrientation
        {
            get { return m_selectedOrientation; }
            set
            {
                m_selectedOrientation = value;
                updatePages(true);
                NotifyPropertyChanged("SelectedOrientation");
            }
        }

        private TelveLix.GeoViewer.Base.PrintSetting[] m_availablePaperSizes;
        public TelveLix.GeoViewer.Base.PrintSetting[] AvailablePaperSizes
        {
            get { return m_availablePaperSizes; }
            set
            {
                m_availablePaperSizes = value;
                NotifyPropertyChanged("AvailablePaperSizes");
            }
        }

        public TelveLix.GeoViewer.Base.PrintSetting m_selectedPaperSize;
        public TelveLix.GeoViewer.Base.PrintSetting SelectedPaperSize
        {
            get { return m_selectedPaperSize; }
            set
            {
                m_selectedPaperSize = value;
                updatePages(true);
                NotifyPropertyChanged("SelectedPaperSize");
            }
        }

        private int m_maxNumCopies;
        public int MaxNumCopies
        {
            get { return m_maxNumCopies; }
            set
            {
                m_maxNumCopies = value;
                NotifyPropertyChanged("MaxNumCopies");
            }
        }

        private int m_numberCopies;
        /// <summary>
        /// Values above MaxNumCopies are silently dropped without notification. With a maximum of
        /// 10, setting 12 keeps the previous count, while 0 or negative values are accepted.
        /// </summary>
        public int NumberCopies
        {
            get { return m_numberCopies; }
            set
            {
                if (value <= m_maxNumCopies)
                {
                    m_numberCopies = value;
                    NotifyPropertyChanged("NumberCopies");
                }
            }
        }

        /// <summary>
        /// Native maps one scene pixel to one printer pixel over as many pages as needed. FitToPage
        /// always gives one page. With FitToNumPages the user sets one page count and the other is
        /// derived from the scene's aspect ratio.
        /// </summary>
        public enum PrintResolution
        {
            Native, FitToPage, FitToNumPages
        }

        private PrintResolution m_resolution;

        public PrintResolution Resolution
        {
            get { return m_resolution; }
            set
            {
                m_resolution = value;
                updatePages(true);
                NotifyPropertyChanged("Resolution");
            }
        }

        private Extent m_selectedExtent;
        /// <summary>
        /// The lat/lon box is converted to a geo region, and its corners to image positions at
        /// scale 1. The absolute corner differences give the scene size in pixels. SelectedExtent
        /// itself raises no change notification.
        /// </summary>
        public Extent SelectedExtent
        {
            get { return m_selectedExtent; }
            set
            {
                m_selectedExtent = value;
                LTIGeomDblBBox geoReg = m_localDispatch.latLonToGeoRegion(m_selectedExtent.BBox());
                LTIGeomDblPoint ulCorner = m_localDispatch.geoToImagePos(geoReg.xMin, geoReg.yMin, 1);
                LTIGeomDblPoint lrCorner = m_localDispatch.geoToImagePos(geoReg.xMax, geoReg.yMax, 1);
                // Fractions are truncated. Corners at x 100.7 and 2100.2 give a width of 1999.
                SceneDimensions = new LTIGeomDblDim((int)Math.Abs(lrCorner.x - ulCorner.x), (int)Math.Abs(lrCorner.y - ulCorner.y));
            }
        }

        private LTIGeomDblDim m_sceneDimensions;
        /// <summary>
        /// Any new scene size resets the mode to Native, so an earlier fit choice is discarded.
        /// </summary>
        public LTIGeomDblDim SceneDimensions
        {
            get { return m_sceneDimensions; }
            set
            {
                m_sceneDimensions = value;
                Resolution = PrintResolution.Native;
            }
        }

        private int m_pagesX;
        /// <summary>
        /// In FitToNumPages, changing PagesX recomputes PagesY. In the other modes updatePages
        /// overwrites the value just typed with the mode's own count.
        /// </summary>
        public int PagesX
        {
            get { return m_pagesX; }
            set
            {
                m_pagesX = value;
                updatePages(true);
            }
        }

        private int m_pagesY;
        /// <summary>
        /// This mirrors PagesX: updatePages(false) derives PagesX from PagesY in FitToNumPages.
        /// </summary>
        public int PagesY
        {
            get { return m_pagesY; }
            set
            {
                m_pagesY = value;
                updatePages(false);
            }
        }

        /// <summary>
        /// TotalPages has no setter; updatePages raises its notification whenever either count
        /// changes.
        /// </summary>
        public int TotalPages
        {
            get { return PagesX * PagesY; }
        }

        /// <summary>
        /// This does nothing until both an orientation and a paper size are selected. It writes the
        /// backing fields rather than the setters, because those setters call this method again.
        /// </summary>
        private void updatePages(bool fromX)
        {
            var currProps = CurrentPrinterProperties();
            if (currProps != null)
            {
                if (m_resolution == PrintResolution.FitToNumPages)
                {
                    if (fromX)
                    {
                        // Suppose PagesX is 2, a page is 2400×3000 printable pixels and the scene
                        // is 6000×9000. Then 4800 pixels across become 7200 pixels down, 7200/3000
                        // is 2.4, and PagesY is rounded up to 3.
                        double numPixelsX = PagesX * currProps.numPixelsX;
                        double numPixelsY = numPixelsX * SceneDimensions.height / SceneDimensions.width;
                        double pagesYD = numPixelsY / currProps.numPixelsY;
                        m_pagesY = (int)(Math.Ceiling(pagesYD));
                    }
                    else
                    {
                        double numPixelsY = PagesY * currProps.numPixelsY;
                        double numPixelsX = numPixelsY * SceneDimensions.width / SceneDimensions.height;
                        double pagesXD = numPixelsX / currProps.numPixelsX;
                        m_pagesX = (int)(Math.Ceiling(pagesXD));
                    }
                }
                else if (m_resolution == PrintResolution.Native)
                {
                    // A scene 5000 pixels wide on 2400-pixel pages gives ceil(2.08), which is 3
                    // pages across.
                    m_pagesX = (int)(Math.Ceiling(SceneDimensions.width / currProps.numPixelsX));
                    m_pagesY = (int)(Math.Ceiling(SceneDimensions.height / currProps.numPixelsY));
                }
                else
                {
                    m_pagesX = 1;
                    m_pagesY = 1;
                }
                NotifyPropertyChanged("PagesX");
                NotifyPropertyChanged("PagesY");
                NotifyPropertyChanged("TotalPages");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String p)
        {
            // Copying the delegate to a local keeps the null check and the call on the same
            // handler list, even if subscribers change in between.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(p));
            }
        }

        /// <summary>
        /// This starts from the printer's reported options and overlays the chosen setting ids and
        /// the copy count. Both selections must be non-null, which each caller checks first.
        /// </summary>
        private PrinterOptions CurrentPrinterOptions()
        {
            var currOpts = Options.PrinterCommunication.GetPrinterInfo(SelectedPrinter);
            currOpts.orientation = SelectedOrientation.settingId;
            currOpts.paperSize = SelectedPaperSize.settingId;
            currOpts.numCopies = m_numberCopies;
            return currOpts;
        }

        /// <summary>
        /// GetPrinterProperties is called after CreatePrinterDC, so the printable pixel sizes and
        /// dpi it returns correspond to the options just built.
        /// </summary>
        private PrinterProperties CurrentPrinterProperties()
        {
            if (SelectedOrientation == null || SelectedPaperSize == null)
            {
                // If print dialog is opened w/o valid default
                // print settings, then don't create a DC.
                return null;
            }
            var currOpts = CurrentPrinterOptions();
            Options.PrinterCommunication.CreatePrinterDC(currOpts);
            return Options.PrinterCommunication.GetPrinterProperties();
        }

        public void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            var props = CurrentPrinterProperties();
            switch (Resolution)
            {
                case PrintResolution.Native:
                    Options.Flags = PrintFlags.NATIVE;
                    break;
                case PrintResolution.FitToPage:
                    Options.Flags = PrintFlags.FITPAGE;
                    break;
                case PrintResolution.FitToNumPages:
                    Options.Flags = PrintFlags.FITPAGES;
                    if (props != null)
                    {
                        // The physical size is pages × printable pixels ÷ dpi. For example, 2
                        // pages of 2400 pixels at 300 dpi give 16 inches. Without printer
                        // properties, the inch values are left as they were.
                        Options.InchesX = (double)PagesX * (double)props.numPixelsX / props.dpiX;
                        Options.InchesY = (double)PagesY * (double)props.numPixelsY / props.dpiY;
                    }
                    break;
            }
            Options.Common.Target = m_target;
            if (m_target == TelveLix.GeoViewer.Library.PrintExportTarget.Extent)
            {
                // This repeats the SelectedExtent conversion but keeps doubles and takes the
                // smaller corner coordinates as the origin, so the scene is valid whichever way
                // geo y maps to image y. It needs SelectedExtent to have been set.
                LTIGeomDblBBox extentRegion = m_localDispatch.latLonToGeoRegion(m_selectedExtent.BBox());
                LTIGeomDblPoint ulCorner = m_localDispatch.geoToImagePos(extentRegion.xMin, extentRegion.yMin, 1);
                LTIGeomDblPoint lrCorner = m_localDispatch.geoToImagePos(extentRegion.xMax, extentRegion.yMax, 1);
                var extentScene = new LTIScene(Math.Min(ulCorner.x, lrCorner.x), Math.Min(ulCorner.y, lrCorner.y), Math.Abs(lrCorner.x - ulCorner.x), Math.Abs(lrCorner.y - ulCorner.y), 1);
                Options.Common.Scene = extentScene;
            }
            // Setting DialogResult closes the window, which WPF allows only for a window opened
            // with ShowDialog. If the control is not inside a window, nothing is closed.
            var w = Window.GetWindow(this);
            if (w != null) { w.DialogResult = true; }
        }

        /// <summary>
        /// The advanced dialog may edit currOpts. A negative orientation or paper-size id is
        /// treated as unchanged. First throws if the returned id is not in the available list. Each
        /// assignment reruns updatePages, and the copy count still passes the MaxNumCopies check.
        /// </summary>
        private void buttonAdvanced_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedOrientation == null || SelectedPaperSize == null)
            {
                return;
            }
            var currOpts = CurrentPrinterOptions();
            Options.PrinterCommunication.ShowAdvancedPropertiesDialog(currOpts);
            if (currOpts.orientation >= 0)
            {
                SelectedOrientation = AvailableOrientations.First(s => s.settingId == currOpts.orientation);
            }
            if (currOpts.paperSize >= 0)
            {
                SelectedPaperSize = AvailablePaperSizes.First(s => s.settingId == currOpts.paperSize);
            }
            if (currOpts.numCopies.HasValue)
            {
                NumberCopies = currOpts.numCopies.Value;
            }
        }
    }
}

/*
 * Sets one display range (low and high value) for all selected image layers, chosen by a mode:
 * min/max, a number of standard deviations around the mean, the full data-type range, or by hand.
 * After Init supplies a dispatch object, the layer-selection and band-map callbacks rebuild a
 * combined histogram and draw it. They also set the Range limits and infer the mode from the
 * layers' current ranges. Each later Range change is written into every layer and sent to the
 * dispatch object. The initializingDialog and resetToManual flags gate this feedback, so their
 * order around Range.Update matters.
 */
using TelveLix.Utils;
using TelveLix.WpfUtils;
using TelveLix.GeoViewer.Library;
using TelveLix.GeoViewer.Types;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.ComponentModel;
using System.Linq;

namespace TelveLix.GeoViewer.UI
{
    public partial class DynamicRangeControls : UserControl, INotifyPropertyChanged
    {
        public Range Range { get; set; }

        /// <summary>
        /// Number of standard deviations either side of the mean that StdDev mode uses. Init loads
        /// it from the dispatch settings, and changing it does not recompute the range by itself.
        /// </summary>
        public double StdDev
        {
            get { return _stdDev; }
            set { _stdDev = value; NotifyPropertyChanged("StdDev"); }
        }

        public bool EnableRangeControls
        {
            get { return m_enableRangeControls; }
            set
            {
                if (value != m_enableRangeControls)
                {
                    m_enableRangeControls = value;
                    NotifyPropertyChanged("EnableRangeControls");
                }
            }
        }

        /// <summary>
        /// Setting this to false drops the histogram id and clears the drawn histograms, so the
        /// next valid selection adds a new histogram instead of updating the old one.
        /// </summary>
        public bool IsSelectionValid
        {
            get { return m_isSelectionValid; }
            set
            {
                m_isSelectionValid = value;
                if (!value)
                {
                    m_histogramId = null;
                    histogramControl.ClearHistograms();
                    m_combinedHistogram = null;
                }

                NotifyPropertyChanged("IsSelectionValid");
            }
        }

        private bool selectionIsValid()
        {
            bool isValid = false;
            if (m_layers.Count > 0)
            {
                isValid = true;
                LTIDataType? firstDataType = m_layers[0].Image?.DataType;
                foreach (LayerRecord layer in m_layers)
                {
                    // A selection is valid only when it is non-empty and every layer is an image
                    // layer (not a folder, lidar or vector layer) with the first layer's data
                    // type. Layers whose images have not loaded yet count as one type, so
                    // getCompositeImageHistogram can wait for them.
                    if (layer.IsFolder || layer.IsLidar || layer.IsVector || (layer.Image?.DataType != firstDataType))
                    {
                        isValid = false;
                        break;
                    }
                }
            }

            // Always goes through the property so that an invalid selection also clears the
            // histogram display and refreshes EnableRangeControls.
            IsSelectionValid = isValid;
            return IsSelectionValid;
        }

        /// <summary>
        /// Setting a mode computes its low and high values and applies them to Range. Manual and
        /// null keep the current values.
        /// </summary>
        public DataModel.DynamicRangeMode? SelectedMode
        {
            get { return _SelectedMode; }
            set
            {
                _SelectedMode = value;
                
                double min = Range.CurMin;
                double max = Range.CurMax;

                if (_SelectedMode == DataModel.DynamicRangeMode.StdDev)
                {
                    CalcHighLow_StdDev(out min, out max);
                }
                else if (_SelectedMode == DataModel.DynamicRangeMode.MinMax)
                {
                    // The combined histogram may still be null if layer images or histograms had
                    // not loaded when the selection was made, so it is built on demand here.
                    if (m_combinedHistogram == default(ImageHistogram))
                    {
                        m_combinedHistogram = getCompositeImageHistogram(m_layers);
                    }

                    // Each layer uses its metadata minimum for its own band map, or else the
                    // combined histogram minimum, and the lowest of these wins. Example: metadata
                    // minimum 10 on one layer and none on another with histogram minimum 5 gives
                    // 5.
                    min = m_layers.Min(l => l.Image.getMetadataMin(l.BandSelect.BandMap) ?? m_combinedHistogram.Min);
                    max = m_layers.Max(l => l.Image.getMetadataMax(l.BandSelect.BandMap) ?? m_combinedHistogram.Max);
                }
                else if (_SelectedMode == DataModel.DynamicRangeMode.Off)
                {
                    min = Range.MinLimit;
                    max = Range.MaxLimit;
                }
                
                // resetToManual is cleared so the Range change handler does not switch the mode
                // back to Manual. That switch would re-enter this setter and overwrite the mode
                // just chosen.
                resetToManual = false;
                Range.Update(min, max);
                resetToManual = true;

                NotifyPropertyChanged("SelectedMode");
            }
        }

        /// <summary>
        /// May return null until a valid selection with loaded histograms has been processed.
        /// </summary>
        public ImageHistogram getHistogram()
        {
            return m_combinedHistogram;
        }

        /// <summary>
        /// While true, Range changes are not written to the layers or the dispatch object. It is
        /// only cleared at the end of initializeControls.
        /// </summary>
        private bool initializingDialog = true;
        /// <summary>
        /// Set by Init. It is only used once initializingDialog is false, which needs a selection
        /// that arrived through the handlers Init registers.
        /// </summary>
        private DynamicRangeDispatchInterface m_localDispatch;
        /// <summary>
        /// When false, losing focus resets the layers through onClose.
        /// </summary>
        private bool result = true;

        //Layers that will have the dynamic range adjusted.
        private List<LayerRecord> m_layers;

        //Combined histogram of all layers in m_layers
        private ImageHistogram m_combinedHistogram;

        //The id of the histogram which is currently being used to manage the histogram control.
        private uint? m_histogramId;

        private bool m_enableRangeControls;

        //A toggle true if the selected item is valid for DynamicRange adjustment.
        private bool m_isSelectionValid;

        /// <summary>
        /// When true, any Range change with a selected mode switches the mode to Manual, marking a
        /// change made by hand with the sliders.
        /// </summary>
        private bool resetToManual = true;

        private double _stdDev = 3.0;

        /// <summary>
        /// Upper limit on histogram buckets. Smaller data ranges get one bucket per value.
        /// </summary>
        private static int MAX_BUCKETS = 256;

        #region Private Data
        DataModel.DynamicRangeMode? _SelectedMode;

        #endregion

        public DynamicRangeControls()
        {
            InitializeComponent();

            m_layers = new List<LayerRecord>();
            Range = new Range();
            // Pushes each Range change to every selected layer and to the dispatch object, then
            // raises Range for bindings.
            Range.PropertyChanged += (s, e) =>
                {
                    if (!initializingDialog)
                    {
                        foreach (LayerRecord record in m_layers)
                        {
                            record.DynamicRange.setCurrent(Range.CurMin, Range.CurMax);
                        }
                        m_localDispatch.updateDynamicRange(m_layers, Range.CurMin, Range.CurMax);
                    }

                    NotifyPropertyChanged("Range");
                    if (resetToManual)
                    {
                        if (SelectedMode.HasValue)
                        {
                            // The setter runs again with resetToManual cleared, so this switch
                            // does not loop.
                            SelectedMode = DataModel.DynamicRangeMode.Manual;
                        }
                    }
                };
            PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(propertyChangedHandler);

            m_combinedHistogram = null;

            // Losing focus counts as closing the control.
            this.LostFocus += new RoutedEventHandler(onClose);
        }

        public void Init(DynamicRangeDispatchInterface dispatch)
        {
            m_histogramId = null;
            m_localDispatch = dispatch;

            StdDev = m_localDispatch.settingsStdDeviations();
            // From here on, selection and band-map changes reach selectedLayersChanged and
            // bandMapChanged.
            m_localDispatch.setLayerChangedHandler(new Action<List<LayerRecord>>(selectedLayersChanged));
            m_localDispatch.setBandMapChangedHandler(new Action<UInt16[]>(bandMapChanged));
            // Drop-down items show their Description and yield their value property as the
            // selected value.
            DR_DropDown.DisplayMemberPath = "Description";
            DR_DropDown.SelectedValuePath = "value";
       }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private void propertyChangedHandler(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsSelectionValid" || e.PropertyName == "SelectedMode")
            {
                // The range controls are usable only when a mode is set and the selection is
                // valid. A mixed selection with no common mode leaves them disabled.
                EnableRangeControls = (_SelectedMode.HasValue && m_isSelectionValid);
            }
        }

        /// <summary>
        /// Rebuilds everything for a new selection. The steps stop early if the selection is
        /// invalid or any histogram is still loading. In that case initializingDialog stays true
        /// and Range changes are not written back until a later call completes.
        /// </summary>
        private void selectedLayersChanged(List<LayerRecord> selectedLayers)
        {
            // The initializing dialog is used to make sure the dynamic range is not updated on the initialization of the dialog
            initializingDialog = true;

            m_layers = selectedLayers;
            if (!selectionIsValid())
                return;
            
            m_combinedHistogram = getCompositeImageHistogram(m_layers);
            if (m_combinedHistogram == null)
                return;

            // Calculate bounds
            double sliderMin = Types.Utils.MinValue(m_combinedHistogram.DataType);
            double sliderMax = Types.Utils.MaxValue(m_combinedHistogram.DataType);

            //special case for 16 bit unsigned (ushort).
            //Intensity data was coming up as 16 bit unsigned, instead of 32 bit signed
            //arbitrarily using uint instead of ushort.
            if (m_combinedHistogram.DataType == LTIDataType.LTI_DATATYPE_UBYTE16 || m_combinedHistogram.DataType == LTIDataType.LTI_DATATYPE_UNSIGNED_INT32)
            {
                sliderMin = Types.Utils.MinValue(LTIDataType.LTI_DATATYPE_SINT32);
                sliderMax = Types.Utils.MaxValue(LTIDataType.LTI_DATATYPE_SINT32);
            }

            initializeHistogram(sliderMin, sliderMax);
            initializeControls(sliderMin, sliderMax);
        }

        private void initializeHistogram(double sliderMin, double sliderMax)
        {
            // Bucket count is the value span capped at MAX_BUCKETS. Example: limits 0 and 99 give
            // 100 buckets, while the widened signed 32-bit limits give 256.
            Utils.Histogram hist = new Utils.Histogram(sliderMin, sliderMax, (int)Math.Min(MAX_BUCKETS, sliderMax - sliderMin + 1));
            hist.FromBinData(m_combinedHistogram.Buckets);
            try
            {
                if (m_histogramId == null)
                {
                    m_histogramId = histogramControl.AddHistogram(hist, Brushes.Red);
                }
                else
                {
                    histogramControl.UpdateHistogram(m_histogramId.Value, hist);
                }
            }
            catch (InvalidOperationException)
            {
                histogramControl.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (m_histogramId == null)
                        {
                            m_histogramId = histogramControl.AddHistogram(hist, Brushes.Red);
                        }
                        else
                        {
                            histogramControl.UpdateHistogram(m_histogramId.Value, hist);
                        }
                    }
                ));
            }
        }

        private void initializeControls(double sliderMin, double sliderMax)
        {
            if (m_combinedHistogram == default(ImageHistogram))
            {
                return;
            }

            // The mode tests below compare each layer's current range against candidate ranges in
            // a fixed order: MinMax, then StdDev, then the full slider range (Off), then the first
            // layer's range (Manual). The first test that every layer matches decides the mode.
            Range.SetLimits(sliderMin, sliderMax);
            double low_stddev = 0.0, high_stddev = 0.0;
            CalcHighLow_StdDev(out low_stddev, out high_stddev);

            double low_minmax = m_layers.Min(rec => rec.Image.getMetadataMin(rec.BandSelect.BandMap) ?? m_combinedHistogram.Min);
            double high_minmax = m_layers.Max(rec => rec.Image.getMetadataMax(rec.BandSelect.BandMap) ?? m_combinedHistogram.Max);

            double low_first = m_layers.First().DynamicRange.currentMin;
            double high_first = m_layers.First().DynamicRange.currentMax;

            // Fallback when no mode matches: the widest span over all layers' current ranges.
            double low_firstmanual = m_layers.Min(t => t.DynamicRange.currentMin);
            double high_firstmanual = m_layers.Max(t => t.DynamicRange.currentMax);

            DataModel.DynamicRangeMode? sel_mode = DataModel.DynamicRangeMode.Off;

            if (m_layers.All(rec => NearlyEqual(rec.DynamicRange.currentMin, low_minmax) && NearlyEqual(rec.DynamicRange.currentMax, high_minmax)))
            {
                sel_mode = DataModel.DynamicRangeMode.MinMax;
                low_firstmanual = low_minmax;
                high_firstmanual = high_minmax;
            }
            else if (m_layers.All(rec => NearlyEqual(rec.DynamicRange.currentMin, low_stddev) && NearlyEqual(rec.DynamicRange.currentMax, high_stddev)))
            {
                sel_mode = DataModel.DynamicRangeMode.StdDev;
                low_firstmanual = low_stddev;
                high_firstmanual = high_stddev;
            }
            else if (m_layers.All(rec => NearlyEqual(rec.DynamicRange.currentMin, sliderMin) && NearlyEqual(rec.DynamicRange.currentMax, sliderMax)))
            {
                sel_mode = DataModel.DynamicRangeMode.Off;
                low_firstmanual = sliderMin;
                high_firstmanual = sliderMax;
            }
            else if (m_layers.All(rec => NearlyEqual(rec.DynamicRange.currentMin, low_first) && NearlyEqual(rec.DynamicRange.currentMax, high_first)))
            {
                sel_mode = DataModel.DynamicRangeMode.Manual;
                low_firstmanual = low_first;
                high_firstmanual = high_first;
            }
            else
            {
                // No common mode: the drop-down shows nothing and EnableRangeControls becomes
                // false.
                sel_mode = default(DataModel.DynamicRangeMode?);
            }

            Range.Update(low_firstmanual, high_firstmanual);
            this.SelectedMode = sel_mode;

            // SelectedMode will call the update method, even if there is no change, so the following line should probably stay at the bottom
            initializingDialog = false;
        }

        /// <summary>
        /// The bandMap argument is not read. Each layer's own BandSelect.BandMap is used when the
        /// combined histogram is rebuilt.
        /// </summary>
        private void bandMapChanged(UInt16[] bandMap)
        {
            if (m_layers == null || m_layers.Count == 0)
                return;
            m_combinedHistogram = getCompositeImageHistogram(m_layers);
            if (m_combinedHistogram == null)
                return;
            double high = 1.0;
            double low = 0.0;
            bool changed = false;

            // Only the computed modes follow the new bands. Manual and Off keep their current
            // Range, and the histogram is redrawn only when the range was recomputed.
            if (this.SelectedMode == DataModel.DynamicRangeMode.StdDev)
            {
                CalcHighLow_StdDev(out low, out high);
                changed = true;
            }
            else if (this.SelectedMode == DataModel.DynamicRangeMode.MinMax)
            {
                low = m_layers.Min(l => l.Image.getMetadataMin(l.BandSelect.BandMap) ?? m_combinedHistogram.Min);
                high = m_layers.Max(l => l.Image.getMetadataMax(l.BandSelect.BandMap) ?? m_combinedHistogram.Max);
                changed = true;
            }

            if (changed)
            {
                resetToManual = false;
                Range.Update(low, high);
                resetToManual = true;

                initializeHistogram(Range.MinLimit, Range.MaxLimit);
            }
        }

        /// <summary>
        /// Compares two values by relative difference. Example: 1000 and 1000.001 differ by 0.001,
        /// and 0.001 / 2000.001 is about 5e-7, under the default 1e-6, so they count as equal.
        /// </summary>
        private static bool NearlyEqual(double a, double b, double? eps = null)
        {
            var absA = Math.Abs(a);
            var absB = Math.Abs(b);
            var diff = Math.Abs(a - b);

            double tolerance = 0.000001;

            if (eps.HasValue)
                tolerance = eps.Value;

            if (a == b)
                return true;
            else if (a == 0 || b == 0 || diff < double.MinValue)
                return (diff < tolerance * double.MinValue);
            else
                return ((diff / (absA + absB)) < tolerance);
        }

        /// <summary>
        /// Mean plus or minus _stdDev standard deviations, clamped to the data type's bounds.
        /// Example: mean 100, deviation 20, _stdDev 3 gives 40 and 160.
        /// </summary>
        private void CalcHighLow_StdDev(out double low, out double high)
        {
            low = Math.Max(m_combinedHistogram.Mean - _stdDev * m_combinedHistogram.StdDev, Types.Utils.MinValue(m_combinedHistogram.DataType));
            high = Math.Min(m_combinedHistogram.Mean + _stdDev * m_combinedHistogram.StdDev, Types.Utils.MaxValue(m_combinedHistogram.DataType));
        }

        /// <summary>
        /// Subscribed by getCompositeImageHistogram to a layer or image that was not ready. Once
        /// the image or its histograms arrive, the whole selection is processed again.
        /// </summary>
        public void onLayerHistogramLoaded(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Histograms" || e.PropertyName == "Image")
            {
                selectedLayersChanged(m_layers);
            }
        }

        private void NotifyPropertyChanged(String p)
        {
            if (PropertyChanged != null)
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(p));
        }

        /// <summary>
        /// Aggregates each layer's histograms over its band map, then aggregates those across the
        /// layers. Returns null at the first layer whose image or histograms are missing, after
        /// subscribing onLayerHistogramLoaded so processing resumes when they load.
        /// </summary>
        private ImageHistogram getCompositeImageHistogram(List<LayerRecord> layers)
        {
            if (layers.Count == 0)
                return null;
            LTIDataType? dataType = layers[0].Image?.DataType;
            List<ImageHistogram> hists = new List<ImageHistogram>();
            foreach (LayerRecord layer in layers)
            {
                if (layer.Image == null)
                {
                    layer.LayerPropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(onLayerHistogramLoaded);
                    return null;
                }
                if (layer.Image.Histograms == null)
                {
                    layer.Image.ImagePropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(onLayerHistogramLoaded);
                    return null;
                }
                hists.Add(layer.Image.Histograms.aggregate(layer.BandSelect.BandMap));
            }
            return TelveLix.GeoViewer.Library.HistogramList.aggregate(hists);
        }

        #region Modal Operations

        public void Cancel_buttonClick(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Resets each layer's own range and sends it to the dispatch object one layer at a time,
        /// because the layers may end up with different ranges. It then reprocesses a copy of the
        /// selection so the histogram and inferred mode match the reset values.
        /// </summary>
        public void Reset_buttonClick(object sender, EventArgs e)
        {
            foreach (LayerRecord layer in m_layers)
            {
                layer.DynamicRange.reset(false);
                m_localDispatch.updateDynamicRange(new List<LayerRecord> { layer }, layer.DynamicRange.currentMin, layer.DynamicRange.currentMax);
            }
            selectedLayersChanged(new List<LayerRecord>(m_layers)); 
        }

        private void onClose(object sender, EventArgs e)
        {
            if (!result)
            {
                // Reset changes
                Reset_buttonClick(sender, e);
            }
        }
        #endregion
    }
}

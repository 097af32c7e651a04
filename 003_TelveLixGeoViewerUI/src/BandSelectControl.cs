using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using TelveLix.GeoViewer.Library;
using TelveLix.GeoViewer.Library.BandSelectUtils;
using TelveLix.GeoViewer.Types;
using TelveLix.TreeControl;

namespace TelveLix.GeoViewer.UI
{
	public class BandSelectControl : UserControl, INotifyPropertyChanged, IComponentConnector
	{
		public enum BandModes
		{
			Default,
			RGB,
			Gray
		}

		private int _inputAlphaBandNumber;

		private ushort[] m_bandMap;

		private bool _hasAlphaBand;

		private int _numOutputBands;

		private bool _rgbPossible;

		private bool _bandSelectEnabled;

		private bool m_initializingControls;

		private BandSelectDispatchInterface m_localDispatch;

		private List<LayerRecord> m_selectedLayers;

		private ObservableCollection<SourceBandItem> _sourceBands;

		private ObservableCollection<SourceBandItem> _nonAlphaSourceBands;

		private BandModes _bandMode;

		private SourceBandItem _red;

		private SourceBandItem _green;

		private SourceBandItem _blue;

		private SourceBandItem _gray;

		private PropertyChangedEventHandler _propertyChanged;

		internal BandSelectControl BandSelect;

		internal Grid gridBandSelectorControls;

		internal RadioButton radioButtonDefault;

		internal RadioButton radioButtonRGB;

		internal RadioButton radioButtonGrayscale;

		private bool _contentLoaded;

		public ushort[] BandMap => m_bandMap;

		public ObservableCollection<SourceBandItem> SourceBands
		{
			get
			{
				return _sourceBands;
			}
			set
			{
				_sourceBands = value;
				NotifyPropertyChanged("SourceBands");
			}
		}

		public ObservableCollection<SourceBandItem> NonAlphaSourceBands
		{
			get
			{
				return _nonAlphaSourceBands;
			}
			set
			{
				_nonAlphaSourceBands = value;
				NotifyPropertyChanged("NonAlphaSourceBands");
			}
		}

		public BandModes BandMode
		{
			get
			{
				return _bandMode;
			}
			set
			{
				if (value != _bandMode)
				{
					_bandMode = value;
					NotifyPropertyChanged("BandMode");
					UpdateViewerSelectedBands();
				}
			}
		}

		public bool BandSelectEnabled
		{
			get
			{
				return _bandSelectEnabled;
			}
			set
			{
				_bandSelectEnabled = value;
				NotifyPropertyChanged("BandSelectEnabled");
			}
		}

		public bool IsRgbPossible
		{
			get
			{
				return _rgbPossible;
			}
			private set
			{
				_rgbPossible = value;
				NotifyPropertyChanged("IsRgbPossible");
			}
		}

		public SourceBandItem Red
		{
			get
			{
				return _red;
			}
			set
			{
				_red = value;
				NotifyPropertyChanged("Red");
				UpdateViewerSelectedBands();
			}
		}

		public SourceBandItem Green
		{
			get
			{
				return _green;
			}
			set
			{
				_green = value;
				NotifyPropertyChanged("Green");
				UpdateViewerSelectedBands();
			}
		}

		public SourceBandItem Blue
		{
			get
			{
				return _blue;
			}
			set
			{
				_blue = value;
				NotifyPropertyChanged("Blue");
				UpdateViewerSelectedBands();
			}
		}

		public SourceBandItem Gray
		{
			get
			{
				return _gray;
			}
			set
			{
				_gray = value;
				NotifyPropertyChanged("Gray");
				UpdateViewerSelectedBands();
			}
		}

		public event PropertyChangedEventHandler PropertyChanged
		{
			add
			{
				PropertyChangedEventHandler propertyChangedEventHandler = this._propertyChanged;
				PropertyChangedEventHandler propertyChangedEventHandler2;
				do
				{
					propertyChangedEventHandler2 = propertyChangedEventHandler;
					PropertyChangedEventHandler value2 = (PropertyChangedEventHandler)Delegate.Combine(propertyChangedEventHandler2, value);
					propertyChangedEventHandler = Interlocked.CompareExchange(ref this._propertyChanged, value2, propertyChangedEventHandler2);
				}
				while ((object)propertyChangedEventHandler != propertyChangedEventHandler2);
			}
			remove
			{
				PropertyChangedEventHandler propertyChangedEventHandler = this._propertyChanged;
				PropertyChangedEventHandler propertyChangedEventHandler2;
				do
				{
					propertyChangedEventHandler2 = propertyChangedEventHandler;
					PropertyChangedEventHandler value2 = (PropertyChangedEventHandler)Delegate.Remove(propertyChangedEventHandler2, value);
					propertyChangedEventHandler = Interlocked.CompareExchange(ref this._propertyChanged, value2, propertyChangedEventHandler2);
				}
				while ((object)propertyChangedEventHandler != propertyChangedEventHandler2);
			}
		}

		public BandSelectControl()
		{
			InitializeComponent();
			m_selectedLayers = new List<LayerRecord>();
			base.DataContext = this;
			BandMode = BandModes.Default;
		}

		public void Init(BandSelectDispatchInterface dispatch)
		{
			m_localDispatch = dispatch;
			m_localDispatch.setLayerChangedHandler(SelectedLayersChanged);
		}

		private void SelectedLayersChanged(List<LayerRecord> selectedLayers)
		{
			m_initializingControls = true;
			m_selectedLayers = selectedLayers;
			BandSelectEnabled = CanDoBandSelection();
			Gray = null;
			Blue = null;
			Green = null;
			Red = null;
			if (BandSelectEnabled)
			{
				InitializeBands(selectedLayers[0]);
				if (m_localDispatch.AllLayerBandMapsSame(selectedLayers))
				{
					ReindexBands();
					ushort[] bandMap = selectedLayers[0].BandSelect.BandMap;
					if (bandMap != null && bandMap[0] == bandMap[1] && bandMap[1] == bandMap[2])
					{
						BandMode = BandModes.Gray;
					}
				}
			}
			m_initializingControls = false;
		}

		private void InitializeBands(LayerRecord layer)
		{
			_hasAlphaBand = layer.Image.HasAlphaBand;
			_numOutputBands = (_hasAlphaBand ? 4 : 3);
			_inputAlphaBandNumber = layer.Image.NumBands - 1;
			m_bandMap = m_localDispatch.GetLayerBandMap(layer);
			List<SourceBandItem> list = new List<SourceBandItem>(layer.Image.NumBands);
			for (int i = 0; i < layer.Image.NumBands; i++)
			{
				bool isAlpha = _hasAlphaBand && i == layer.Image.NumBands - 1;
				list.Add(new SourceBandItem(i, isAlpha));
			}
			NonAlphaSourceBands = new ObservableCollection<SourceBandItem>(list.Where((SourceBandItem t) => !t.IsAlpha));
			SourceBands = new ObservableCollection<SourceBandItem>(list);
			int numColorBands = layer.Image.NumBands - (_hasAlphaBand ? 1 : 0);
			IsRgbPossible = numColorBands >= 3;
			BandMode = ((!layer.Image.GuiBandSelectGray && IsRgbPossible) ? BandModes.RGB : BandModes.Gray);
		}

		private bool CanDoBandSelection()
		{
			if (m_localDispatch.GetActiveViewerType() == LTIViewerType.Map || m_selectedLayers.Count == 0)
			{
				return false;
			}
			int numBands = 0;
			bool hasAlphaBand = false;
			foreach (LayerRecord selectedLayer in m_selectedLayers)
			{
				if (!selectedLayer.IsFolder && !selectedLayer.IsLidar && !selectedLayer.IsVector)
				{
					if (numBands == 0)
					{
						numBands = selectedLayer.Image.NumBands;
						hasAlphaBand = selectedLayer.Image.HasAlphaBand;
					}
					else if (selectedLayer.Image.NumBands != numBands || selectedLayer.Image.HasAlphaBand != hasAlphaBand)
					{
						return false;
					}
					if (selectedLayer.Image.ColorSpace == LTIColorSpace.LTI_COLORSPACE_MAP || selectedLayer.Image.ColorSpace == LTIColorSpace.LTI_COLORSPACE_BINARY || selectedLayer.Image.ColorSpace == LTIColorSpace.LTI_COLORSPACE_BINARY_ALPHA)
					{
						return false;
					}
					continue;
				}
				return false;
			}
			return true;
		}

		private void ReindexBands()
		{
			if (BandMode == BandModes.Gray)
			{
				Gray = _sourceBands[m_bandMap[0]];
				Green = (Blue = (Red = Gray));
				return;
			}
			Red = _sourceBands[m_bandMap[0]];
			Green = _sourceBands[m_bandMap[1]];
			Blue = _sourceBands[m_bandMap[2]];
			Gray = Red;
		}

		protected virtual void NotifyPropertyChanged(string propertyName)
		{
			if (this._propertyChanged != null)
			{
				this._propertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		private void UpdateViewerSelectedBands()
		{
			if (!BandSelectEnabled || m_initializingControls)
			{
				return;
			}
			foreach (LayerRecord selectedLayer in m_selectedLayers)
			{
				if (m_selectedLayers[0].Image.NumBands - (_hasAlphaBand ? 1 : 0) >= 3 && _bandMode != BandModes.Gray)
				{
					if (_bandMode == BandModes.RGB)
					{
						m_bandMap[0] = ((Red != null) ? Red.Index : m_bandMap[0]);
						m_bandMap[1] = ((Green != null) ? Green.Index : m_bandMap[1]);
						m_bandMap[2] = ((Blue != null) ? Blue.Index : m_bandMap[2]);
					}
					else
					{
						m_bandMap[0] = 0;
						m_bandMap[1] = 1;
						m_bandMap[2] = 2;
					}
				}
				else if (_bandMode == BandModes.Gray)
				{
					ushort grayIndex = ((Gray != null) ? Gray.Index : m_bandMap[0]);
					m_bandMap[0] = grayIndex;
					m_bandMap[1] = grayIndex;
					m_bandMap[2] = grayIndex;
				}
				else
				{
					m_bandMap[0] = 0;
					m_bandMap[1] = 0;
					m_bandMap[2] = 0;
				}
				if (_hasAlphaBand)
				{
					m_bandMap[3] = (ushort)_inputAlphaBandNumber;
				}
				selectedLayer.Image.GuiBandSelectGray = _bandMode == BandModes.Gray;
				m_localDispatch.SelectBands(selectedLayer.LayerId, m_bandMap);
			}
			NotifyPropertyChanged("BandMap");
		}

		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		[DebuggerNonUserCode]
		public void InitializeComponent()
		{
			if (!_contentLoaded)
			{
				_contentLoaded = true;
				Uri resourceLocator = new Uri("/GeoViewer;component/bandselectcontrol.xaml", UriKind.Relative);
				Application.LoadComponent(this, resourceLocator);
			}
		}

		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		[EditorBrowsable(EditorBrowsableState.Never)]
		void IComponentConnector.Connect(int connectionId, object target)
		{
			switch (connectionId)
			{
			case 1:
				BandSelect = (BandSelectControl)target;
				break;
			case 2:
				gridBandSelectorControls = (Grid)target;
				break;
			case 3:
				radioButtonDefault = (RadioButton)target;
				break;
			case 4:
				radioButtonRGB = (RadioButton)target;
				break;
			case 5:
				radioButtonGrayscale = (RadioButton)target;
				break;
			default:
				_contentLoaded = true;
				break;
			}
		}
	}
}

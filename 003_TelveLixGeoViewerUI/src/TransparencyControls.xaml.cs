/*
 * Sets one opacity for every selected layer of a multi-image viewer. Init takes the viewer's
 * selected layer list. When those layers agree on a nonzero alpha, the control shows that value.
 * Setting AlphaValue writes it to each layer record, pushes it to the viewer and redraws.
 */
namespace TelveLix.GeoViewer.UI
{
  using System;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Controls.Primitives;
  using TelveLix.GeoViewer.Library;
  using TelveLix.GeoViewer.Types;

  /// <summary>
  /// Interaction logic for TransparencyControls.xaml
  /// </summary>
  public partial class TransparencyControls : UserControl, INotifyPropertyChanged
  {
    private TelveLix.GeoViewer.Library.LTIMultiImageStageViewer m_viewer;
    private List<LayerRecord> m_layers;
    private Double m_alphaValue;

    public TransparencyControls()
    {
      InitializeComponent();
      this.DataContext = this;
      // Runs before Init, while m_layers is still null, so no layer is touched.
      AlphaValue = 1.0;
    }

    public void Init(LTIMultiImageStageViewer viewer)
    {
      m_viewer = viewer;
      m_layers = ((LTILayerTreeImageStageManager)m_viewer.ImageStageManager)
        .DataModel.LayerManager.SelectedLayerList;

      if (layersHaveSameAlpha())
      {
        // Sets the field, not the property, so opening the control doesn't rewrite any layer's
        // alpha.
        m_alphaValue = m_layers[0].Opacity.Alpha;
        NotifyPropertyChanged("AlphaValue");
      }
    }

    public double AlphaValue
    {
      get
      {
        return m_alphaValue;
      }
      set
      {
        m_alphaValue = value;
        setLayerAlphas();
        NotifyPropertyChanged("AlphaValue");
      }
    }

    private void setLayerAlphas()
    {
      if (m_layers != null)
      {
        foreach (LayerRecord lr in m_layers)
        {
          lr.Opacity.Alpha = m_alphaValue;
          m_viewer.SetTransparency(lr.LayerId, m_alphaValue);
          m_viewer.Redraw();
        }
      }
    }

    private bool layersHaveSameAlpha()
    {
      // Reads the first layer, so at least one layer must be selected. A zero alpha there counts
      // as a mismatch, and the control keeps 1.0.
      Double alpha = m_layers[0].Opacity.Alpha;
      if (alpha == 0.0)
      {
        return false;
      }
      foreach (LayerRecord lr in m_layers)
      {
        if (lr.Opacity.Alpha != alpha)
        {
          return false;
        }
      }
      return true;
    }

    public event PropertyChangedEventHandler PropertyChanged;


    private void NotifyPropertyChanged(string p)
    {
      if (this.PropertyChanged != null)
      {
        PropertyChanged(this, new PropertyChangedEventArgs(p));
      }
    }
  }
}

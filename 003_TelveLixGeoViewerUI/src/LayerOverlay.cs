/*
 * Draws outlines on a canvas over a multi-image viewer to mark each layer's bounds, highlights the
 * layer chosen in the layer tree, and shows a tooltip with the name of the topmost layer under the
 * mouse. The viewer calls onDraw and onMouseMoved. onDraw hides every outline and asks the viewer
 * for the layers in view; the viewer calls drawBorder once for each of them. Highlighting and
 * boundary drawing share one rectangle per layer id, kept in m_borders. Project settings on the
 * data model decide which layers get outlines and whether names are shown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using TelveLix.GeoViewer.Base;
using TelveLix.GeoViewer.Library;
using TelveLix.GeoViewer.Types;
using TelveLix.TreeControl;

namespace TelveLix.GeoViewer.UI {
  /// <summary>
  /// Overlay responsible for interactions/features/hints related to
  /// the LTIImageStage-jobbies that get added to the
  /// LTIMultiImageStageViewer (the "Layers").
  /// </summary>
  public class LayerOverlay : LTIViewer.Overlay {
    private LTIMultiImageStageViewer         m_viewer;
    private Canvas                           m_canvas;
    private DataModel                        m_dataModel;
    private ToolTip                          m_tip;
    /// <summary>
    /// Id of the layer that was under the cursor at the last mouse move; uint.MaxValue means no
    /// layer.
    /// </summary>
    private uint                             m_topmost;
    /// <summary>
    /// One rectangle per layer id, created on first use and added to the canvas once, then reused
    /// on every redraw; no path here removes entries.
    /// </summary>
    private Dictionary<uint, Rectangle>      m_borders;
    /// <summary>
    /// Points at the rectangle in m_borders for the highlighted layer, not at a separate shape.
    /// </summary>
    private Rectangle                        m_highlightRect;
    private LayerRecord                      m_highlightedLayer;

    /// <summary>
    /// Setting null hides the current highlight; setting a layer sizes and shows that layer's
    /// rectangle from its image geometry.
    /// </summary>
    private LayerRecord HighlightedLayer {
      set {
        if ( value == null ) {
          if ( m_highlightedLayer != null ) {
            // If the layer's boundary is meant to be shown anyway, the rectangle stays visible
            // because it is also that boundary.
            if (!layerBoundaryShown(m_highlightedLayer.LayerId)) {
              m_highlightRect.Visibility = Visibility.Hidden;
            }
            m_highlightRect = null;
          }
          m_highlightedLayer = null;
          return;
        }

        // Same layer again: keep the existing rectangle and skip the recompute.
        if (m_highlightedLayer != null && m_highlightedLayer.LayerId == value.LayerId) {
          return;
        }

        if (m_highlightedLayer != null && m_highlightedLayer.LayerId != value.LayerId) {
          if (!layerBoundaryShown(m_highlightedLayer.LayerId)) {
            m_highlightRect.Visibility = Visibility.Hidden;
          }
        }

        ImageProps imageProps = value.Image;
        // Without image properties the bounds cannot be computed, so no new highlight is drawn.
        if ( imageProps != null ) {
          m_highlightedLayer = value;
          var geoA = new LTIGeomDblPoint(imageProps.UpperLeftX, imageProps.UpperLeftY);
          // The far corner is the origin plus resolution times pixel count. For example, UL (100,
          // 200), XRes 2, Width 50, YRes -2, Height 30 gives (200, 140); Min and Abs below still
          // give a positive size when a resolution is negative.
          var geoB = new LTIGeomDblPoint( imageProps.UpperLeftX + imageProps.XRes * imageProps.Width,
                                          imageProps.UpperLeftY + imageProps.YRes * imageProps.Height );

          var viewA = m_viewer.geoToViewerPos( geoA, true, true );
          var viewB = m_viewer.geoToViewerPos( geoB, true, true );

          if ( !m_borders.TryGetValue( m_highlightedLayer.LayerId, out m_highlightRect ) ) {
            var rect = new Rectangle();

            m_borders.Add( m_highlightedLayer.LayerId, rect );
            m_highlightRect = rect;
            // Canvas children must be changed on the canvas's UI thread, so the add is marshalled
            // there.
            m_canvas.Dispatcher.Invoke(() => {
                m_canvas.Children.Add(m_highlightRect);
            });
          }
          m_highlightRect.Height = Math.Abs( viewB.y - viewA.y );
          m_highlightRect.Width = Math.Abs( viewB.x - viewA.x );
          Canvas.SetLeft( m_highlightRect, Math.Min( viewA.x, viewB.x ) );
          Canvas.SetTop( m_highlightRect, Math.Min( viewA.y, viewB.y ) );
          m_highlightRect.Stroke = (Brush)m_canvas.FindResource("outlineColor");
          var binding = new Binding("ProjectSettings.LayerLineWidth") { Source = m_dataModel };
          m_highlightRect.SetBinding(Rectangle.StrokeThicknessProperty, binding);

          m_highlightRect.Visibility = Visibility.Visible;
        }
      }
      get {
        return m_highlightedLayer;
      }
    }

    /// <summary>
    /// Registers for mouse-move and draw events only and adds itself to the viewer. The canvas
    /// tooltip starts disabled until a named layer is hovered.
    /// </summary>
    public LayerOverlay( LTIMultiImageStageViewer v, Canvas c, DataModel d )
      : base(LTIOverlayMask.MOUSE_MOVED |
      LTIOverlayMask.ON_DRAW) {
      m_viewer = v;
      m_canvas = c;
      m_dataModel = d;
      m_borders = new Dictionary<uint, Rectangle>();
      m_tip = new ToolTip();
      ToolTipService.SetIsEnabled(m_canvas, false);
      m_canvas.ToolTip = m_tip;
      m_viewer.addOverlay( this );
      m_topmost = uint.MaxValue;
      m_dataModel.LayerManager.PropertyChanged += LayerManager_PropertyChanged;
    }

    private void LayerManager_PropertyChanged(object sender, PropertyChangedEventArgs e) {
      if (e.PropertyName == "SelectionIsRaster") {
        // Forces a redraw when the selection type changes; onDraw ignores the rectangle passed in.
        onDraw(new LTIGeomIntRect());
      }
    }

    /// <summary>
    /// Nodes that are not LayerRecord leave the current highlight unchanged.
    /// </summary>
    public void HighlightLayer(Node n) {
      if (n == null) {
        HighlightedLayer = null;
        return;
      }

      if (n is LayerRecord) {
        HighlightedLayer = n as LayerRecord;
        return;
      }
    }

    /// <summary>
    /// When the LTIImageStageViewer gets drawn, draw the borders on the
    /// canvas that correspond to those bounds we found above
    /// </summary>
    /// <param name="viewerRect"></param>
    public override void onDraw( LTIGeomIntRect viewerRect ) {
      // Hide everything first so outlines of layers that left the view or the selection do not
      // linger.
      foreach (Rectangle r in m_borders.Values) {
        r.Visibility = Visibility.Hidden;
      }

      if (!m_dataModel.ProjectSettings.LayerShowBoundaries) {
        return;
      }

      // In selected-only mode with nothing selected, no layer would pass the filter in drawBorder.
      if (!m_dataModel.ProjectSettings.LayerShowAll && m_dataModel.LayerManager.SelectedLayerList.Count == 0) {
        return;
      }

      if ( m_dataModel.ProjectSettings.LayerShowBoundaries ) {
        // The viewer calls drawBorder once for each layer found in the view.
        m_viewer.findLayersInView(drawBorder);
      }
    }

    /// <summary>
    /// When we have the top-layer, find the bbox of the thing,
    /// and set the tooltip info.
    /// </summary>
    /// <param name="viewerPos"></param>
    /// <param name="flags"></param>
    /// <returns></returns>
    public override bool onMouseMoved( LTIGeomIntPoint viewerPos, uint flags ) {
      m_dataModel.MousePosition = new Point(viewerPos.x, viewerPos.y);

      uint old = m_topmost;
      m_topmost = uint.MaxValue;
      // The tree highlight is cleared on every mouse move, even when the hovered layer does not
      // change.
      HighlightedLayer = null;

      m_topmost = m_viewer.FindTopmostLayerIdUnderPoint(m_viewer.viewerToGeoPos(viewerPos));

      // If this is the same as before, I don't want to do the rest of this...
      if ( old == m_topmost ) {
        return false;
      }
      // The hovered layer changed, so close and disable the old tooltip before deciding on a new
      // one.
      m_tip.IsOpen = false;
      ToolTipService.SetIsEnabled(m_canvas, false);
      // uint.MaxValue from FindTopmostLayerIdUnderPoint means no layer is under the point, so the
      // tooltip stays off.
      if ( m_topmost < uint.MaxValue ) {
        var topmostLayer = m_dataModel.LayerManager.FindLayerById(m_topmost);
        if (topmostLayer == null) {
          return false;
        }
        m_dataModel.LayerManager.Layers.HoveredNode = topmostLayer;
        m_tip.Content = topmostLayer.Name;
        // The tooltip is enabled and opened only when the LayerShowName setting is on.
        ToolTipService.SetIsEnabled(m_canvas, m_dataModel.ProjectSettings.LayerShowName);
        m_tip.IsOpen = m_dataModel.ProjectSettings.LayerShowName;
      }

      // Returns false on every path.
      return false;
    }

    /// <summary>
    /// Draws the border of a layer found in view
    /// </summary>
    /// <param name="dataId"> layer ID </param>
    /// <param name="bbox"> bbox within the layer file </param>
    /// <param name="rect"> bbox within the overlay </param>
    /// <returns></returns>
    uint drawBorder( uint dataId, LTIGeomDblBBox bbox, LTIGeomDblBBox rect ) {
      // Returns a status code to the viewer's enumeration instead of throwing.
      if (m_viewer.ImageStageManager == null) {
        return LT_STATUS.BadContext;
      }

      // Show-all mode skips disabled tiles unless hidden layers are also wanted; the other mode
      // draws only selected layers.
      if (m_dataModel.ProjectSettings.LayerShowAll) {
        if (!m_viewer.ImageStageManager.isTileEnabled(dataId) && !m_dataModel.ProjectSettings.LayerShowHidden) {
          return LT_STATUS.Success;
        }
      }
      else {
        var found = false;
        foreach (var item in m_dataModel.LayerManager.SelectedLayerList) {
          if (item.LayerId == dataId) {
            found = true;
            break;
          }
        }
        if (!found) {
          return LT_STATUS.Success;
        }
      }

      Rectangle border = null;
      if ( !m_borders.TryGetValue( dataId, out border ) ) {
        border = new Rectangle();
        border.Stroke = (Brush)m_canvas.FindResource("outlineColor");
        var binding = new Binding("ProjectSettings.LayerLineWidth") { Source = m_dataModel };
        border.SetBinding(Rectangle.StrokeThicknessProperty, binding);
        m_borders.Add( dataId, border );
        // Boundary outlines ignore hit tests so the mouse still reaches the viewer beneath them.
        border.IsHitTestVisible = false;
        m_canvas.Dispatcher.Invoke(() => {
          m_canvas.Children.Add(border);
        });
      }

      var geoA = new LTIGeomDblPoint( bbox.xMin, bbox.yMin );
      var geoB = new LTIGeomDblPoint( bbox.xMax, bbox.yMax );

      var viewA = m_viewer.geoToViewerPos( geoA, true, true );
      var viewB = m_viewer.geoToViewerPos( geoB, true, true );

      // Same corner-to-rectangle conversion as the highlight: the top-left is the minimum and the
      // size is the absolute difference.
      Canvas.SetLeft( border, Math.Min( viewA.x, viewB.x ) );
      Canvas.SetTop( border, Math.Min( viewA.y, viewB.y ) );
      border.Height = Math.Abs( viewB.y - viewA.y );
      border.Width = Math.Abs( viewB.x - viewA.x );

      border.Visibility = Visibility.Visible;

      return LT_STATUS.Success;
    }

    /// <summary>
    /// Tells the highlight code whether a layer's rectangle should stay visible as a boundary after
    /// the highlight moves away.
    /// </summary>
    private bool layerBoundaryShown(uint layerId) {
      if (!m_dataModel.ProjectSettings.LayerShowBoundaries) {
        return false;
      }
      if (m_dataModel.ProjectSettings.LayerShowAll) {
        return true;
      }
      return (m_dataModel.LayerManager.SelectedLayerList.Any(l => l.LayerId == layerId));
    }
  }
}

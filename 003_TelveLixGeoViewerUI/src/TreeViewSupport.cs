namespace TelveLix.GeoViewer.UI
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Windows;
  using System.Windows.Input;
  using System.Windows.Media;
  using TelveLix.GeoViewer.Base;
  using TelveLix.GeoViewer.Library;
  using TelveLix.TreeControl;

  /// <summary>
  /// Ties tree control events to the layer selection, the active layer, viewer redraws and the
  /// project's modified flag.
  /// </summary>
  public class TreeViewSupport
  {
    public TreeViewSupport(DataModel dataModel, LtiTreeView treeView, CommandHandlers commandHandlers, CommandDispatch commandDispatch, LTIViewer viewer, LayerOverlay overlay)
    {
      this.DataModel = dataModel;
      this.TreeView = treeView;
      this.CommandHandlers = commandHandlers;
      this.CommandDispatch = commandDispatch;
      this.Viewer = viewer;
      this.LayerOverlay = overlay;

      // hack
      this.TreeView.UpDownNavigation = true;
      this.TreeView.HighlightHovered = true;

      // Drops onto the tree are refused while the grid is enabled. The lambda keeps this object
      // alive as long as DataModel is.
      this.DataModel.PropertyChanged += (s, e) =>
      {
        if (e.PropertyName == "isEnabledGrid")
        {
          this.TreeView.AllowDrop = !this.DataModel.isEnabledGrid;
        }
      };
    }

    private LayerOverlay LayerOverlay { get; set; }

    private DataModel DataModel { get; set; }

    private LtiTreeView TreeView { get; set; }

    private CommandHandlers CommandHandlers { get; set; }

    private CommandDispatch CommandDispatch { get; set; }

    private LTIViewer Viewer { get; set; }

    public void Setup()
    {
      Node.SetIsCheckBoxVisible(true);

      this.TreeView.NodeManager.TreeSelectionChanged += new TreeSelectionChangedEventHandler(this.HandleTreeSelectionChanged);
      this.TreeView.NodeManager.ActiveNodeChanged += new ActiveNodeChangedEventHandler(this.HandleActiveNodeChanged);
      this.TreeView.NodeManager.CheckedNodeChanged += new CheckedNodeChangedEventHandler(this.HandleCheckedNodeChanged);
      this.TreeView.NodeManager.CollectionNodeAdded += new CollectionNodeAddedEventHandler(this.HandleCollectionNodeAdded);
      this.TreeView.NodeManager.CollectionNodeRemoved += new CollectionNodeRemovedEventHandler(this.HandleCollectionNodeRemoved);
      this.TreeView.NodeManager.CollectionNodesMoved += new CollectionNodesMovedEventHandler(this.HandleCollectionNodesMoved);
      this.TreeView.NodeManager.CollectionEmpty += new CollectionEmptyEventHandler(this.HandleCollectionEmpty);
      this.TreeView.NodeManager.CollectionNodesDropped += new CollectionNodesDroppedEventHandler(this.HandleCollectionNodesDropped);
      this.TreeView.PreviewMouseMove += this.HandleMouseMove;
      // Always answers false to the tree's delete-key confirmation.
      this.TreeView.ConfirmDeleteKeyFunction += this.HandleDeleteKeyInTreeControl;
    }

    public void ClearLayerHighlight()
    {
      this.LayerOverlay.HighlightLayer(null);
    }

    public bool HandleDeleteKeyInTreeControl()
    {
      return false;
    }

    /// <summary>
    /// Highlights the layer under the pointer. When the hit test finds nothing, the previous
    /// highlight stays. A hit on anything whose DataContext is not a Node clears it.
    /// </summary>
    private void HandleMouseMove(object sender, MouseEventArgs e)
    {
      var ltv = (LtiTreeView)sender;

      var point = MouseUtilities.GetMousePosition(ltv);
      var result = VisualTreeHelper.HitTest(ltv, point);
      if (result == null)
      {
        return;
      }

      var frameworkElement = result.VisualHit as FrameworkElement;
      if (frameworkElement != null)
      {
        var dataContext = frameworkElement.DataContext;
        if (dataContext is Node)
        {
          this.LayerOverlay.HighlightLayer(dataContext as Node);
          return;
        }
      }

      this.LayerOverlay.HighlightLayer(null);
    }

    public void HandleCollectionNodesDropped(object sender, CollectionNodesDroppedEventArgs e)
    {
      // tree doesn't make a copy to allow for modification. do it ourselves.
      string[] arr = new string[e.Sources.Count];
      e.Sources.CopyTo(arr, 0);
      this.CommandHandlers.OpenLocalImageHandler2(arr);
    }

    /// <summary>
    /// The handle tree selection changed.
    /// </summary>
    /// <param name="sender">
    /// The sender.
    /// </param>
    /// <param name="e">
    /// The e.
    /// </param>
    private void HandleTreeSelectionChanged(object sender, TreeSelectionChangedEventArgs e)
    {
      // Every selected node must be a LayerRecord, or Cast throws. An empty selection counts as
      // raster, because All over no items is true.
      UnsafeNodeCollection nodes = e.Source;
      HashSet<Node> set = nodes.GetSelectionSet();
      // A new list is made each time, so anyone holding the old list keeps the earlier selection.
      // It is assigned before SelectionIsRaster, which reads it.
      this.DataModel.LayerManager.SelectedLayerList = new List<LayerRecord>(set.Cast<LayerRecord>());

      this.DataModel.LayerManager.SelectionIsRaster = this.DataModel.LayerManager.SelectedLayerList.All(l => !l.IsLidar && !l.IsVector);
    }

    /// <summary>
    /// The handle active node changed.
    /// </summary>
    /// <param name="sender">
    /// The sender.
    /// </param>
    /// <param name="e">
    /// The e.
    /// </param>
    public void HandleActiveNodeChanged(object sender, ActiveNodeChangedEventArgs e)
    {
      // A node that is not a LayerRecord sets ActiveLayer to null.
      LayerRecord lr = e.Source as LayerRecord;
      this.DataModel.LayerManager.ActiveLayer = lr;
    }

    /// <summary>
    /// The handle checked node changed.
    /// </summary>
    /// <param name="sender">
    /// The sender.
    /// </param>
    /// <param name="e">
    /// The e.
    /// </param>
    public void HandleCheckedNodeChanged(object sender, CheckedNodeChangedEventArgs e)
    {
      // Toggling a check changes what is drawn and marks the project modified. Adding or removing
      // nodes only redraws.
      this.Viewer.Redraw();
      this.CommandDispatch.CMD_SetProjectModified(true);
    }

    /// <summary>
    /// The handle collection node added.
    /// </summary>
    /// <param name="sender">
    /// The sender.
    /// </param>
    /// <param name="e">
    /// The e.
    /// </param>
    public void HandleCollectionNodeAdded(object sender, CollectionNodeAddedEventArgs e)
    {
      this.Viewer.Redraw();
    }

    /// <summary>
    /// The handle collection node removed.
    /// </summary>
    /// <param name="sender">
    /// The sender.
    /// </param>
    /// <param name="e">
    /// The e.
    /// </param>
    public void HandleCollectionNodeRemoved(object sender, CollectionNodeRemovedEventArgs e)
    {
      this.Viewer.Redraw();
    }

    /// <summary>
    /// The handle collection empty.
    /// </summary>
    /// <param name="sender">
    /// The sender.
    /// </param>
    /// <param name="e">
    /// The e.
    /// </param>
    public void HandleCollectionEmpty(object sender, CollectionEmptyEventArgs e)
    {
    }

    /// <summary>
    /// The handle collection nodes moved.
    /// </summary>
    /// <param name="sender">
    /// The sender.
    /// </param>
    /// <param name="e">
    /// The e.
    /// </param>
    public void HandleCollectionNodesMoved(object sender, CollectionNodesMovedEventArgs e)
    {
      // The Z order is rebuilt from the new tree order before the redraw uses it. A move also
      // marks the project modified.
      this.DataModel.LayerManager.ResetZOrder();
      this.Viewer.Redraw();
      this.CommandDispatch.CMD_SetProjectModified(true);
    }
  }
}

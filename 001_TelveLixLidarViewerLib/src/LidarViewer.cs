/*
 * Hosts a SlimDX rendering control inside a WPF content control and connects it to a
 * ViewablePointSource for viewing lidar point clouds. The constructor builds the XAML tree,
 * attaches a LidarRenderEngine and subscribes to property changes on the SlimDX control and on
 * DisplayProperties. Mouse and keyboard handlers combine the NavigationMode property with the
 * Shift and Control keys to choose an effective mode. They pass input to PointSource.Actions,
 * which returns whether the view changed, and the viewer then refreshes camera coordinates and
 * forces a render. Most public operations do nothing unless DirectX initialized successfully and a
 * point source is attached.
 */
namespace TelveLix.LidarViewerLib {
  using System;
  using System.ComponentModel;
  using System.Diagnostics;
  using System.IO;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Documents;
  using System.Windows.Input;
  using System.Windows.Media;
  using TelveLix.LidarAppSupport;
  using TelveLix.SlimDXControlLib;
  using SlimDX;
  using DirectXStatus = TelveLix.SlimDXControlLib.DirectXStatus;

/// <summary>   A lidar viewer. </summary>

  public partial class LidarViewer : System.Windows.Controls.ContentControl, INotifyPropertyChanged {

    private SlimDXControl SlimDXControl {
      get {
        return m_slimDXControl;
      }
    }

    private LidarRenderEngine LidarRenderEngine {
      get;
      set;
    }

    /// <summary>
    /// Forwards the SlimDX control's status; OnSlimDXControl_PropertyChanged re-raises its change
    /// notifications under this same property name, so bindings here stay current.
    /// </summary>
    public TelveLix.SlimDXControlLib.DirectXStatus DirectXStatus {
      get {
        return m_slimDXControl.DirectXStatus;
      }
    }

    public bool ReInitialize() { return SlimDXControl.ReInitialize(); }

    private RenderStatus m_renderStatus;
    public RenderStatus RenderStatus {
      get {
        return m_renderStatus;
      }
      set {
        if(value == m_renderStatus) return;
        m_renderStatus = value;
        Notify("RenderStatus");
      }
    }

    private NavigationMode m_navigationMode;
    public NavigationMode NavigationMode {
      get {
        return m_navigationMode;
      }
      set {
        if(value == m_navigationMode) return;
        m_navigationMode = value;
        Notify("NavigationMode");
        // The cursor depends on the mode, so bindings to CurrentCursor must re-read it whenever
        // the mode changes.
        Notify("CurrentCursor");
      }
    }

    private DisplayProperties m_displayProperties;
    public DisplayProperties DisplayProperties {
      get {
        return m_displayProperties;
      }
      set {
        if(value == m_displayProperties) return;
        // Unsubscribing from the old instance keeps an old DisplayProperties from continuing to
        // trigger renders for this viewer.
        if(m_displayProperties != null)
          m_displayProperties.PropertyChanged -= DisplayProperties_PropertyChanged;
        m_displayProperties = value;
        if(m_displayProperties != null) {
          m_displayProperties.PropertyChanged += DisplayProperties_PropertyChanged;
          // The Z scale is pushed to the camera only once DirectX has initialized, since a point
          // source is attached only in that state.
          if(DirectXStatus != DirectXStatus.Success) return;
          if(m_pointSource != null)
            m_pointSource.Camera.SetZScale(m_displayProperties.ZScale);
        }
        Notify("DisplayProperties");
        SlimDXControl.ForceRendering();
      }
    }

    public LidarViewer() : base() {
      // InitializeComponent must run first, because it creates m_slimDXControl and the magnifier
      // elements from XAML that the following lines use.
      this.InitializeComponent();
      // Makes the XAML bindings resolve against this control's own properties, such as
      // CurrentCursor and UseMagnifier.
      this.DataContext = this;

      this.LidarRenderEngine = new LidarRenderEngine(this);
      m_slimDXControl.SetRenderEngine(this.LidarRenderEngine);
      m_slimDXControl.PropertyChanged += OnSlimDXControl_PropertyChanged;

      // Cursors are loaded before NavigationMode is set, because that setter raises a
      // CurrentCursor notification and a binding may read the cursor straight away.
      SetupCursors();

      this.NavigationMode = NavigationMode.Pan;

      // The magnifier ellipse is painted with a VisualBrush of the rendering control, so it shows
      // an enlarged part of the live 3D image.
      VisualBrush brush = (VisualBrush)magnifierEllipse.Fill;
      brush.Visual = m_slimDXControl;

      m_useMagnifier = false;

      // Writes the field directly instead of using the setter, which would try to re-render and
      // apply a Z scale before any point source exists.
      m_displayProperties = new DisplayProperties();
      m_displayProperties.PropertyChanged += DisplayProperties_PropertyChanged;
    }

    private void OnSlimDXControl_PropertyChanged(
      object sender, PropertyChangedEventArgs e
    ) {
      if(e.PropertyName == "DirectXStatus") Notify("DirectXStatus");
    }

    private void DisplayProperties_PropertyChanged(
      object sender, PropertyChangedEventArgs e
    ) {
      // Only a ZScale change affects the camera; any other display setting simply triggers the
      // repaint below.
      if(e.PropertyName.Equals("ZScale")) {
        if(m_pointSource != null)
          m_pointSource.Camera.SetZScale(m_displayProperties.ZScale);
      }

      SlimDXControl.ForceRendering();
    }

    private bool m_useMagnifier;
    public bool UseMagnifier {
      get {
        return m_useMagnifier;
      }
      set {
        if(value == m_useMagnifier) return;
        m_useMagnifier = value;
        Notify("UseMagnifier");
      }
    }

    /// <summary>
    /// Centers the brush viewbox on the mouse and moves the canvas so the ellipse is centered on it
    /// too. Example: with a 100 by 100 viewbox, a 200-wide ellipse and the mouse at (300, 200), the
    /// viewbox origin becomes (250, 150) and the canvas left edge becomes 200.
    /// </summary>
    private void OnMoveOverMainUI(object sender, MouseEventArgs e) {
      VisualBrush brush = (VisualBrush)magnifierEllipse.Fill;
      Point point = e.MouseDevice.GetPosition(this.m_slimDXControl);
      Rect viewbox = brush.Viewbox;
      double w = viewbox.Width / 2.0;
      double h = viewbox.Height / 2.0;
      viewbox.X = point.X - w;
      viewbox.Y = point.Y - h;
      brush.Viewbox = viewbox;
      Canvas.SetLeft(magnifierCanvas,
                     point.X - (magnifierEllipse.Width / 2.0));
      Canvas.SetTop(magnifierCanvas,
                    point.Y - (magnifierEllipse.Height / 2.0));
    }

    /// <summary>
    /// These cursors are static and shared by every viewer instance, so SetupCursors loads them
    /// once per process.
    /// </summary>
    private static Cursor m_panCursor;
    private static Cursor m_zoomsmoothCursor;
    private static Cursor m_zoominCursor;
    private static Cursor m_zoomoutCursor;
    private static Cursor m_selectCursor;
    private static Cursor m_rotateCursor;
    private Cursor m_cursor;
    private void SetupCursors() {
      // Any viewer created after the first skips loading, because the cursors are already set.
      if(m_panCursor != null) return;
      // The pack URI is built from this library's assembly name, so the .cur resources resolve
      // from this assembly even when it is hosted by another application.
      string assemblyName = this.GetType().Assembly.GetName().Name;
      string pack = String.Format(
        "pack://application:,,,/{0};component/Resources/",
        assemblyName
      );

      m_panCursor = new Cursor(
        Application.GetResourceStream(
          new Uri(pack + "pan.cur")
        ).Stream
      );
      m_zoomsmoothCursor = new Cursor(
        Application.GetResourceStream(
          new Uri(pack + "zoomsmooth.cur")
        ).Stream
      );
      m_zoominCursor = new Cursor(
        Application.GetResourceStream(
          new Uri(pack + "zoomin.cur")
        ).Stream
      );
      m_zoomoutCursor = new Cursor(
        Application.GetResourceStream(
          new Uri(pack + "zoomout.cur")
        ).Stream
      );
      m_selectCursor = new Cursor(
        Application.GetResourceStream(
          new Uri(pack + "select.cur")
        ).Stream
      );
      m_rotateCursor = new Cursor(
        Application.GetResourceStream(
          new Uri(pack + "rotate.cur")
        ).Stream
      );
    }

    public void Shutdown() {
      // The render engine is disposed before the control shuts down.
      this.LidarRenderEngine.Dispose();
      m_slimDXControl.Shutdown();
    }

    public Cursor CurrentCursor {
      get {
        // Reads the effective mode, which includes held modifier keys, rather than the
        // NavigationMode property alone. The key handlers raise CurrentCursor notifications so the
        // cursor follows Shift and Control presses.
        switch(CurrentNavigationMode) {
        case NavigationMode.Pan:
          m_cursor = m_panCursor;
          break;
        case NavigationMode.Rotate:
          m_cursor = m_rotateCursor;
          break;
        case NavigationMode.Select:
          m_cursor = m_selectCursor;
          break;
        case NavigationMode.SmoothZoom:
          m_cursor = m_zoomsmoothCursor;
          break;
        case NavigationMode.ZoomIn:
          m_cursor = m_zoominCursor;
          break;
        case NavigationMode.ZoomOut:
          m_cursor = m_zoomoutCursor;
          break;
        default:
          throw new InvalidOperationException("bad navigation mode");
        }
        return m_cursor;
      }
    }

    private ViewablePointSource m_pointSource;

    public ViewablePointSource PointSource {
      get {
        return m_pointSource;
      }
      set {
        if(m_pointSource == value) return;

        //  remove event first
        if(m_pointSource != null)
          m_pointSource.NewData -= new NewDataHandler(OnNewData);

        // A new source is accepted only while DirectX is working; in any other case the viewer
        // ends up with no point source.
        m_pointSource = value != null && DirectXStatus == DirectXStatus.Success
                      ? value
                      : null;

        if(m_pointSource != null) {
          // A newly attached source is given the current control size and Z scale before its
          // NewData events are handled.
          m_pointSource.Actions.DoResize(SlimDXControl.Width,
                                         SlimDXControl.Height);
          m_pointSource.Camera.SetZScale(this.DisplayProperties.ZScale);
          m_pointSource.NewData += new NewDataHandler(OnNewData);
        }

        Notify("PointSource");
        SlimDXControl.ForceRendering();
      }
    }

    /// <summary>   Redraws when the point source has new data. </summary>
    ///
    /// <param name="sender">   Source of the event. </param>
    /// <param name="e">        New data event information. </param>

    void OnNewData(Object sender, NewDataEventArgs e) {

      // Don't do anything if the data isn't ready yet.
      if(m_pointSource.Status == PointSourceStatus.NotReady) {
        // Data still loading is not drawn yet; the next NewData after the status changes triggers
        // the render.
        return;
      }

      //Need to refresh the display to show the latest points
      SlimDXControl.ForceRendering();
    }

    /// <summary>
    /// When DirectX failed, the control is not resized at all. Otherwise the source is given the
    /// new size and camera coordinates are recomputed before rendering.
    /// </summary>
    public void DoResize(double width, double height) {
      if(DirectXStatus != DirectXStatus.Success) return;

      SlimDXControl.Width = width;
      SlimDXControl.Height = height;
      if(PointSource != null) {
        PointSource.Actions.DoResize(width, height);
        PointSource.Actions.DoUpdateCameraCoordinates();
      }
      SlimDXControl.ForceRendering();
    }

    private NavigationMode CurrentNavigationMode {
      get {
        // Modifiers override the selected mode: Shift plus Control gives ZoomIn, Shift alone
        // Rotate, Control alone SmoothZoom. ZoomOut and Select can be reached only through the
        // NavigationMode property.
        bool shift = (Keyboard.Modifiers & ModifierKeys.Shift)
                     != ModifierKeys.None;
        bool control = (Keyboard.Modifiers & ModifierKeys.Control)
                       != ModifierKeys.None;

        if(shift && control) {
          return NavigationMode.ZoomIn;
        } else if(shift) {
          return NavigationMode.Rotate;
        } else if(control) {
          return NavigationMode.SmoothZoom;
        } else if(NavigationMode != NavigationMode.None) {
          return NavigationMode;
        }

        // Reached when no modifier is held and NavigationMode is None. The mouse handlers and
        // CurrentCursor call this, so the exception reaches them.
        throw new InvalidOperationException("NavigationMode is None");
      }
    }

    private void DoMouseEnter(object sender, MouseEventArgs e) {
      // Gives the control keyboard focus on hover, so the key handlers receive M, Escape and
      // modifier presses without a click.
      Keyboard.Focus(m_slimDXControl);
    }

    private void DoMouseWheel(object sender, MouseWheelEventArgs e) {
      if(PointSource == null) return;

      if(PointSource.Actions.DoMouseWheel(e.Delta)) {
        PointSource.Actions.DoUpdateCameraCoordinates();
        SlimDXControl.ForceRendering();
      }
    }

    private void DoMouseDown(Object sender, MouseButtonEventArgs e) {
      if(PointSource == null) return;

      // Positions are measured relative to the rendered image, the coordinate space the point
      // source's actions work in.
      Point point = e.GetPosition(SlimDXControl.Image);

      // CaptureMouse is passed as a delegate so the actions decide whether to capture the mouse; a
      // true result means the view must be redrawn.
      if(PointSource.Actions.DoMouseDown(
          CurrentNavigationMode, e.LeftButton, point,
          SlimDXControl.Image.CaptureMouse
        )) {
        SlimDXControl.ForceRendering();
      }
    }

    private void DoKeyDown(object sender, KeyEventArgs e) {
      if(PointSource == null) return;

      if(e.Key == Key.Escape) {
        // Escape cancels a selection in progress and redraws only if something was cancelled.
        if(PointSource.Actions.DoCancelSelect()) {
          SlimDXControl.ForceRendering();
        }
        return;
      }

      // Holding M shows the magnifier; DoKeyUp hides it on release.
      if(e.Key == Key.M) {
        this.UseMagnifier = true;
        return;
      }

      bool shift = (Keyboard.Modifiers & ModifierKeys.Shift)
                   != ModifierKeys.None;
      bool control = (Keyboard.Modifiers & ModifierKeys.Control)
                     != ModifierKeys.None;

      if(shift || control) {
        Notify("CurrentCursor");
      }
    }

    private void DoKeyUp(object sender, KeyEventArgs e) {
      if(e.Key == Key.M) {
        this.UseMagnifier = false;
        return;
      }

      // Any other key release may end a Shift or Control press, so the cursor is re-evaluated.
      Notify("CurrentCursor");
    }

    private void DoMouseMove(object sender, MouseEventArgs e) {
      if(PointSource == null) return;

      Point point = e.GetPosition(SlimDXControl.Image);
      if(PointSource.Actions.DoMouseMove(CurrentNavigationMode, point)) {
        PointSource.Actions.DoUpdateCameraCoordinates();
        SlimDXControl.ForceRendering();
      }
      // Mouse coordinates are updated on every move, even when the view did not change.
      DoUpdateMouseCoords(point);
    }

    private void DoMouseUp(Object sender, MouseButtonEventArgs e) {
      if(PointSource == null) return;

      Point point = e.GetPosition(SlimDXControl.Image);

      // ReleaseMouseCapture is passed so the actions can release the capture taken in DoMouseDown.
      if(PointSource.Actions.DoMouseUp(
          CurrentNavigationMode, e.LeftButton, point,
          SlimDXControl.Image.ReleaseMouseCapture
        )) {
        PointSource.Actions.DoUpdateCameraCoordinates();
        SlimDXControl.ForceRendering();
      }
    }

    private void DoUpdateMouseCoords(Point point) {
      if(PointSource == null) return;

      PointSource.Actions.DoUpdateMouseCoordinates(point);
    }

    public void DoUpdateBoundingBoxToViewableArea() {
      if(PointSource == null) return;

      // Resets the camera's bounding box to the source's declared box, then recomputes the visible
      // data bounds; no render is forced here.
      PointSource.Camera.UpdateBoundingBox(PointSource.DeclaredBoundingBox);
      PointSource.Actions.DoUpdateVisibleDataBounds();
    }

    public void DoHome() {
      if(DirectXStatus != DirectXStatus.Success) return;
      if(PointSource == null) return;
      if(PointSource.Actions.DoHome()) {
        PointSource.Actions.DoUpdateCameraCoordinates();
        SlimDXControl.ForceRendering();
      }
    }

    public void DoGoto(Vector3 p1, Vector3 p2) {
      if(DirectXStatus != DirectXStatus.Success) return;
      if(PointSource == null) return;
      if(PointSource.Actions.DoGoto(p1, p2)) {
        PointSource.Actions.DoUpdateCameraCoordinates();
        SlimDXControl.ForceRendering();
      }
    }

    public void DoRead() {
      if(DirectXStatus != DirectXStatus.Success) return;
      if(PointSource != null) {
        // The current display properties are passed to the background read.
        PointSource.ReadInBackground(this.DisplayProperties);
      }
    }

    public void DoCancelRead() {
      if(DirectXStatus != DirectXStatus.Success) return;
      if(PointSource != null) {
        PointSource.CancelReadInBackground();
      }
    }

    public void DoSynchronize(ViewablePointSource cloud) {
      if(DirectXStatus != DirectXStatus.Success) return;
      if(PointSource == null) return;
      // Copies settings from the given cloud into the current source and refreshes camera
      // coordinates without forcing a render.
      PointSource.SynchronizeSettings(cloud);
      PointSource.Actions.DoUpdateCameraCoordinates();
    }

    /// <summary>
    /// Builds a read-only message for when DirectX is unavailable: a bold heading, a general
    /// paragraph, then an italic paragraph chosen by status. The missing-runtime case and the
    /// fallback case add a download hyperlink.
    /// </summary>
    public RichTextBox
    CreateUnavailabilityTextBox(DirectXStatus status) {
      FlowDocument fd = new FlowDocument();

      string str = "DirectX is not available.";
      Bold b = new Bold();
      b.Inlines.Add(new Run(str));
      Paragraph p = new Paragraph();
      p.Inlines.Add(b);
      fd.Blocks.Add(p);

      str = "This application is unable to initialize the DirectX system, " +
            "which is required for 3D visualization. ";
      p = new Paragraph();
      p.Inlines.Add(new Run(str));
      fd.Blocks.Add(p);

      if(status == DirectXStatus.RemoteRuntimeError) {
        str = "Remote Desktop Connection does not support Direct3D. " +
              "The application will continue to run, " +
              "but 3D visualization will be disabled.";
        Italic i = new Italic();
        i.Inlines.Add(new Run(str));
        p = new Paragraph();
        p.Inlines.Add(i);
        fd.Blocks.Add(p);
      } else if(status == DirectXStatus.HardwareRuntimeError) {
        str = "The hardware on this system does not support Direct3D. " +
              "The application will continue to run, " +
              "but 3D visualization will be disabled";
        Italic i = new Italic();
        i.Inlines.Add(new Run(str));
        p = new Paragraph();
        p.Inlines.Add(i);
        fd.Blocks.Add(p);
      } else if(status == DirectXStatus.MissingRuntimeError) {
        str = "DirectX is not installed or is an older, unsupported version. " +
              "The application will continue to run, " +
              "but 3D visualization will be disabled.";
        Italic i = new Italic();
        i.Inlines.Add(new Run(str));
        p = new Paragraph();
        p.Inlines.Add(i);
        fd.Blocks.Add(p);

        str = "The latest runtime libraries " +
              "may be installed directly from the web: ";
        String directXURL =
          "http://www.microsoft.com/downloads/details.aspx?FamilyID=" +
          "04ac064b-00d1-474e-b7b1-442d8712d553";
        String ending = ".";
        Hyperlink h = new Hyperlink(new Run(directXURL));
        h.NavigateUri = new Uri(directXURL);
        h.Click += ClickHyperlink;
        i = new Italic();
        i.Inlines.Add(new Run(str));
        i.Inlines.Add(h);
        i.Inlines.Add(new Run(ending));
        p = new Paragraph();
        p.Inlines.Add(i);
        fd.Blocks.Add(p);
      } else {
        str = "An unknown error has occurred; it may be that DirectX is not " +
              "installed or is an older, unsupported version. " +
              "The application will continue to run, " +
              "but 3D visualization will be disabled.";
        Italic i = new Italic();
        i.Inlines.Add(new Run(str));
        p = new Paragraph();
        p.Inlines.Add(i);
        fd.Blocks.Add(p);

        str = "The latest runtime libraries " +
              "may be installed directly from the web: ";
        String directXURL =
          "http://www.microsoft.com/downloads/details.aspx?FamilyID=" +
          "04ac064b-00d1-474e-b7b1-442d8712d553";
        String ending = ".";
        Hyperlink h = new Hyperlink(new Run(directXURL));
        h.NavigateUri = new Uri(directXURL);
        h.Click += ClickHyperlink;
        i = new Italic();
        i.Inlines.Add(new Run(str));
        i.Inlines.Add(h);
        i.Inlines.Add(new Run(ending));
        p = new Paragraph();
        p.Inlines.Add(i);
        fd.Blocks.Add(p);
      }

      RichTextBox rtb = new RichTextBox();
      rtb.Document = fd;
      rtb.IsReadOnly = true;
      // Without IsDocumentEnabled the hyperlink would not respond to clicks inside a read-only
      // RichTextBox.
      rtb.IsDocumentEnabled = true;

      return rtb;
    }

    private void ClickHyperlink(object sender, RoutedEventArgs e) {
      Hyperlink h = sender as Hyperlink;
      if(h != null) {
        // Hands the link's URI to Process.Start, since a Hyperlink inside a RichTextBox does not
        // navigate by itself outside a navigation host.
        Process.Start(h.NavigateUri.ToString());
      }
    }

    public event PropertyChangedEventHandler PropertyChanged;
    /// <summary>
    /// Raises PropertyChanged for the given name; nothing happens when there are no subscribers.
    /// </summary>
    protected void Notify(string propName) {
      if(this.PropertyChanged != null) {
        this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
      }
    }
  }
}

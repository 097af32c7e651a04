/*
 * A WPF TreeView subclass that shows a NodeCollection tree and adds multi-selection, keyboard
 * navigation, drag-and-drop moves, file drops, hover highlighting and auto-scrolling while
 * dragging. The constructor builds a RootNode, takes its Children as NodeManager, points
 * DataContext at itself and wires all the input handlers, so NodeManager must exist before
 * anything else runs. Clicks and drags are resolved by hit testing (GetItemAtLocation) into the
 * Node under the cursor. SelectWorkflow then changes the selection through NodeManager and may
 * start DragDrop.DoDragDrop, which blocks until HandleDrop has run. The drag handlers keep at most
 * one TreeViewItem marked through ListViewItemDragState.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.ComponentModel;
using System.Windows.Markup;
using System.Collections.Specialized;

namespace TelveLix.TreeControl
{
    /// <summary>
    /// Interaction logic for LtiTreeView.xaml
    /// </summary>


    public partial class LtiTreeView : TreeView, IComponentConnector, IStyleConnector
    {
        /// <summary>
        /// Stored as the tree's root; its Children collection becomes NodeManager, whose observable
        /// Unsafe collection is the ItemsSource bound in XAML.
        /// </summary>
        public Node root;
        /// <summary>
        /// When false, which is the constructor's setting, the arrow keys are not handled in
        /// HandlePreviewKeyDown and fall through to the TreeView's own handling.
        /// </summary>
        public bool UpDownNavigation { get; set; }

        /// <summary>
        /// Its DoWork only echoes its argument. The completion event, raised back on the starting
        /// thread, is what delivers a file drop to NodeManager after HandleDrop has returned.
        /// </summary>
        private BackgroundWorker backgroundWorkerNodesDropped;

        public LtiTreeView()
        {
            InitializeComponent();
            InitializeBackgroundWorker();

            // Assigned on the NodeCollection type, not on NodeManager, so it is shared by all
            // instances. It is set before the root and its collection are created.
            NodeCollection.Dispatcher = this.Dispatcher;

            root = new RootNode();
            NodeManager = root.Children;
            // Focusing the control on every selection change keeps key presses routed here, so
            // HandlePreviewKeyDown sees them.
            NodeManager.TreeSelectionChanged +=NodeManager_TreeSelectionChanged;

            // The XAML binds ItemsSource to NodeManager.Unsafe through DataContext, so DataContext must
            // point at this control after NodeManager is set.
            DataContext = this;
            
            Drop += HandleDrop;
            Focusable = true;
            
            MouseLeftButtonDown += HandleMouseLeftButtonDown;
            PreviewMouseLeftButtonDown += HandlePreviewMouseLeftButtonDown;
            PreviewMouseRightButtonDown += HandlePreviewMouseRightButtonDown;
            PreviewKeyDown += HandlePreviewKeyDown;
            // Both DragOver handlers run for each DragOver event, in subscription order: scrolling
            // first, then hover tracking.
            DragOver += HandleDragOverScrolling;
            DragOver += HandleDragOverForHover;
            DragEnter += HandleDragEnterForHover;
            DragLeave += HandleDragLeaveForHover;
            SelectedItemChanged += HandleSelectedItemChanged; 
            MouseMove += HandleMouseMove;
            MouseLeave += HandleMouseLeave; 

            SetItemUnderDragCursor(null, false);
            UpDownNavigation = false;            
            // The setter clears NodeManager.HoveredNode when given false, so this has to come
            // after NodeManager is assigned.
            HighlightHovered = false;
        }

        void NodeManager_TreeSelectionChanged(object sender, TreeSelectionChangedEventArgs e)
        {
                this.Focus();
        }

        /// <summary>
        /// The node collection representing the items within the view.
        /// </summary>
        public NodeCollection NodeManager { get; private set; }
        // Expand Node
        private bool ExpandVisitor(Node n, object a, object b, object c)
        {
            n.IsExpanded = true;
            return true;
        }

        // Collapse Node
        private bool CollapseVisitor(Node n, object a, object b, object c)
        {
            n.IsExpanded = false;
            return true;
        }

        // Expand Tree
        public void ExpandTree()
        {
            // VisitDFS calls the visitor for the nodes of NodeManager. The three extra arguments
            // are null because both visitors ignore them.
            NodeManager.VisitDFS(ExpandVisitor, null, null, null);
        }

        // Collapse Tree
        public void CollapseTree()
        {
            NodeManager.VisitDFS(CollapseVisitor, null, null, null);
        }
	
        /// <summary>
        /// The one TreeViewItem currently marked through IsUnderDragCursor, or null.
        /// SetItemUnderDragCursor resets the old item before replacing it, which keeps at most one
        /// item marked.
        /// </summary>
        TreeViewItem m_itemUnderDragCursor = null;

        private TreeViewItem GetItemUnderDragCursor()
        {
            return m_itemUnderDragCursor;
        }

        // drag cursor state: 0 = none, 1 = top half, 2 = bottom half
        private void SetItemUnderDragCursor(TreeViewItem tvi, bool topHalf)
        {
            // If the cursor stays on the same item, only its half is updated, with no
            // clear-then-set in between. For example, moving from A's top half to B's bottom half
            // sets A to 0 and then B to 2. Passing null clears the current item and forgets it,
            // and topHalf is then ignored.
            if (m_itemUnderDragCursor == tvi && tvi != null)
            {
                ListViewItemDragState.SetIsUnderDragCursor(m_itemUnderDragCursor, topHalf ? 1 : 2);
                return;
            }

            if (m_itemUnderDragCursor != null)
                ListViewItemDragState.SetIsUnderDragCursor(m_itemUnderDragCursor, 0);

            m_itemUnderDragCursor = tvi;

            if (m_itemUnderDragCursor != null)
                ListViewItemDragState.SetIsUnderDragCursor(m_itemUnderDragCursor, topHalf ? 1 : 2);
        }
		
		public delegate bool ConfirmDeleteKey();

        /// <summary>
        /// Function that allows users to override pressing the delete key
        /// </summary>
        public ConfirmDeleteKey ConfirmDeleteKeyFunction { get; set; }

        /// <summary>
        /// Runs in the preview phase, so it sees keys before the TreeView's own handling. Every key
        /// that sets doit is marked handled at the end, so the built-in navigation doesn't act on
        /// it too. Home and End never set doit and stay unhandled.
        /// </summary>
        private void HandlePreviewKeyDown(object sender, KeyEventArgs e)
        {
            Boolean doit = false;

            if (e.Key == Key.A && CtrlPressed)
            {
                doit = true;
                NodeManager.SelectAll();
            }
            else if (e.Key == Key.Delete)
            {
                doit = true;
                bool confirmed = true;
                // Without a confirm function, Delete always removes the selection. When the
                // function returns false, nothing is removed and OnDeleteKeyPressed is raised with
                // the collection instead.
                if (ConfirmDeleteKeyFunction != null)
                {
                    confirmed = ConfirmDeleteKeyFunction();
                }
                if (confirmed)
                {
                    NodeManager.RemoveSelectedNodes();
                }
                else
                {
                    var deleteArgs =
                        new DeleteKeyEventArgs(NodeManager);
                    NodeManager.OnDeleteKeyPressed(deleteArgs);
                }
            }
            else if (e.Key == Key.Up && UpDownNavigation == true)
            {
                doit = true;
                Node nl = NodeManager.ActiveNode;
                if (nl != null)
                {
                    // Moving onto NodeManager.Root is refused. isKey is true, so SelectWorkflow
                    // applies the Ctrl/Shift rules but never starts a drag from the keyboard.
                    Node n = NodeManager.PreviousDFSNode(nl, true);
                    if (n != null && n != NodeManager.Root)
                    {
                        SelectWorkflow(n, true);
                    }
                }
            }
            else if (e.Key == Key.Down && UpDownNavigation == true)
            {
                doit = true;
                Node nl = NodeManager.ActiveNode;
                if (nl != null)
                {
                    Node n = NodeManager.NextDFSNode(nl, true);
                    if (n != null)
                    {
                        SelectWorkflow(n, true);
                    }
                }
            }
            else if (e.Key == Key.Space)
            {
                doit = true;
                // The new checked state is the inverse of the active node's and is applied to the
                // whole selection. Nothing is changed when ActiveNode is null.
                if (NodeManager.ActiveNode != null)
                {
                    Boolean setC = !NodeManager.ActiveNode.IsChecked;
                    foreach (var n in NodeManager.GetSelectionSet())
                    {
                        n.IsChecked = setC;
                    }
                }
            }
            else if (e.Key == Key.Left && UpDownNavigation == true)
            {
                doit = true;
                // Left and Right only collapse or expand the active node, and only when it is a
                // folder. They never move the selection.
                if (NodeManager.ActiveNode != null && NodeManager.ActiveNode.IsFolder)
                {
                    NodeManager.ActiveNode.IsExpanded = false;
                }
            }
            else if (e.Key == Key.Right && UpDownNavigation == true)
            {
                doit = true;
                if (NodeManager.ActiveNode != null && NodeManager.ActiveNode.IsFolder)
                {
                    NodeManager.ActiveNode.IsExpanded = true;
                }
            }
            else if (e.Key == Key.Home)
            {
                var begin = NodeManager.First();
                if (begin != null)
                {
                    // With Shift, the loop walks backward in DFS order from ActiveNode, selecting
                    // each node until it reaches the first node. For example, with the third node
                    // active it selects the third and then the second, and the first is added
                    // after the loop. It does nothing when ActiveNode is null.
                    if (ShiftPressed)
                    {
                        for (var r = NodeManager.ActiveNode;
                             r != begin && r != null;
                             r = NodeManager.PreviousDFSNode(r, false))
                        {
                            NodeManager.SetSelection(r);
                        }
                    }
                    else
                    {
                        NodeManager.ClearSelection();
                    }
                    NodeManager.SetSelection(begin);
                    NodeManager.ActiveNode = begin;
                }
            }
            else if (e.Key == Key.End)
            {
                var end = NodeManager.Last(false);
                if (end != null)
                {
                    if (ShiftPressed)
                    {
                        // Mirror of Home: the loop walks forward from ActiveNode with NextDFSNode
                        // until it reaches the last node, selecting each one. The last node itself
                        // is added just after the loop.
                        for (var r = NodeManager.ActiveNode;
                             r != end && r != null;
                             r = NodeManager.NextDFSNode(r, false))
                        {
                            NodeManager.SetSelection(r);
                        }
                    }
                    else
                    {
                        NodeManager.ClearSelection();
                    }
                    NodeManager.SetSelection(end);
                    NodeManager.ActiveNode = end;
                }
            }

            if (doit)
            {
                InvalidateVisual();
                e.Handled = true;
            }
        }

        private void InitializeBackgroundWorker()
        {
            backgroundWorkerNodesDropped = new BackgroundWorker();
            backgroundWorkerNodesDropped.WorkerReportsProgress = false;
            backgroundWorkerNodesDropped.WorkerSupportsCancellation = false;
            backgroundWorkerNodesDropped.DoWork += 
                backgroundWorkerNodesDropped_DoWork;
            backgroundWorkerNodesDropped.RunWorkerCompleted += 
                backgroundWorkerNodesDropped_RunWorkerCompleted;
        }
        public void backgroundWorkerNodesDropped_RunWorkerCompleted(
               object sender, RunWorkerCompletedEventArgs e)
        {
            // e.Result throws when DoWork failed, so it is read only when there is no error and no
            // cancellation. It holds the CollectionNodesDroppedEventArgs that HandleDrop passed to
            // RunWorkerAsync.
            if ((e.Error == null) && !e.Cancelled)
            {
                NodeManager.OnCollectionNodesDropped(
                    (CollectionNodesDroppedEventArgs)e.Result);
            }
        }
        public void backgroundWorkerNodesDropped_DoWork(object sender, DoWorkEventArgs e)
        {
            e.Result = e.Argument;
        }

        /// <summary>
        /// Hit-tests this control at a point given in its own coordinates. It returns the Node that
        /// is the DataContext of the first hit FrameworkElement holding one, or null when no such
        /// element is hit.
        /// </summary>
        Node GetItemAtLocation(Point location)
        {
            // The callback can only return a HitTestResultBehavior, so the found Node is passed
            // out through this mutable holder.
            NodeWrapper foundNode = new NodeWrapper();

            HitTestResultCallback myHitTestResult = new
             HitTestResultCallback(CurriedHitTest.Curry(GetItemAtLocationResult, foundNode).Invoke);

            VisualTreeHelper.HitTest(this,
                null,
                myHitTestResult,
                new PointHitTestParameters(location));

            return foundNode.Node;
        }

        // HitTest Callback
        private class NodeWrapper
        {
            public Node Node;
        }

        private HitTestResultBehavior GetItemAtLocationResult(HitTestResult result, NodeWrapper foundNode)
        {
            FrameworkElement fe = result.VisualHit as FrameworkElement;
            if (fe != null && fe.DataContext is Node)
            {
                foundNode.Node = fe.DataContext as Node;
                // Stop ends the hit-test walk at the first element carrying a Node, so the wrapper
                // is assigned at most once.
                return HitTestResultBehavior.Stop;
            }
            else
            {
                return HitTestResultBehavior.Continue;
            }
        }

        private static class CurriedHitTest
        {
            /// <summary>
            /// Binds the wrapper as the second argument, so the two-argument result method fits
            /// HitTestResultCallback's single-argument signature.
            /// </summary>
            public static Func<HitTestResult, HitTestResultBehavior> Curry(
                Func<HitTestResult, NodeWrapper, HitTestResultBehavior> cb, NodeWrapper param)
            {
                return (d) => { return cb(d, param); };
            }
        }

        // Return true if the mouse is over the element; false otherwise
        private bool GetRelativeHitArea(Point loc1, out bool topHalf)
        {
            // Probes the point, then a point lower by half the height of the element hit first.
            // Both probes hitting the same element counts as the top half. Example: an element 20
            // high hit at y=105 gives a second probe at y=115; if that probe lands on the same
            // element, topHalf is true. Any early return leaves topHalf true.
            topHalf = true;
            HitTestResult hr = VisualTreeHelper.HitTest(this, loc1);
            if (hr == null) return false;
            if (!(hr.VisualHit is FrameworkElement)) return false;

            var o1 = hr.VisualHit as FrameworkElement;

            Point loc2 = new Point(loc1.X, loc1.Y +
                (o1.ActualHeight / 2.0));
            HitTestResult hr2 = VisualTreeHelper.HitTest(this, loc2);
            if (hr2 == null) return false;
            if (!(hr2.VisualHit is FrameworkElement)) return false;

            var o2 = hr2.VisualHit as FrameworkElement;

            if (o1 == o2) topHalf = true;
            else topHalf = false;

            return true;
        }

        private void HandleDrop(object sender, DragEventArgs e)
        {
            // The drag highlight is cleared before anything else, so it is also gone when the drop
            // is ignored further down.
            SetItemUnderDragCursor(null, false);

            Point dropLocation = MouseUtilities.GetMousePosition(this);

            // get the target item
            Node target = GetItemAtLocation(dropLocation);
            DataObject data = e.Data as DataObject;

            bool topHalf;
            GetRelativeHitArea(dropLocation, out topHalf);

            // A file drop hands the file list, the target node (which may be null) and the half to
            // the background worker. The event is raised once the worker completes.
            if (data.ContainsFileDropList())
            {
                NodeManager.ActiveNode = target;
                StringCollection sc = data.GetFileDropList();
                CollectionNodesDroppedEventArgs eArgs =
                    new CollectionNodesDroppedEventArgs(
                    sc, target, topHalf);
                backgroundWorkerNodesDropped.RunWorkerAsync(eArgs);
            }
            else
            {
                /* col drop */
                if (target == null ||
                    target.MyIsMultiSelected) return;
                Int32 numImages, numFolders;
                List<Node> nodesSelected = NodeManager.BuildSelectionList(
                    out numImages, out numFolders);

                // These treat a selection list where numImages and numFolders are both positive, or
                // both zero, as invalid.
                if (numImages > 0 && numFolders > 0) throw new InvalidOperationException();
                if (numImages == 0 && numFolders == 0) throw new InvalidOperationException();

                NodeManager.MoveNodes(nodesSelected, target, topHalf);

                // The moved nodes are selected again after MoveNodes, so the selection follows
                // them to their new place.
                foreach (Node n in nodesSelected)
                {
                    n.MyIsMultiSelected = true;
                }
                // Read by SelectWorkflow after DoDragDrop returns; true tells it to keep the
                // multi-selection.
                DidDrop = true;
            }
        }
        private void HandleSelectedItemChanged(object sender,
            RoutedPropertyChangedEventArgs<object> e)
        {
            // The TreeView's built-in selection is undone here by resetting the Node's IsSelected.
            // Selection in this class goes through NodeManager.
            Node n = e.NewValue as Node;
            if (n == null) 
                return;
            n.IsSelected = false;
        }

        public void ScrollToNode(Node n)
        {
            TreeViewItem item = FindContainerForItem(n);
            if (item != null)
                item.BringIntoView();
        }

        // find expanded TreeViewItem ancestors, then move down the tree
        private TreeViewItem FindContainerForItem(Node n)
        {
            // Climbs from n through its parents, recording each one, until the TreeView's own
            // generator returns a container. It then walks back down using each container's
            // generator. Example: C in B in top-level A gives ancestors [C, B, A]; A's container
            // yields B's, and B's yields C's. The result is null if any level has no generated
            // container.
            TreeViewItem ret = null;
            Node current = n;
            List<Node> ancestors = new List<Node>();
            while (ret == null && current != null)
            {
                ancestors.Add(current);
                ret = ItemContainerGenerator.ContainerFromItem(current)
                    as TreeViewItem;
                current = current.Parent;
            }

            for (int i = ancestors.Count - 2; i >= 0 && ret != null; i--)
            {
                ret = ret.ItemContainerGenerator.ContainerFromItem(
                    ancestors[i]) as TreeViewItem;
            }
            return ret;
        }

        private void HandleChecking(object sender, RoutedEventArgs e)
        {
            Node n = e.Source as Node;
            if (n != null)
            {
                n.IsChecked = true;
            }
        }
        /// <summary>
        /// These throw if Root is null, or if the root is multi-selected.
        /// </summary>
        private void HandlePreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (NodeManager.Root == null)
                throw new ArgumentNullException();
            if (NodeManager.Root.MyIsMultiSelected)
                throw new ArgumentNullException();


            // was this a click on the area to the right of the list 
            // of TreeViewItems, in the grid? If so, clear everything.
            if (e.OriginalSource.GetType() == typeof(Grid))
            {
                NodeManager.ActiveNode = null;
                NodeManager.ClearSelection(true);
                return;
            }
            else if (e.OriginalSource.GetType() != typeof(TextBlock))
            {
                return;
            }

            Point clickLocation = MouseUtilities.GetMousePosition(this);
            Node target = GetItemAtLocation(clickLocation);
            if (target == null) return; // ListBoxItem over background

            // May start a drag and block here until the drop finishes.
            SelectWorkflow(target);
            // if this is true, the ItemContainerGenerator won't do
            // the item selection thing
            e.Handled = false;
        }
        private void HandleMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }
        private void HandlePreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            Point clickLocation = MouseUtilities.GetMousePosition(this);
            Node target = GetItemAtLocation(clickLocation);
            
            if (target == null) return; // ListBoxItem over background
            // Right-clicking a node that is already selected keeps the whole selection and only
            // moves ActiveNode. Right-clicking an unselected node replaces the selection with that
            // node.
            if (target.MyIsMultiSelected)
            {
                NodeManager.ActiveNode = target;
            }
            else
            {
                NodeManager.ClearSelection(false);
                NodeManager.SetSelection(target);
                NodeManager.ActiveNode = target;
            }
            // if this is true, the ItemContainerGenerator won't do
            // the item selection thing
            e.Handled = false;
        }

        /// <summary>
        /// Set to false before DoDragDrop and to true by HandleDrop while that call is still
        /// running.
        /// </summary>
        private Boolean DidDrop
        { get; set; }

        /// <summary>
        /// On a selected node, Ctrl unselects it and Shift rebuilds the selection from ActiveNode
        /// (or the target, when there is none) to the target. A plain click on a selected node
        /// keeps the selection only for the drag it starts, and only if that drag ends in a drop;
        /// otherwise the selection collapses to the target. On an unselected node, Ctrl adds it,
        /// Shift extends the selection without clearing, and a plain click selects only the target
        /// and may start a drag.
        /// </summary>
        private void SelectWorkflow(Node target, Boolean isKey = false)
        {
            var wasMultiSelected = target.MyIsMultiSelected;
            if (wasMultiSelected)
            {
                if (CtrlPressed)
                {
                    NodeManager.UnsetSelection(target);
                    NodeManager.ActiveNode = target;
                }
                else if (ShiftPressed)
                {
                    NodeManager.ClearSelection();
                    NodeManager.SetSelection(NodeManager.ActiveNode ?? target, target);
                    NodeManager.ActiveNode = target;
                }
                else
                {
                    NodeManager.ActiveNode = target;
                    // validity check so multiselect node can be unselected
                    // if one of the selected nodes can't be dragged
                    if (NodeManager.IsValidDragAndDrop(target) &&  
                        !isKey)
                    {
                        DidDrop = false;
                        DragDrop.DoDragDrop(this, this, DragDropEffects.Move);
                        if (!DidDrop)
                        {
                            NodeManager.ClearSelection(false);
                        }
                    }
                    else 
                    {
                        NodeManager.ClearSelection(false);
                    }
                    NodeManager.SetSelection(target);
                }
            }
            else
            {
                if (CtrlPressed)
                {
                    NodeManager.SetSelection(target);
                    NodeManager.ActiveNode = target;
                }
                else if (ShiftPressed)
                {
                    NodeManager.SetSelection(NodeManager.ActiveNode ?? target, target);
                    NodeManager.ActiveNode = target;
                }
                else
                {
                    NodeManager.ClearSelection(false);
                    NodeManager.SetSelection(target);
                    NodeManager.ActiveNode = target;
                    if (NodeManager.IsValidDragAndDrop(target) &&  
                        !isKey)
                    {
                        DragDrop.DoDragDrop(this, this, DragDropEffects.Move);
                    }
                }
            }
            // Whatever branch was taken, the target is scrolled into view afterwards.
            ScrollToNode(target);
        }
        /// <summary>
        /// Reads the live keyboard state when called, not the state stored with the triggering
        /// event.
        /// </summary>
        private Boolean CtrlPressed
        {
            get
            {
                return Keyboard.IsKeyDown(Key.RightCtrl) ||
                    Keyboard.IsKeyDown(Key.LeftCtrl);
            }
        }
        private Boolean ShiftPressed
        {
            get
            {
                return Keyboard.IsKeyDown(Key.RightShift) ||
                    Keyboard.IsKeyDown(Key.LeftShift);
            }
        }
        private delegate Point GetPositionDelegate(IInputElement element);

        ScrollViewer m_scrollViewer = null;
        ScrollViewer ScrollViewer
        {
            get
            {
                // Looked up lazily as the first child of the template's first visual child, and
                // cached once found. It stays null, and is retried on the next access, until the
                // template provides a ScrollViewer at that position.
                if (m_scrollViewer == null)
                {
                    DependencyObject obj = VisualTreeHelper.GetChild(this, 0);
                    if (obj != null)
                    {
                        m_scrollViewer = VisualTreeHelper.GetChild(obj, 0) as ScrollViewer;
                    }
                }
                return m_scrollViewer;
            }
        }

        private void ScrollIfNeeded(Point mouseLocation)
        {
            if (ScrollViewer == null) return;
            // Fast step: 3 plus 0.5% of the scrollable height. Example: with ScrollableHeight
            // 2000, c = 13. With a viewport of 400, y below 10 scrolls up 13, 10–25 up 3, 25–375
            // nothing, 375–390 down 3, 390–400 down 13, and positions outside 0–400 do nothing.
            double c = 3.0 + ScrollViewer.ScrollableHeight * 0.005;

            Double dy = 0.0;
            var my = mouseLocation.Y;
            var vh = ScrollViewer.ViewportHeight;
            var fastBand = 10;
            var slowBand = 25;
            var bottomSlowStart = vh - slowBand;
            var bottomFastStart = vh - fastBand;
            if (my < 0.0)
            {
                return;
            }
            if (my < fastBand)
            {
                dy = -c;
            }
            else if (my < slowBand)
            {
                dy = -3.0;
            }
            else if (my < bottomSlowStart)
            {
                return;
            }
            else if (my < bottomFastStart)
            {
                dy = 3.0;
            }
            else if (my <= vh)
            {
                dy = c;
            }
            else if (my > vh)
            {
                return;
            }

            if (dy == 0.0) return;

            // dy was a step until here. Adding the current offset turns it into the target offset,
            // which is then clamped to 0..ScrollableHeight.
            dy += ScrollViewer.VerticalOffset;
            if (dy < 0.0) dy = 0.0;
            else if (dy > ScrollViewer.ScrollableHeight)dy = ScrollViewer.ScrollableHeight;
            ScrollViewer.ScrollToVerticalOffset(dy);
        }

        void HandleDragOverScrolling(object sender, DragEventArgs e)
        {
            Point mouseLocation =
                e.GetPosition(this);
            // Scrolls by one step per DragOver event whenever the cursor is in a band near the top
            // or bottom edge.
            ScrollIfNeeded(mouseLocation);

        }

        

        void HandleDragLeaveForHover(object sender, DragEventArgs e)
        {
            Point mouseLocation = MouseUtilities.GetMousePosition(this);
            Node hoveredNode = GetItemAtLocation(mouseLocation);
            // Entering or leaving the control resets the hover counter of the node under the
            // cursor, so expansion restarts from zero.
            if (hoveredNode != null) hoveredNode.HoverTimer = 0;

            bool topHalf;
            GetRelativeHitArea(mouseLocation, out topHalf);

            // The marked item is the TreeViewItem that contains the event's original source. The
            // result is null when there is none, which clears the mark.
            SetItemUnderDragCursor(WPFUtil.FindAncestor<TreeViewItem>((DependencyObject)e.OriginalSource), topHalf);
        }

        void HandleDragEnterForHover(object sender, DragEventArgs e)
        {

            Point mouseLocation = MouseUtilities.GetMousePosition(this);
            Node hoveredNode = GetItemAtLocation(mouseLocation);
            if( hoveredNode != null ) hoveredNode.HoverTimer = 0;

            bool topHalf;
            GetRelativeHitArea(mouseLocation, out topHalf);

            SetItemUnderDragCursor(WPFUtil.FindAncestor<TreeViewItem>((DependencyObject)e.OriginalSource), topHalf);
        }

        private void HandleDragOverForHover(object sender, DragEventArgs e)
        {
            Point mouseLocation = MouseUtilities.GetMousePosition(this);
            Node hoveredNode = GetItemAtLocation(mouseLocation);
            if (hoveredNode != null)
                if (++hoveredNode.HoverTimer == 30)
                    hoveredNode.IsExpanded = true;

            bool topHalf;
            GetRelativeHitArea(mouseLocation, out topHalf);
            SetItemUnderDragCursor(WPFUtil.FindAncestor<TreeViewItem>((DependencyObject)e.OriginalSource), topHalf);
        }

        public bool HighlightHovered
        {
            get
            {
                return m_highlightHovered;
            }
            set
            {
                m_highlightHovered = value;
                // Turning highlighting off clears HoveredNode at once, so no stale hover remains.
                if (!m_highlightHovered)
                {
                    NodeManager.HoveredNode = null;
                }
            }
        }

        private bool m_highlightHovered;

        private void HandleMouseMove(object sender, MouseEventArgs e)
        {
            if (HighlightHovered == true)
            {
                // HoveredNode follows the node under the mouse and becomes null over empty space.
                // Nothing happens while highlighting is off.
                Point dropLocation = e.GetPosition(this);
                Node n = this.GetItemAtLocation(dropLocation);
                if (n != null)
                {
                    NodeManager.HoveredNode = n;
                }
                else
                {
                    NodeManager.HoveredNode = null;
                }
            }
        }

        private void HandleMouseLeave(object sender, MouseEventArgs e)
        {
            if (HighlightHovered == true)
            {
                NodeManager.HoveredNode = null;
            }
        }
    }
}

/*
 * Holds the top-level nodes of a tree and performs its structural work: adding, removing and
 * moving nodes, stepping through display order, and multiselection. Nodes hang below Root, and
 * each node's Children wrapper exposes an inner Unsafe collection that these methods edit
 * directly. Every notification, whether produced here or relayed from the events of nodes added
 * through AddNode, is passed to the Safe wrapper, so Safe must be assigned before any mutating
 * call. Selection is held both as each node's MyIsMultiSelected flag and as SelectedNodeSet, and
 * the selection methods update the two together. Batch removals set m_removingMultipleNodes so
 * that RemoveNode holds back its per-node selection event and the batch sends a single one at the
 * end.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;


namespace TelveLix.TreeControl
{
    public class UnsafeNodeCollection : ObservableCollection<Node>
    {
        // This set is our internal representation of the selected nodes in the tree.
        // It also provides an efficient way for us to only visit the multiselected nodes
        // rather than always visiting all nodes.
        private HashSet<Node> SelectedNodeSet;

        /// <summary>
        /// Starts with no active node, an empty selection and AddToTop true; Safe is not set here.
        /// </summary>
        public UnsafeNodeCollection(Node root)
        {
            Root = root;
            m_activeNode = null;
            AddToTop = true;
            SelectedNodeSet = new HashSet<Node>();
            m_removingMultipleNodes = false;
        }

        /// <summary>
        /// Receives every event this class produces; nothing here checks it for null, so it must be
        /// assigned before nodes are added, removed, moved or selected.
        /// </summary>
        public NodeCollection Safe { get; set; }

        /// <summary>
        /// Visits each top-level node and its subtree in preorder, passing a, b and c unchanged to
        /// the visitor; the first false from any visitor call aborts the whole walk and is
        /// returned.
        /// </summary>
        public bool VisitDFS(NodeCollection.VisitationDelegate visitor, object a, object b, object c)
        {
            foreach (Node node in this)
            {
                bool continueVisit = VisitDFSNode(node, visitor, a, b, c);
                if (!continueVisit)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// The node is visited before its children, and a false from anywhere below propagates back
        /// up through node.Children.VisitDFS.
        /// </summary>
        private bool VisitDFSNode(Node node, NodeCollection.VisitationDelegate visitor, object a, object b, object c)
        {
            bool continueVisit = visitor(node, a, b, c);
            if (!continueVisit)
                return false;
            return node.Children.VisitDFS(visitor, a, b, c);
        }

        /// <summary>
        /// This handler and the ones below are attached to each node added by AddNode, and they
        /// relay that node's events to Safe unchanged.
        /// </summary>
        private void HandleCheckedNodeChanged(object sender, CheckedNodeChangedEventArgs e)
        {
            Safe.OnCheckedNodeChanged(e);
        }

        private void HandleActiveNodeChanged(object sender, ActiveNodeChangedEventArgs e)
        {
            Safe.OnActiveNodeChanged(e);
        }

        private void HandleMultiselectedNodeChanged(object sender, MultiselectedNodeChangedEventArgs e)
        {
            Safe.OnMultiselectedNodeChanged(e);
        }

        private void HandleCollectionNodeAdded(object sender, CollectionNodeAddedEventArgs e)
        {
            Safe.OnCollectionNodeAdded(e);
        }

        private void HandleCollectionNodeRemoved(object sender, CollectionNodeRemovedEventArgs e)
        {
            Safe.OnCollectionNodeRemoved(e);
        }

        private void HandleCollectionPendingNodeRemoval(object sender, CollectionPendingNodeRemovalEventArgs e)
        {
            Safe.OnCollectionPendingNodeRemoval(e);
        }

        private void HandleCollectionNodesMoved(object sender, CollectionNodesMovedEventArgs e)
        {
            Safe.OnCollectionNodesMoved(e);
        }

        /// <summary>
        /// Called from within this class, not subscribed to a node, to report selection changes to
        /// Safe.
        /// </summary>
        private void OnTreeSelectionChanged(TreeSelectionChangedEventArgs e)
        {
            Safe.OnTreeSelectionChanged(e);
        }

        private void HandleCollectionNodeException(object sender, CollectionNodeExceptionThrownEventArgs e)
        {
            Safe.OnCollectionNodeException(e);
        }

        #region Root Property

        /// <summary>
        /// ActiveNode, HoveredNode and RemoveNode climb Parent links from this node to find the
        /// topmost ancestor.
        /// </summary>
        public Node Root { get; private set; }

        #endregion

        #region RemoveSelection

        private bool MarkSelectedNodesForRemovalVisitor(Node n, object a, object b, object c)
        {
            if (n.MyIsMultiSelected)
            {
                n.MarkedForRemoval = true;
            }
            return true;
        }

        /// <summary>
        /// True while a batch removal runs; RemoveNode then skips its own selection-changed event
        /// so that the batch can send one.
        /// </summary>
        private bool m_removingMultipleNodes;

        /// <summary>
        /// Asks the wrapper about each selected node, removes the confirmed ones, then raises one
        /// selection-changed event when any node was selected.
        /// </summary>
        public void RemoveSelectedNodes()
        {
            // Set a flag which will prevent the removal of multiple nodes from triggering multiple
            // unnecessary selection changed events.
            m_removingMultipleNodes = (SelectedNodeSet.Count > 0);

            // Only nodes in the set get MarkedForRemoval assigned, and the value is read after the
            // handlers run, so a handler that sets ConfirmRemove to false keeps that node in the
            // tree.
            foreach (Node n in SelectedNodeSet)
            {
                // Check with the user to confirm removal of each selected node.
                // Using the CollectionPendingNodeRemoval event in this way allows the user to reject
                // removal of particular nodes if desired.
                var e = new CollectionPendingNodeRemovalEventArgs(n, true);
                Safe.OnCollectionPendingNodeRemoval(e);
                n.MarkedForRemoval = e.ConfirmRemove;
            }
            // Scans the tree from this level down and removes every node whose flag is true, at
            // any depth.
            RemoveMarkedNodes(this);
            if (m_removingMultipleNodes)
            {
                OnTreeSelectionChanged(new TreeSelectionChangedEventArgs(this));
            }
            m_removingMultipleNodes = false;
        }

        private bool MarkAllNodesForRemovalVisitor(Node n, object a, object b, object c)
        {
            n.MarkedForRemoval = true;
            return true;
        }

        /// <summary>
        /// Marks every node at every depth, then removes them. With one top-level node the flag
        /// stays false, so that node's RemoveNode sends the selection event itself; with two or
        /// more, one event follows the loop.
        /// </summary>
        public void RemoveAllNodes()
        {
            // Set a flag which will prevent the removal of multiple nodes from triggering multiple
            // unnecessary selection changed events.
            m_removingMultipleNodes = (this.Count > 1);

            VisitDFS(MarkAllNodesForRemovalVisitor, null, null, null);
            RemoveMarkedNodes(this);
            if (m_removingMultipleNodes)
            {
                OnTreeSelectionChanged(new TreeSelectionChangedEventArgs(this));
            }
            m_removingMultipleNodes = false;
        }

        /// <summary>
        /// Saves the caller's batch flag, turns it on when this level holds two or more nodes, and
        /// restores it at the end so that a nested call cannot clear an outer batch.
        /// </summary>
        private void RemoveMarkedNodes(UnsafeNodeCollection collection)
        {
            bool removed = false;
            var oldRemovingMultipleNodes = m_removingMultipleNodes;
            if (collection.Count > 1)
            {
                // While removing top-level nodes, set a flag to prevent a cascade of individual
                // selection-changed events from being sent when each node is removed.
                m_removingMultipleNodes = true;
            }
            // After any removal the scan restarts at index 0 because the list has shifted.
            // Example: [A, B] with both marked removes A, restarts, finds B at index 0 and removes
            // it, restarts, then exits on an empty pass.
            do
            {
                removed = false;
                for (int i = 0; i < collection.Count; i++)
                {
                    var node = collection[i];
                    if (node.Children.Count > 0)
                    {
                        // Cleans the child level first so that marked nodes at any depth are
                        // found.
                        RemoveMarkedNodes(node.Children.Unsafe);
                    }
                    if (node.MarkedForRemoval == true)
                    {
                        RemoveNode(node);
                        removed = true;
                        break;
                    }
                }
            } while (removed == true);
            m_removingMultipleNodes = oldRemovingMultipleNodes;
        }
        #endregion

        #region DFS Working

        /// <summary>
        /// a is the output list, and b and c are the range ends, already ordered so that p comes
        /// first. Nodes numbered within [p, q] are collected, and the first node numbered past q
        /// stops the walk, since nothing later in preorder can fall in the range.
        /// </summary>
        private bool BuildListVisitor(Node n, object a, object b, object c)
        {
            var list = a as List<Node>;
            var p = b as Node;
            var q = c as Node;
            if (n.DFSNumber >= p.DFSNumber && n.DFSNumber <= q.DFSNumber)
            {
                list.Add(n);
            }
            // When the current node is beyond Q, then tell the visiting recursion to stop visiting & abort.
            if (n.DFSNumber > q.DFSNumber)
                return false;
            return true;
        }

        /// <summary>
        /// Renumbers first so that DFSNumber matches the current preorder, then swaps the ends if
        /// needed. Example: A(0) holding A1(1) and A2(2), then B(3); BuildList(B, A1) swaps to
        /// A1..B and returns A1, A2, B. Collapsed subtrees are included because the walk ignores
        /// IsExpanded.
        /// </summary>
        public List<Node> BuildList(Node p, Node q)
        {
            BuildIndexPositions();
            var t = default(Node);
            if (p.DFSNumber > q.DFSNumber)
            {
                t = p;
                p = q;
                q = t;
            }
            var list = new List<Node>();
            VisitDFS(BuildListVisitor, list, p, q);
            return list;
        }

        /// <summary>
        /// Numbers this collection's nodes 0, 1, 2 and so on in preorder: a parent before its
        /// children, and each subtree before the next sibling.
        /// </summary>
        public void BuildIndexPositions()
        {
            int i = 0;
            foreach (var n in Items)
            {
                BuildIndexPositionsSub(n, ref i);
            }
        }

        // Make DFSNumbers monotonic - used for page load data which may not follow this specification.
        private void BuildIndexPositionsSub(Node node, ref int idx)
        {
            // idx is shared by reference across the recursion, so each node gets one more than the
            // last number used before it in preorder.
            node.DFSNumber = idx;
            idx++;
            foreach (Node n in node.Children)
            {
                BuildIndexPositionsSub(n, ref idx);
            }
        }
        #endregion

        #region Setup

        /// <summary>
        /// Returns null for a parentless node or a first child; otherwise returns the child just
        /// before it in the parent's inner collection.
        /// </summary>
        public Node PreviousSiblingNode(Node node)
        {
            if (node == null)
                throw new ArgumentNullException("node");
            var parent = node.Parent;
            if (parent == null)
                return null;
            var index = parent.Children.Unsafe.IndexOf(node);
            if (index == 0)
                return null;
            return parent.Children.Unsafe[index - 1];
        }

        /// <summary>
        /// Mirror of PreviousSiblingNode: returns null for a parentless node or a last child.
        /// </summary>
        public Node NextSiblingNode(Node node)
        {
            if (node == null)
                throw new ArgumentNullException("node");
            var parent = node.Parent;
            if (parent == null)
                return null;
            var index = parent.Children.Unsafe.IndexOf(node);
            if (index == parent.Children.Unsafe.Count - 1)
                return null;
            return parent.Children.Unsafe[index + 1];
        }

        /// <summary>
        /// Steps back one place in display order. A previous sibling with no children, or a
        /// collapsed folder when skipCollapsed is on, is returned itself; otherwise its last direct
        /// child is returned. With no previous sibling the parent is returned, which can be null.
        /// </summary>
        public Node PreviousDFSNode(Node node, bool skipCollapsed = true)
        {
            if (node == null)
                throw new ArgumentNullException("node");
            // look back at our siblings
            var siblingResult = PreviousSiblingNode(node);
            if (siblingResult != null)
            {
                if (siblingResult.Children.Unsafe.Count == 0 || (skipCollapsed && (siblingResult.IsFolder == true) && (siblingResult.IsExpanded == false)))
                {
                    // a sibling with no children/collapsed - that's the nearest DFS node in preorder
                    return siblingResult;
                }
                else
                {
                    return siblingResult.Children.Unsafe[siblingResult.Children.Unsafe.Count - 1];
                }
            }
            // no sibling, go back to parent
            return node.Parent;
        }

        /// <summary>
        /// Steps forward. It returns the first child when the node has children and is not a
        /// folder, is expanded, or skipCollapsed is off; otherwise the next sibling; otherwise the
        /// parent's next sibling. The climb goes up only one level, so null comes back when the
        /// parent is itself a last child.
        /// </summary>
        public Node NextDFSNode(Node node, bool skipCollapsed = true)
        {
            if (node == null)
                throw new ArgumentNullException("node");
            // look forward for our children
            if (node.Children.Unsafe.Count > 0)
            {
                if ((skipCollapsed == false) || ((node.IsFolder == false) || (node.IsExpanded == true)))
                {
                    return node.Children.Unsafe[0];
                }
            }
            // look forward at our siblings
            var siblingResult = NextSiblingNode(node);
            if (siblingResult != null)
            {
                return siblingResult;
            }
            // no node forward, go back to parent
            var parentResult = node.Parent;
            if (parentResult == null)
                return null;
            return NextSiblingNode(parentResult);
        }

        #endregion

        #region Activation

        /// <summary>
        /// Never reads as null: an unset active node resolves to the topmost ancestor of Root. The
        /// setter clears MyIsActive on the previous node before flagging the new one, and assigning
        /// null selects the topmost ancestor.
        /// </summary>
        public Node ActiveNode
        {
            get {
                if (m_activeNode == null)
                {
                    // There is no activeNode. Go to the root.
                    var root = Root;
                    while (root.Parent != null)
                    {
                        root = root.Parent;
                    }
                    return root;
                }
                return m_activeNode;
            }
            set
            {
                if (m_activeNode != null)
                    m_activeNode.MyIsActive = false;
                if (value != null)
                    m_activeNode = value;
                else
                {
                    // activeNode cannot be null - assign it to the root
                    var root = Root;
                    while (root.Parent != null)
                    {
                        root = root.Parent;
                    }
                    m_activeNode = root;
                }
                m_activeNode.MyIsActive = true;
            }
        }
        private Node m_activeNode;


        /// <summary>
        /// Follows the same scheme as ActiveNode, using MyIsHovered and its own field.
        /// </summary>
        public Node HoveredNode
        {
            get
            {
                if (m_hoveredNode == null)
                {
                    // There is no hoveredNode. Go to the root.
                    var root = Root;
                    while (root.Parent != null)
                    {
                        root = root.Parent;
                    }
                    return root;
                }
                return m_hoveredNode;
            }
            set
            {
                if (m_hoveredNode != null)
                    m_hoveredNode.MyIsHovered = false;
                if (value != null)
                    m_hoveredNode = value;
                else
                {
                    // hoveredNode cannot be null - assign it to the root
                    var root = Root;
                    while (root.Parent != null)
                    {
                        root = root.Parent;
                    }
                    m_hoveredNode = root;
                }
                m_hoveredNode.MyIsHovered = true;
            }
        }
        private Node m_hoveredNode;


        #endregion

        #region Editability
        #endregion

        #region Add/Remove/Move

        /// <summary>
        /// Placement used by AddNode(Node): true inserts before the target or at the start of a
        /// folder, and false appends.
        /// </summary>
        public bool AddToTop { get; set; }

        public bool AddNode(Node newNode)
        {
            return AddNode(newNode, AddToTop);
        }

        /// <summary>
        /// Places newNode relative to ActiveNode. A folder added while a non-root node is active
        /// goes beside the nearest folder at or above that node. With a folder Root active, a
        /// folder goes into Root, and an image goes to Root's first child instead; it fails with
        /// false when Root is empty. An image goes beside an active image or into an active folder.
        /// </summary>
        public bool AddNode(Node newNode, bool topHalf)
        {
            var targetNode = default(Node);
            var folderTargetNode = default(Node);
            targetNode = ActiveNode;
            if (targetNode == null) {throw new ArgumentNullException();}

            if (newNode.IsFolder == true)
            {
                if (targetNode != Root)
                {
                    folderTargetNode = targetNode;
                    // The climb starts at the target itself, so an active folder is its own folder
                    // target; a folder must exist somewhere on the path up.
                    while (folderTargetNode.IsFolder == false)
                    {
                        folderTargetNode = folderTargetNode.Parent;
                    }
                    // Resetting the target to Root skips the image branch below, when Root is a
                    // folder, and leads to the folder-beside-folder branch.
                    ActiveNode = Root;
                    targetNode = ActiveNode;
                }
            }
            else
            {
                if (targetNode.IsFolder == true && targetNode == Root)
                {
                    if (Root.Children.Count > 0)
                    {
                        targetNode = Root.Children.Unsafe[0];
                        ActiveNode = targetNode;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            if (targetNode.IsFolder == false)
            {
                var parentNode = targetNode.Parent;
                if (parentNode != null)
                {
                    if (topHalf)
                    {
                        var idx = parentNode.Children.Unsafe.IndexOf(targetNode);
                        parentNode.Children.Unsafe.Insert(idx, newNode);
                    }
                    else
                    {
                        parentNode.Children.Unsafe.Add(newNode);
                    }
                }
                newNode.Parent = parentNode;
            }
            else if (newNode.IsFolder == true && folderTargetNode != null)
            {
                if (topHalf)
                {
                    var idx = folderTargetNode.Parent.Children.Unsafe.IndexOf(folderTargetNode);
                    folderTargetNode.Parent.Children.Unsafe.Insert(idx, newNode);
                }
                else
                {
                    folderTargetNode.Parent.Children.Unsafe.Add(newNode);
                }
                newNode.Parent = folderTargetNode.Parent;
            }
            else
            {
                // Folder target: topHalf puts the new node first among its children, otherwise
                // last.
                if (topHalf)
                {
                    targetNode.Children.Unsafe.Insert(0, newNode);
                }
                else
                {
                    targetNode.Children.Unsafe.Add(newNode);
                }
                newNode.Parent = targetNode;
            }
            // The child collection is subscribed too, so additions, removals and moves inside the
            // new node also reach Safe.
            newNode.CheckedNodeChanged += HandleCheckedNodeChanged;
            newNode.ActiveNodeChanged += HandleActiveNodeChanged;
            newNode.MultiselectedNodeChanged += HandleMultiselectedNodeChanged;
            newNode.Children.CollectionNodeAdded += HandleCollectionNodeAdded;
            newNode.Children.CollectionNodeRemoved += HandleCollectionNodeRemoved;
            newNode.Children.CollectionPendingNodeRemoval += HandleCollectionPendingNodeRemoval;
            newNode.Children.CollectionNodesMoved += HandleCollectionNodesMoved;
            newNode.Children.CollectionNodeException += HandleCollectionNodeException;
            // A throwing added-handler rolls the insertion back. RemoveNode detaches the node,
            // raises a removed event and resets the active node to the topmost root; the message
            // is then reported and false is returned.
            try
            {
                Safe.OnCollectionNodeAdded(new CollectionNodeAddedEventArgs(newNode));
            }
            catch (Exception ex)
            {
                // The action taken by the event handler could not be successfully executed
                // (For instance, the image could not be added to the library.)  Therefore, the
                // newly added node should be removed.
                RemoveNode(newNode);
                Safe.OnCollectionNodeException(new CollectionNodeExceptionThrownEventArgs(ex.Message));
                return false;
            }
            // On success the new node becomes active and expanded, so the next AddNode lands
            // relative to it.
            ActiveNode = newNode;
            newNode.IsExpanded = true;
            return true;
        }

        /// <summary>
        /// Returns null when Root is missing or has no children.
        /// </summary>
        public Node First()
        {
            if (Root == null || Root.Children.Count == 0) return null;
            return Root.Children.Unsafe[0];
        }

        /// <summary>
        /// Follows the last child downward until it reaches a non-folder, a collapsed folder when
        /// skipCollapsed is on, or a node with no children. Example: Root &gt; F (expanded) &gt;
        /// [a, G (collapsed)] returns G; with skipCollapsed false it continues into G's last child,
        /// if G has one.
        /// </summary>
        public Node Last(bool skipCollapsed = true)
        {
            Node n, m;
            if (Root == null || Root.Children.Count == 0) return null;
            n = Root;
            do
            {
                m = n.Children.Unsafe[n.Children.Unsafe.Count - 1];
                n = m;
                if (!m.IsFolder || (skipCollapsed && !m.IsExpanded))
                {
                    // if not a folder, or a collapsed folder, stop digging
                    break;
                }
            }
            while (n.Children.Count > 0);
            return n;
        }

        public void RemoveNode(Node item)
        {
            RemoveNode(item, true);
        }

        /// <summary>
        /// Resets ActiveNode to the topmost root first. The item and all its descendants leave
        /// SelectedNodeSet, and the descendants are then removed one by one through the child
        /// collection's own RemoveNode, so deeper levels are cleared before their parents.
        /// </summary>
        public void RemoveNode(Node item, bool notify)
        {
            ActiveNode = null;
            item.MyIsMultiSelected = false;
            SelectedNodeSet.Remove(item);
            item.Children.VisitDFS(RemoveFromSelectionSetVisitor, null, null, null);
            while (item.Children.Count > 0)
            {
                var n = item.Children.Unsafe[0];
                item.Children.Unsafe.RemoveNode(n, true);
            }
            // This parent check runs only after the descendants are gone, so a parentless item
            // throws with its subtree already emptied.
            if (item.Parent == null) {throw new ArgumentNullException();}
            item.Parent.Children.Unsafe.Remove(item);
            if (notify)
            {
                Safe.OnCollectionNodeRemoved(new CollectionNodeRemovedEventArgs(item));
            }
            var root = Root;
            while (root.Parent != null)
            {
                root = root.Parent;
            }
            // The empty notice is checked against the topmost root and is sent even when notify is
            // false.
            if (root.Children.Count == 0)
            {
                Safe.OnCollectionEmpty(new CollectionEmptyEventArgs());
            }
            // Inside a batch the per-node selection event is skipped; the batch sends one when it
            // finishes.
            if (notify && !m_removingMultipleNodes)
            {
                OnTreeSelectionChanged(new TreeSelectionChangedEventArgs(this));
            }
        }

        /// <summary>
        /// Removes the node from the set only and leaves its MyIsMultiSelected flag as it is.
        /// </summary>
        private bool RemoveFromSelectionSetVisitor(Node n, object a, object b, object c)
        {
            SelectedNodeSet.Remove(n);
            return true;
        }

        /// <summary>
        /// Each move helper detaches the node before reading the target's index, so the index
        /// already reflects the removal. Example: in [A, B, T], moving A before T leaves [B, T],
        /// finds T at 1 and inserts there, giving [B, A, T].
        /// </summary>
        private void MoveFolderBeforeFolder(Node node, Node target)
        {
            node.Parent.Children.Unsafe.Remove(node);
            node.Parent = null;
            var idx = target.Parent.Children.Unsafe.IndexOf(target);
            target.Parent.Children.Unsafe.Insert(idx, node);
            node.Parent = target.Parent;
        }

        /// <summary>
        /// Inserting at idx + 1 puts the node directly after the target, ahead of anything moved
        /// there earlier.
        /// </summary>
        private void MoveFolderAfterFolder(Node node, Node target)
        {
            node.Parent.Children.Unsafe.Remove(node);
            node.Parent = null;
            var idx = target.Parent.Children.Unsafe.IndexOf(target);
            target.Parent.Children.Unsafe.Insert(idx + 1, node);
            node.Parent = target.Parent;
        }
        /// <summary>
        /// Appends the node as the folder's last child, wherever it was before.
        /// </summary>
        private void MoveImageToEndOfFolder(Node node, Node target)
        {
            node.Parent.Children.Unsafe.Remove(node);
            node.Parent = null;
            target.Children.Unsafe.Add(node);
            node.Parent = target;
        }

        private void MoveImageBeforeImage(Node node, Node target)
        {
            node.Parent.Children.Unsafe.Remove(node);
            node.Parent = null;
            var idx = target.Parent.Children.Unsafe.IndexOf(target);
            target.Parent.Children.Unsafe.Insert(idx, node);
            node.Parent = target.Parent;
        }

        private void MoveImageAfterImage(Node node, Node target)
        {
            node.Parent.Children.Unsafe.Remove(node);
            node.Parent = null;
            var idx = target.Parent.Children.Unsafe.IndexOf(target);
            target.Parent.Children.Unsafe.Insert(idx + 1, node);
            node.Parent = target.Parent;
        }

        /// <summary>
        /// Places nodes before the target by default.
        /// </summary>
        public bool MoveNodes(List<Node> nodesToMove, Node target)
        {
            return MoveNodes(nodesToMove, target, true);
        }

        /// <summary>
        /// Returns false when the target is among the nodes, when images and folders are mixed, or
        /// when folders are dropped on an image; an empty list returns true with no event. Folders
        /// go beside a folder target, images dropped on a folder are appended to it, and images
        /// dropped on an image go before or after it. The moved event is raised only after every
        /// node has moved.
        /// </summary>
        public bool MoveNodes(List<Node> nodesToMove, Node target, bool topHalf)
        {
            int imageCount, folderCount;
            foreach (var n in nodesToMove)
            {
                if (n == target)
                {
                    return false;
                }
            }
            imageCount = 0;
            folderCount = 0;
            foreach (var n in nodesToMove)
            {
                if (n.IsFolder == true)
                {
                    folderCount++;
                }
                else
                {
                    imageCount++;
                }
            }
            if (imageCount > 0 && folderCount > 0)
            {
                // invalid configuration - drop operation can only apply to images OR folders, not a mixture
                return false;
            }
            if (imageCount == 0 && folderCount == 0)
            {
                return true;
            }

            // process folders
            if (folderCount > 0)
            {
                if (target.IsFolder == false)
                    return false;
                // Each folder is placed directly before or after the target in turn. Before keeps
                // list order, while after puts each later folder ahead of the earlier ones: [X, Y]
                // after T gives T, Y, X.
                foreach (var n in nodesToMove)
                {
                    if (topHalf == true)
                    {
                        MoveFolderBeforeFolder(n, target);
                    }
                    else
                    {
                        MoveFolderAfterFolder(n, target);
                    }
                }
                Safe.OnCollectionNodesMoved(new CollectionNodesMovedEventArgs(nodesToMove, target));
                return true;
            }

            // process images
            if (target.IsFolder == true)
            {
                foreach (var n in nodesToMove)
                {
                    MoveImageToEndOfFolder(n, target);
                }
                Safe.OnCollectionNodesMoved(new CollectionNodesMovedEventArgs(nodesToMove, target));
                return true;
            }
            if (topHalf == true)
            {
                foreach (var n in nodesToMove)
                {
                    MoveImageBeforeImage(n, target);
                }
            }
            else
            {
                // The reversal offsets each insert landing directly after the target: [X, Y]
                // becomes [Y, X], giving T, Y and then T, X, Y. It reverses the caller's list in
                // place, so the moved event sees the reversed order too.
                nodesToMove.Reverse();
                foreach (var n in nodesToMove)
                {
                    MoveImageAfterImage(n, target);
                }
            }
            Safe.OnCollectionNodesMoved(new CollectionNodesMovedEventArgs(nodesToMove, target));
            return true;
        }
        #endregion

        #region Multiselection

        private bool SelectAllVisitor(Node n, object a, object b, object c)
        {
            _setSelection(n);
            return true;
        }

        /// <summary>
        /// Selects every node at every depth, including those inside collapsed folders, and raises
        /// one event even when nothing changed.
        /// </summary>
        public void SelectAll()
        {
            VisitDFS(SelectAllVisitor, null, null, null);
            OnTreeSelectionChanged(new TreeSelectionChangedEventArgs(this));
        }

        /// <summary>
        /// Clears each selected node's flag and empties the set; with notify false no selection
        /// event is sent.
        /// </summary>
        public void ClearSelection(bool notify)
        {
            foreach (var n in SelectedNodeSet)
            {
                n.MyIsMultiSelected = false;
            }
            SelectedNodeSet.Clear();
            if (notify)
            {
                OnTreeSelectionChanged(new TreeSelectionChangedEventArgs(this));
            }
        }

        /// <summary>
        /// Raises the event only when the node was not already selected.
        /// </summary>
        public void SetSelection(Node n)
        {
            if (_setSelection(n))
            {
                OnTreeSelectionChanged(new TreeSelectionChangedEventArgs(this));
            }
        }

        /// <summary>
        /// Selects n only if its flag is off and reports whether anything changed.
        /// </summary>
        private bool _setSelection(Node n)
        {
            if (n.MyIsMultiSelected == false)
            {
                n.MyIsMultiSelected = true;
                SelectedNodeSet.Add(n);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Adds the inclusive preorder range between p and q, given in either order, to the
        /// existing selection rather than replacing it, then raises one event.
        /// </summary>
        public void SetSelection(Node p, Node q)
        {
            var list = BuildList(p, q);
            foreach (var n in list)
            {
                _setSelection(n);
            }
            OnTreeSelectionChanged(new TreeSelectionChangedEventArgs(this));
        }

        /// <summary>
        /// A node that is not selected is left alone and no event is raised.
        /// </summary>
        public void UnsetSelection(Node n)
        {
            if (n.MyIsMultiSelected)
            {
                n.MyIsMultiSelected = false;
                SelectedNodeSet.Remove(n);
                OnTreeSelectionChanged(new TreeSelectionChangedEventArgs(this));
            }
        }
        #endregion

        #region Drag & Drop

        /// <summary>
        /// Orders nodes by DFSNumber, so the result reflects tree position only after
        /// BuildIndexPositions.
        /// </summary>
        private static int CompareNodesByTreePosition(Node p, Node q)
        {
            if (p.DFSNumber < q.DFSNumber)
                return -1;
            if (p.DFSNumber > q.DFSNumber)
                return 1;
            return 0;
        }

        /// <summary>
        /// Renumbers the tree first so that the sort follows current preorder positions.
        /// </summary>
        private void SortList(ref List<Node> list)
        {
            BuildIndexPositions();
            list.Sort(CompareNodesByTreePosition);
        }

        /// <summary>
        /// Returns false at the first selected folder, which ends the walk, so VisitDFS returns
        /// true only when no folder is selected.
        /// </summary>
        private bool SelectionListValidForImagesVisitor(Node n, object a, object b, object c)
        {
            if (n.MyIsMultiSelected == false)
            {
                return true;
            }
            if (n.IsFolder == false)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The walk ends at the first selected image, so a true result means no image is selected.
        /// </summary>
        private bool SelectionListValidForFoldersVisitor(Node n, object a, object b, object c)
        {
            if (n.MyIsMultiSelected == false)
            {
                return true;
            }
            if (n.IsFolder == true)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the internal set itself, so a caller's changes alter the selection without
        /// updating node flags or raising events.
        /// </summary>
        public HashSet<Node> GetSelectionSet() { return SelectedNodeSet; }

        /// <summary>
        /// Copies the set in HashSet enumeration order, not tree order, and counts folders and
        /// images; an empty selection yields an empty list and two zeros.
        /// </summary>
        public List<Node> BuildSelectionList(out int numImages, out int numFolders)
        {
            var list = new List<Node>();
            numImages = numFolders = 0;
            foreach (var n in SelectedNodeSet)
            {
                list.Add(n);
                if (n.IsFolder)
                {
                    numFolders++;
                }
                else
                {
                    numImages++;
                }
            }
            return list;
        }

        /// <summary>
        /// Requires the target to share a parent with the active node, then accepts a selection
        /// made only of images or only of folders. A mixed selection fails both walks, while an
        /// empty one passes the first and is accepted.
        /// </summary>
        public bool IsValidDragAndDrop(Node target)
        {
            if (target.Parent != ActiveNode.Parent)
                return false;
            if (VisitDFS(SelectionListValidForImagesVisitor, null, null, null))
                return true;
            if (VisitDFS(SelectionListValidForFoldersVisitor, null, null, null))
                return true;
            return false;
        }
        #endregion
    }
}

/*
 * Defines the data carried by the tree control's notifications and the delegate signatures used to
 * subscribe to them. Each args class takes its values in the constructor and exposes them through
 * properties with private setters, except ConfirmRemove, which a handler may change.
 * UnsafeNodeCollection creates these objects and passes them to its NodeCollection wrapper's On...
 * methods.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace TelveLix.TreeControl
{
    /// <summary>
    /// Carries the whole collection rather than the changed nodes, so handlers read the current
    /// selection from it, for instance through its selection set.
    /// </summary>
    public class TreeSelectionChangedEventArgs : EventArgs
    {
        public TreeSelectionChangedEventArgs(UnsafeNodeCollection source)
        {
            Source = source;
        }
        public UnsafeNodeCollection Source { get; private set; }
    }

    public class CheckedNodeChangedEventArgs : EventArgs
    {
        public CheckedNodeChangedEventArgs(Node source)
        {
            Source = source;
        }
        public Node Source { get; private set; }
    }


    public class ActiveNodeChangedEventArgs : EventArgs
    {
        public ActiveNodeChangedEventArgs(Node source)
        {
            Source = source;
        }
        public Node Source { get; private set; }
    }

    public class MultiselectedNodeChangedEventArgs : EventArgs
    {
        public MultiselectedNodeChangedEventArgs(Node source)
        {
            Source = source;
        }
        public Node Source { get; private set; }
    }

    public class CollectionNodeAddedEventArgs : EventArgs
    {
        public CollectionNodeAddedEventArgs(Node source)
        {
            Source = source;
        }
        public Node Source { get; private set; }
    }

    /// <summary>
    /// Holds only the exception's message text; AddNode passes ex.Message, and the exception object
    /// itself is not kept.
    /// </summary>
    public class CollectionNodeExceptionThrownEventArgs : EventArgs
    {
        public CollectionNodeExceptionThrownEventArgs(string eventMessage)
        {
            ExceptionMessage = eventMessage;
        }
        public string ExceptionMessage { get; private set; }
    }

    public class CollectionNodeRemovedEventArgs : EventArgs
    {
        public CollectionNodeRemovedEventArgs(Node source)
        {
            Source = source;
        }
        public Node Source { get; private set; }
    }

    public class CollectionPendingNodeRemovalEventArgs : EventArgs
    {
        /// <summary>
        /// confirmDefault seeds ConfirmRemove; RemoveSelectedNodes passes true, so a node is
        /// removed unless a handler sets the property to false.
        /// </summary>
        public CollectionPendingNodeRemovalEventArgs(Node source, bool confirmDefault)
        {
            Source = source;
            ConfirmRemove = confirmDefault;
        }
        public Node Source { get; private set; }
        // This can be set from an eventhandler
        public bool ConfirmRemove { get; set; }
    }

    /// <summary>
    /// Has no data; it is sent when the topmost root is left with no children.
    /// </summary>
    public class CollectionEmptyEventArgs : EventArgs
    {
        public CollectionEmptyEventArgs()
        {
        }
    }

    public class CollectionNodesMovedEventArgs : EventArgs
    {
        /// <summary>
        /// NodesMoved is the list the caller gave MoveNodes, not a copy, so images placed after an
        /// image target arrive in reversed order.
        /// </summary>
        public CollectionNodesMovedEventArgs(List<Node> nodesMoved, Node target)
        {
            NodesMoved = nodesMoved;
            Target = target;
        }
        public List<Node> NodesMoved { get; private set; }
        public Node Target { get; private set; }
    }

    public class CollectionNodesDroppedEventArgs : EventArgs
    {
        /// <summary>
        /// Sources are strings rather than nodes; TopHalf matches the flag MoveNodes uses to choose
        /// between placing before and after the target.
        /// </summary>
        public CollectionNodesDroppedEventArgs(StringCollection sources, Node target, bool topHalf)
        {
            Sources = sources;
            Target = target;
            TopHalf = topHalf;
        }
        public StringCollection Sources { get; private set; }
        public Node Target { get; private set; }
        public bool TopHalf { get; private set; }
    }


    public class DeleteKeyEventArgs : EventArgs
    {
        /// <summary>
        /// Holds the NodeCollection wrapper, whereas the selection event holds the inner
        /// UnsafeNodeCollection.
        /// </summary>
        public DeleteKeyEventArgs(NodeCollection nodes)
        {
            Nodes = nodes;
        }
        public NodeCollection Nodes { get; private set; }
    }

    /// <summary>
    /// Each delegate pairs a sender with its own args type; the checked, active and multiselected
    /// args classes have no delegate declared here.
    /// </summary>
    public delegate void CollectionNodeAddedEventHandler(object sender, CollectionNodeAddedEventArgs e);

    public delegate void CollectionNodeRemovedEventHandler(object sender, CollectionNodeRemovedEventArgs e);

    public delegate void CollectionPendingNodeRemovalEventHandler(object sender, CollectionPendingNodeRemovalEventArgs e);

    public delegate void CollectionEmptyEventHandler(object sender, CollectionEmptyEventArgs e);

    public delegate void CollectionNodesMovedEventHandler(object sender, CollectionNodesMovedEventArgs e);

    public delegate void CollectionNodesDroppedEventHandler(object sender, CollectionNodesDroppedEventArgs e);

    public delegate void TreeSelectionChangedEventHandler(object sender, TreeSelectionChangedEventArgs e);

    public delegate void DeleteKeyEventHandler(object sender, DeleteKeyEventArgs e);

    public delegate void CollectionNodeExceptionThrownEventHandler(object sender, CollectionNodeExceptionThrownEventArgs e);
}

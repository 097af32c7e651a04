/*
 * Wraps an UnsafeNodeCollection so that it can be used from any thread. Each query or change is
 * wrapped in a lambda and handed to a Run overload. Run executes it at once when the caller is on
 * the static Dispatcher's thread, and otherwise blocks in Dispatcher.Invoke until it has run
 * there. The constructor links the two collections both ways, so the wrapped one can reach this
 * wrapper through its Safe property. Enumeration goes through SafeNodeCollectionEnum, which
 * re-reads Count and indexes by position on every step. The On methods raise the events with this
 * wrapper as sender, on the caller's thread. Dispatcher must be set before any member that calls
 * Run is used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Threading;

namespace TelveLix.TreeControl
{
    public class NodeCollection : System.Collections.IEnumerable
    {
        /// <summary>
        /// Every public member below reaches this collection through Run. Enumeration reaches it
        /// through the same Dispatcher.
        /// </summary>
        UnsafeNodeCollection m_unc = null;
        /// <summary>
        /// Keeps a reference to unc rather than a copy, and points unc.Safe back here, so unc and
        /// this wrapper stay paired.
        /// </summary>
        public NodeCollection(UnsafeNodeCollection unc)
        {
            m_unc = unc;
            m_unc.Safe = this;
            this.Unsafe = m_unc;
        }

        /// <summary>
        /// Only exposes the wrapped collection; assigning it later does not redirect any member
        /// here, because all of them read m_unc.
        /// </summary>
        public UnsafeNodeCollection Unsafe
        {
            get;
            set;
        }

        /// <summary>
        /// Each call returns a new enumerator positioned before the first node. It walks m_unc, not
        /// whatever Unsafe currently holds.
        /// </summary>
        public System.Collections.IEnumerator GetEnumerator()
        {
            return new SafeNodeCollectionEnum(m_unc);
        }

        /// <summary>
        /// Static, so one Dispatcher serves every NodeCollection and every SafeNodeCollectionEnum.
        /// </summary>
        public static Dispatcher Dispatcher { get; set; }

        #region Dispatcher controllers

        /// <summary>
        /// There is one delegate type per result type, so a lambda passed to Run binds to the
        /// overload whose delegate matches what it returns.
        /// </summary>
        private delegate void UpdateTheUIDelegate();
        private delegate bool UpdateTheUIDelegateBool();
        private delegate int UpdateTheUIDelegateInt();
        private delegate Node UpdateTheUIDelegateNode();

        /// <summary>
        /// Ensure that the passed function is always executed on the GUI thread
        /// </summary>
        /// <param name="d"> function to execute on the GUI thread</param>

        void Run(UpdateTheUIDelegate d)
        {
            // On the Dispatcher's own thread the delegate is called directly. Invoking from that
            // thread would also work, but this avoids the dispatch.
            if (Dispatcher.CheckAccess())
            {
                d();
            }
            else
            {
                // Invoke is synchronous: the caller waits until the delegate has finished on the
                // Dispatcher thread, so its effects are visible once Run returns.
                Dispatcher.Invoke(DispatcherPriority.Normal, d);
            }
        }
          bool Run(UpdateTheUIDelegateBool d)
        {
            bool result = false;
            if (Dispatcher.CheckAccess())
            {
                result = d();
            }
            else
            {
              // Invoke returns the delegate's result as object, so it is unboxed back to bool
              // here.
              result = (bool)Dispatcher.Invoke(DispatcherPriority.Normal, d );
            }
          return result;
        }
          int Run(UpdateTheUIDelegateInt d)
          {
              int result = 0;
              if (Dispatcher.CheckAccess())
              {
                  result = d();
              }
              else
              {
                  result = (int)Dispatcher.Invoke(DispatcherPriority.Normal, d);
              }
              return result;
          }

          Node Run(UpdateTheUIDelegateNode d)
          {
              Node result = null;
              if (Dispatcher.CheckAccess())
              {
                  result = d();
              }
              else
              {
                  result = (Node)Dispatcher.Invoke(DispatcherPriority.Normal, d);
              }
              return result;
          }

        #endregion Dispatcher controllers
        /// <summary>
        /// Visitor callback is where the action takes place.
        /// visitor return value indicates whether or not to keep walking the DFS
        /// - a: context info - often the node you're walking from to all the others in the tree
        /// - b: set: of selected nodes
        /// - c: this: the actual nodelist
        /// </summary>
        public delegate bool VisitationDelegate(Node node, object a, object b, object c);

        public bool VisitDFS(VisitationDelegate visitor, object a, object b, object c)
        {
            // The whole walk, including every call to visitor, runs on the Dispatcher thread. The
            // visitor must therefore not block waiting on that thread.
            return Run(() => { return m_unc.VisitDFS(visitor, a, b, c); });
        }

        public Node ActiveNode
        {
            get
            {
                return Run(() => { return m_unc.ActiveNode; });
            }
            set
            {
                Run(() => { m_unc.ActiveNode = value;});
            }
        }

        public Node HoveredNode
        {
            get
            {
                return Run(()=> { return m_unc.HoveredNode; });
            }
            set
            {
                Run(() => {  m_unc.HoveredNode = value; });
            }
        }


        public HashSet< Node > GetSelectionSet()
        {
            // The void Run overload is used, so the result leaves the lambda through the captured
            // local. This works because Run returns only after the lambda has run.
            HashSet<Node> set = null;
            Run(()=> {  set = m_unc.GetSelectionSet();});
            return set;
        }
             
        public List<Node> BuildSelectionList(out Int32 numImages, out Int32 numFolders)
        {
            // Lambdas cannot capture out parameters, so the counts go through these locals and are
            // copied out after Run returns.
            int ni = 0;
            int nf = 0;
            List<Node> list = null;
            Run(() => { list = m_unc.BuildSelectionList(out ni, out nf);});
            numImages = ni;
            numFolders = nf;
            return list;
        }

        public bool MoveNodes(List<Node> nodesToMove, Node target)
        {
            return Run(()=> { return m_unc.MoveNodes(nodesToMove, target);});;
        }

        public bool MoveNodes(List<Node> nodesToMove, Node target, bool topHalf)
        {
            return Run(() => { return m_unc.MoveNodes(nodesToMove, target, topHalf); });
        }


        public Node Root
        {
            get
            {
                return Run(()=>{return m_unc.Root;});
            }
        }
        /// <summary>
        /// SelectAll - update the UI from the GUI thread.
        /// </summary>
        public void SelectAll()
        {
            Run( ()=> { m_unc.SelectAll();});
        }

        public void ClearSelection()
        {
            // Same as ClearSelection(true).
            ClearSelection(true);
        }

        /// <summary>
        /// ClearSelection - Update UI from the GUI thread.
        /// </summary>
        /// <param name="notify"></param>
        public void ClearSelection(bool notify)
        {
            Run(()=> { m_unc.ClearSelection(notify);});
        }


        public void SetSelection(Node n)
        {
            Run(() => { m_unc.SetSelection(n); } );
        }


        public void SetSelection(Node p, Node q)
        {
            Run(()=> {m_unc.SetSelection(p,q);});
        }

        public void UnsetSelection(Node n)
        {
            Run(()=> {m_unc.UnsetSelection(n);});
        }

        public bool IsValidDragAndDrop(Node target)
        {
            return Run(()=> { return m_unc.IsValidDragAndDrop(target);});            
        }

        public bool AddNode(Node newNode)
        {
            return Run(() => { return m_unc.AddNode(newNode);});
        }

        public bool AddNode(Node newNode, bool topHalf)
        {
            return Run(() => { return m_unc.AddNode(newNode, topHalf);});
        }

        public int Count
        {
            get
            {
                // Each read is a fresh dispatched call, so the count can differ from the one a
                // caller saw earlier if another thread changed the collection in between.
                return Run(() => { return m_unc.Count; });
            }
        }

        public void RemoveSelectedNodes()
        {
            Run(() => { m_unc.RemoveSelectedNodes(); });
        }

        public void RemoveAllNodes()
        {
            Run(() => { m_unc.RemoveAllNodes(); });
        }

        public bool AddToTop
        {
            get
            {
                return Run(() => { return m_unc.AddToTop; });
            }
            set
            {
                Run(() => { m_unc.AddToTop = value;});
            }

        }
          
        /// <summary>
        /// Removes a specific node from the list.  It will not remove the node if it has children
        /// </summary>
        public void RemoveNode(Node item)
        {
            Run(()=> { m_unc.RemoveNode(item); });
        }

        /// <summary>
        /// Reads m_unc's indexer on the Dispatcher thread; an out-of-range index fails inside that
        /// call.
        /// </summary>
        public Node ElementAt(int index)
        {
            return Run(() => { return m_unc[index]; });
        }
        
        public Node First()
        {
            return Run(() => { return m_unc.First(); });
        }

        /// <summary>
        /// skipCollapsed defaults to true here as well as in the DFS navigation methods below, and
        /// is passed through unchanged.
        /// </summary>
        public Node Last(bool skipCollapsed = true)
        {
            return Run(() => { return m_unc.Last(skipCollapsed); });
        }
        public bool Remove(Node node)
        {
            return Run(() => { return m_unc.Remove(node);});
        }

        public Node PreviousSiblingNode(Node node)
        {
            return Run(() => { return m_unc.PreviousSiblingNode(node); });
        }

        public Node PreviousDFSNode(Node node, bool skipCollapsed = true)
        {
            return Run(() => { return m_unc.PreviousDFSNode(node, skipCollapsed); });
        }

        public Node NextSiblingNode(Node node)
        {
            return Run(() => { return m_unc.NextSiblingNode(node); });
        }

        public Node NextDFSNode(Node node, bool skipCollapsed = true)
        {
            return Run(() => { return m_unc.NextDFSNode(node, skipCollapsed); });
        }

        public event ActiveNodeChangedEventHandler ActiveNodeChanged;
        public event MultiselectedNodeChangedEventHandler MultiselectedNodeChanged;
        public event CheckedNodeChangedEventHandler CheckedNodeChanged;
        public event CollectionNodeAddedEventHandler CollectionNodeAdded;
        public event CollectionNodeRemovedEventHandler CollectionNodeRemoved;
        public event CollectionPendingNodeRemovalEventHandler CollectionPendingNodeRemoval;
        public event CollectionEmptyEventHandler CollectionEmpty;
        public event CollectionNodesMovedEventHandler CollectionNodesMoved;
        public event CollectionNodesDroppedEventHandler CollectionNodesDropped;
        public event TreeSelectionChangedEventHandler TreeSelectionChanged;
        public event DeleteKeyEventHandler DeleteKeyPressed;
        public event CollectionNodeExceptionThrownEventHandler CollectionNodeException;

        /// <summary>
        /// The handler is copied to a local first, so a subscriber removed between the null check
        /// and the call cannot leave a null delegate to invoke.
        /// </summary>
        public void OnActiveNodeChanged(ActiveNodeChangedEventArgs e)
        {
            var handler = ActiveNodeChanged;
            if (handler != null) handler(this, e);
        }
        public void OnMultiselectedNodeChanged(MultiselectedNodeChangedEventArgs e)
        {
            var handler = MultiselectedNodeChanged;
            if (handler != null) handler(this, e);
        }
        public void OnCheckedNodeChanged(CheckedNodeChangedEventArgs e)
        {
            CheckedNodeChangedEventHandler handler = CheckedNodeChanged;
            if (handler != null) handler(this, e);
        }
        public void OnCollectionNodeAdded(CollectionNodeAddedEventArgs e)
        {
            CollectionNodeAddedEventHandler handler = CollectionNodeAdded;
            if (handler != null) handler(this, e);
        }

        
        /// <summary>
        /// With no subscriber, the message is written to Trace as an error instead of being
        /// dropped.
        /// </summary>
        public void OnCollectionNodeException(CollectionNodeExceptionThrownEventArgs e)
        {
            CollectionNodeExceptionThrownEventHandler handler = CollectionNodeException;
            if (handler != null) handler(this, e);
            else System.Diagnostics.Trace.TraceError(e.ExceptionMessage);
        }

        public void OnCollectionNodeRemoved(CollectionNodeRemovedEventArgs e)
        {
            CollectionNodeRemovedEventHandler handler = CollectionNodeRemoved;
            if (handler != null) handler(this, e);
        }
        public void OnCollectionPendingNodeRemoval(CollectionPendingNodeRemovalEventArgs e)
        {
            CollectionPendingNodeRemovalEventHandler handler = CollectionPendingNodeRemoval;
            if (handler != null) handler(this, e);
        }
        public void OnCollectionEmpty(CollectionEmptyEventArgs e)
        {
            CollectionEmptyEventHandler handler = CollectionEmpty;
            if (handler != null) handler(this, e);
        }
        public void OnCollectionNodesMoved(CollectionNodesMovedEventArgs e)
        {
            CollectionNodesMovedEventHandler handler = CollectionNodesMoved;
            if (handler != null) handler(this, e);
        }
        public void OnCollectionNodesDropped(CollectionNodesDroppedEventArgs e)
        {
            CollectionNodesDroppedEventHandler handler = CollectionNodesDropped;
            if (handler != null) handler(this, e);
        }
        public void OnTreeSelectionChanged(TreeSelectionChangedEventArgs e)
        {
            TreeSelectionChangedEventHandler handler = TreeSelectionChanged;
            if (handler != null) handler(this, e);
        }
        public void OnDeleteKeyPressed(DeleteKeyEventArgs e)
        {
            DeleteKeyEventHandler handler = DeleteKeyPressed;
            if (handler != null) handler(this, e);
        }

    }

    /// <summary>
    /// Helper class to enable enumeration safety even with changing collection size
    /// </summary>
    public class SafeNodeCollectionEnum : System.Collections.IEnumerator
    {
        public UnsafeNodeCollection _nodes;
        /// <summary>
        /// -1 means before the first node; the first MoveNext moves to index 0.
        /// </summary>
        int position = -1;

        public SafeNodeCollectionEnum(UnsafeNodeCollection list)
        {
            _nodes = list;
        }

        public bool MoveNext()
        {
            position++;
            // Count is read again on every step, so the walk follows size changes. For example,
            // with 3 nodes and position 1, if the count drops to 1, the next MoveNext makes
            // position 2 and returns false; nodes added before the end are visited.
            return (position < OnDispatcher(() => _nodes.Count));
        }

        private T OnDispatcher<T>(Func<T> f)
        {
            Dispatcher d = NodeCollection.Dispatcher;
            // With no Dispatcher set, or when already on its thread, f runs on the calling thread.
            if (d == null || d.CheckAccess()) return f();
            // Invoke blocks until f has run on the Dispatcher thread and returns its result as
            // object, which is cast back to T.
            return (T)d.Invoke(DispatcherPriority.Normal, f);
        }

        public void Reset()
        {
            position = -1;
        }

        public object Current
        {
            get
            {
                // Current is read in a separate dispatched call from MoveNext's count check, so
                // the collection can shrink in between.
                try
                {
                    // Index access on the UnsafeNodeCollection, like every NodeCollection
                    // member, is marshalled through the Dispatcher.
                    return OnDispatcher(() => _nodes[position]);
                }
                catch (IndexOutOfRangeException)
                {
                    // An out-of-range position is reported as InvalidOperationException, which is
                    // what IEnumerator.Current throws before the first MoveNext or after the end.
                    throw new InvalidOperationException();
                }
            }
        }
    }
}

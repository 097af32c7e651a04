/*
 * Node is an abstract, WPF-bindable tree node that holds a name, icon, tool tip, parent link and
 * child collection, and raises PropertyChanged whenever a setter changes a value. It also raises
 * its own events when its active, checked or multiselected state changes. Checking or unchecking a
 * node cascades to its whole subtree, and an uncheck also clears every ancestor. Expanding a node
 * expands every ancestor up to the root. Checkbox visibility comes from one static flag that is
 * read when each node is built, and three attached dependency properties let a TreeViewItem
 * container carry active, hovered and multiselected flags.
 */
using System.Windows;
using System.Windows.Media;

using System.Windows.Controls;
using System.ComponentModel;

namespace TelveLix.TreeControl
{
	public delegate void ActiveNodeChangedEventHandler(object sender, ActiveNodeChangedEventArgs e);

	public delegate void CheckedNodeChangedEventHandler(object sender, CheckedNodeChangedEventArgs e);

	public delegate void MultiselectedNodeChangedEventHandler(object sender, MultiselectedNodeChangedEventArgs e);

	public abstract class Node : INotifyPropertyChanged				// INotifyPropertyChanged... for implementation of WPF.
	{
		public int HoverTimer { get; set; }		// A counter used for doing auto opening of nodes during a drag operation that is hovering over the node.

		public event ActiveNodeChangedEventHandler ActiveNodeChanged;

		/// <summary>
		/// Called only from the MyIsActive setter, so the event fires only on a real change. The
		/// null check skips the call when nobody has subscribed.
		/// </summary>
		protected void OnActiveNodeChanged(ActiveNodeChangedEventArgs e)
		{
			if (ActiveNodeChanged != null)
			{
				ActiveNodeChanged(this, e);
			}
		}

		public event CheckedNodeChangedEventHandler CheckedNodeChanged;

		protected void OnCheckedNodeChanged(CheckedNodeChangedEventArgs e)
		{
			if (CheckedNodeChanged != null)
			{
				CheckedNodeChanged(this, e);
			}
		}

		public event MultiselectedNodeChangedEventHandler MultiselectedNodeChanged;

		protected void OnMultiselectedNodeChanged(MultiselectedNodeChangedEventArgs e)
		{
			if (MultiselectedNodeChanged != null)
			{
				MultiselectedNodeChanged(this, e);
			}
		}

		/// <summary>
		/// Static and shared by every node. It is read only in the constructor, so a call to
		/// SetIsCheckBoxVisible affects only nodes created after that call.
		/// </summary>
		private static bool s_isCheckBoxVisible = true;

		/// <summary>
		/// Creates a node.
		/// </summary>
		/// <param name="isFolder">Whether the node represents a folder.</param>
		public Node(bool isFolder)
		{
			this.Parent = null;
			// The setter of Children is private, so this collection instance stays with the node
			// for its whole life.
			this.Children = new NodeCollection(new UnsafeNodeCollection(this));
			this.MarkedForRemoval = false;
			// The backing fields already default to false, so these setters see no change and
			// raise no events while the node is being built.
			MyIsActive = false;				// Initially, none is active.
			MyIsMultiSelected = false;
			MyIsHovered = false;

			IsFolder = isFolder;

			IsExpanded = false;

			m_borderThickness = new Thickness(2);

			// The node takes a snapshot of the shared flag here. Later changes to the flag don't
			// reach this node unless CheckBoxVisibility is set directly.
			CheckBoxVisibility = GetIsCheckBoxVisible() ? Visibility.Visible : Visibility.Collapsed;

			// MyBackground and MyForeground are not set here and stay null.
			MySelectionBackground = Brushes.LightSkyBlue;
			MyHoveredBackground = Brushes.LightGreen;
			MyActiveBorderBrush = Brushes.DarkGray;
			MyBorderBrush = Brushes.Transparent;
			// No event is raised here and nothing propagates: the field is already false, Children
			// is empty and Parent is null.
			IsChecked = false;

			HoverTimer = 0;
		}		// Node()

		private Thickness m_borderThickness;

		private ImageSource m_iconSource;  // This is the image we use, based on the type of file we are dealing with.

		private string m_ToolTipText;

		public ImageSource IconSource
		{
			get { return m_iconSource; }
			set
			{
				if (value != m_iconSource)
				{
					m_iconSource = value;
					OnPropertyChanged("IconSource");
				}
			}
		}

		/// <summary>
		/// Tool tip text to display for this Node.
		/// </summary>
		public string ToolTipText
		{
			get { return m_ToolTipText; }
			set
			{
				if (value != m_ToolTipText)
				{
					m_ToolTipText = value;
					OnPropertyChanged("ToolTipText");
				}
			}
		}

		/// <summary>
		/// DFS number.
		/// </summary>
		public int DFSNumber { get; set; }

		/// <summary>
		/// This boolean denotes whether this node should be removed from its parent.
		/// </summary>
		public bool MarkedForRemoval { get; set; }

		/// <summary>
		/// The name of this Node.
		/// </summary>
		private string m_name;

		public string Name
		{
			get { return m_name; }
			set
			{
				if (value != m_name)
				{
					m_name = value;

					OnPropertyChanged("Name");
				}
			}
		}

		/// <summary>
		/// The children of this Node.
		/// </summary>
		public NodeCollection Children { get; private set; }

		/// <summary>
		/// The Parent of this Node.
		/// </summary>
		public Node Parent { get; set; }

		private bool m_isChecked;

		/// <summary>
		/// Setting this value walks the node's whole subtree. Each node whose value actually
		/// changes raises PropertyChanged and CheckedNodeChanged. For example, if parent P and its
		/// children A and B are all checked, unchecking A clears A's subtree, then P and P's
		/// ancestors, while B stays checked.
		/// </summary>
		public bool IsChecked
		{
			get { return m_isChecked; }
			set
			{
				if (m_isChecked != value)
				{
					m_isChecked = value;
					OnPropertyChanged("IsChecked");
					OnCheckedNodeChanged(new CheckedNodeChangedEventArgs(this));
				}

				// The loop runs even when this node's own value did not change, so setting the
				// value again re-applies it to every descendant.
				foreach (Node childNode in Children)
				{
					childNode.IsChecked = value;
				}

				// Only an uncheck travels upward. Checking every child does not check the parent.
				if (! value && Parent != null)
				{
					Parent.IsCheckedPropagatingUp = false;
				}
			}
		}

		/// <summary>
		/// Uses the same backing field and raises the "IsChecked" notification so bindings stay
		/// correct. It skips the child loop, so clearing an ancestor leaves that ancestor's other
		/// children as they are.
		/// </summary>
		private bool IsCheckedPropagatingUp
		{
			get { return m_isChecked; }
			set
			{
				if (m_isChecked != value)
				{
					m_isChecked = value;
					OnPropertyChanged("IsChecked");
					OnCheckedNodeChanged(new CheckedNodeChangedEventArgs(this));
				}

				if (! value && Parent != null)
				{
					Parent.IsCheckedPropagatingUp = false;
				}
			}
		}

		/// <summary>
		/// Determines whether this Node is representative of a folder; not to be confused with a leaf node.
		/// </summary>
		public bool IsFolder { get; private set; }

		private bool m_isExpanded;

		/// <summary>
		/// Collapsing affects only this node. Expanding it also expands each ancestor up to the
		/// root, so the node can be reached on screen.
		/// </summary>
		public bool IsExpanded
		{
			get { return m_isExpanded; }
			set
			{
				if (value != m_isExpanded)
				{
					m_isExpanded = value;
					OnPropertyChanged("IsExpanded");
				}

				// Tests the field after the update. The recursion climbs all the way to the root
				// even when ancestors are already expanded.
				if (m_isExpanded && Parent != null)
				{
					Parent.IsExpanded = true;
				}
			}
		}

		// The visibility of the checkboxes is shared by all nodes.
		public static bool GetIsCheckBoxVisible()
		{
			return s_isCheckBoxVisible;
		}

		/// <summary>
		/// Nodes that already exist keep the visibility they copied when they were built.
		/// </summary>
		public static void SetIsCheckBoxVisible(bool visible)
		{
			s_isCheckBoxVisible = visible;
		}

		/// <summary>
		/// Used to determine whether or not the checkboxes are visible.
		/// </summary>
		private Visibility m_checkBoxVisibility;

		public Visibility CheckBoxVisibility
		{
			get { return m_checkBoxVisibility; }
			set
			{
				if (value != m_checkBoxVisibility)
				{
					m_checkBoxVisibility = value;
					OnPropertyChanged("CheckBoxVisibility");
				}
			}
		}

		private bool m_isActive;

		/// <summary>
		/// Raises PropertyChanged before ActiveNodeChanged. Nothing here clears the active state on
		/// other nodes.
		/// </summary>
		public bool MyIsActive
		{
			get { return m_isActive; }
			set
			{
				if (value != m_isActive)
				{
					m_isActive = value;
					OnPropertyChanged("MyIsActive");
					OnActiveNodeChanged(new ActiveNodeChangedEventArgs(this));
				}
			}
		}

		/// <summary>
		/// Registered with no metadata, so it reads as false until SetIsActive stores a value on a
		/// TreeViewItem.
		/// </summary>
		public static readonly DependencyProperty IsActiveProperty =
			DependencyProperty.RegisterAttached("IsActive", typeof(bool), typeof(Node));

		private bool m_isHovered;

		public bool MyIsHovered
		{
			get { return m_isHovered; }
			set
			{
				if (value != m_isHovered)
				{
					m_isHovered = value;
					OnPropertyChanged("MyIsHovered");
				}
			}
		}

		public static readonly DependencyProperty IsHoveredProperty =
			DependencyProperty.RegisterAttached("IsHovered", typeof(bool), typeof(Node), null);

		private bool m_isMultiSelected;

		public bool MyIsMultiSelected
		{
			get { return m_isMultiSelected; }
			set
			{
				if (value != m_isMultiSelected)
				{
					m_isMultiSelected = value;
					OnPropertyChanged("MyIsMultiSelected");
					OnMultiselectedNodeChanged(new MultiselectedNodeChangedEventArgs(this));
				}
			}
		}

		public static readonly DependencyProperty IsMultiSelectedProperty =
			DependencyProperty.RegisterAttached("IsMultiSelected", typeof(bool), typeof(Node), null);

		private bool m_isSelected;

		/// <summary>
		/// Unlike MyIsMultiSelected, a change here raises only PropertyChanged and no custom event.
		/// </summary>
		public bool IsSelected
		{
			get { return m_isSelected; }
			set
			{
				if (value != m_isSelected)
				{
					m_isSelected = value;
					OnPropertyChanged("IsSelected");
				}
			}
		}

		private Brush m_background;

		public Brush MyBackground
		{
			get { return m_background; }
			set
			{
				if (value != m_background)
				{
					m_background = value;
					OnPropertyChanged("MyBackground");
				}
			}
		}

		private Brush m_selectionBackground;

		public Brush MySelectionBackground
		{
			get { return m_selectionBackground; }
			set
			{
				if (value != m_selectionBackground)
				{
					m_selectionBackground = value;
					OnPropertyChanged("MySelectionBackground");
				}
			}
		}

		private Brush m_hoveredBackground;

		public Brush MyHoveredBackground
		{
			get { return m_hoveredBackground; }
			set
			{
				if (value != m_hoveredBackground)
				{
					m_hoveredBackground = value;
					OnPropertyChanged("MyHoveredBackground");
				}
			}
		}

		private Brush m_foreground;

		public Brush MyForeground
		{
			get { return m_foreground; }
			set
			{
				if (value != m_foreground)
				{
					m_foreground = value;
					OnPropertyChanged("MyForeground");
				}
			}
		}

		private Brush m_borderBrush;

		public Brush MyBorderBrush
		{
			get { return m_borderBrush; }
			set
			{
				if (value != m_borderBrush)
				{
					m_borderBrush = value;
					OnPropertyChanged("MyBorderBrush");
				}
			}
		}

		private Brush m_activeBorderBrush;

		public Brush MyActiveBorderBrush
		{
			get { return m_activeBorderBrush; }
			set
			{
				if (value != m_activeBorderBrush)
				{
					m_activeBorderBrush = value;
					OnPropertyChanged("MyActiveBorderBrush");
				}
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Setters pass property names as string literals, so a renamed property needs its literal
		/// renamed too or bindings stop updating.
		/// </summary>
		protected virtual void OnPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		/// <summary>
		/// Stores the flag on the TreeViewItem container, apart from MyIsActive. Nothing shown here
		/// keeps the two in step.
		/// </summary>
		public static void SetIsActive(TreeViewItem target, bool value)
		{
			target.SetValue(IsActiveProperty, value);
		}

		public static bool GetIsActive(TreeViewItem target)
		{
			// The cast to bool works even before a value is set, because the attached property
			// defaults to false.
			return (bool)target.GetValue(IsActiveProperty);
		}

		public static void SetIsMultiSelected(TreeViewItem target, bool value)
		{
			target.SetValue(IsMultiSelectedProperty, value);
		}

		public static bool GetIsMultiSelected(TreeViewItem target)
		{
			return (bool)target.GetValue(IsMultiSelectedProperty);
		}

		public static void SetIsHovered(TreeViewItem target, bool value)
		{
			target.SetValue(IsHoveredProperty, value);
		}

		public static bool GetIsHovered(TreeViewItem target)
		{
			return (bool)target.GetValue(IsHoveredProperty);
		}
	}
}

/*
 * A WPF user control that lists saved map extents as bookmarks and lets the user create, edit,
 * save, delete, export and print them, keeping the map selection in step through an
 * IBookmarksDispatch. Init must run before anything else: it builds the XAML elements, stores the
 * callbacks, subscribes OnSelectionChanged to the dispatch's selected-area event and makes the
 * control its own binding source. Picking a list item sets SelectedExtent, which wraps the extent
 * in a Bookmark held as CurrentBookmark; replacing CurrentBookmark discards unsaved map changes to
 * the old extent and zooms to the new one. Editing works on a copy of the extent until SaveExtent
 * adds, overwrites or saves it. Bookmark exposes the extent's four geographic edges as bindable
 * doubles, each write going back through the dispatch.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using TelveLix.GeoViewer.Library;
using TelveLix.GeoViewer.Types;

namespace TelveLix.GeoViewer.UI
{
    /// <summary>
    /// Interaction logic for BookmarksControl.xaml
    /// </summary>
    public partial class BookmarksControl : UserControl, INotifyPropertyChanged
    {
        private IBookmarksDispatch m_localDispatch;
        private Action<Extent> m_printCallback;
        private Action<Extent> m_exportCallback;
        private BookmarksDialog m_dlg;

        /// <summary>
        /// True only while buttonClick_DeleteExtent removes items, so
        /// SavedBookmarks_SelectionChanged ignores the resulting selection events and the
        /// CurrentBookmark setter does not zoom the map during the removal.
        /// </summary>
        private bool m_isDeleting = false;

        #region View Model
        private DataModel _dataModel;
        public DataModel DataModel
        {
            get { return _dataModel; }
            set { _dataModel = value; NotifyPropertyChanged("DataModel"); }
        }

        private bool _isValidBookmark = true;
        public bool IsValidBookmark
        {
            get { return _isValidBookmark; }
            set { _isValidBookmark = value; NotifyPropertyChanged("IsValidBookmark"); }
        }

        private bool _isEditMode;
        public bool IsEditMode
        {
            get { return _isEditMode; }
            // Acts only on a real change, so setting false twice calls EndEditSelection once.
            // SelectedBookmarkTitle exists only after InitializeComponent, so this needs Init to
            // have run.
            set
            {
                if (value != _isEditMode)
                {
                    _isEditMode = value;
                    NotifyPropertyChanged("IsEditMode");
                    if (_isEditMode)
                    {
                        Keyboard.Focus(SelectedBookmarkTitle);
                        SelectedBookmarkTitle.SelectAll();
                        m_localDispatch.StartEditSelection();
                    }
                    else
                    {
                        m_localDispatch.EndEditSelection();
                    }
                }
            }
        }

        private Bookmark _currentBookmark;
        public Bookmark CurrentBookmark
        {
            get { return _currentBookmark; }
            // The order matters: pending changes on the outgoing extent are discarded and the map
            // selection cleared before the new bookmark is stored. Zooming follows only for an
            // initialized extent outside a delete, and zoomToCurrentBookmark zooms to
            // m_selectedExtent rather than to the new bookmark's extent.
            set
            {
                if (_currentBookmark != null && _currentBookmark.Extent != null)
                {
                    m_localDispatch.DiscardChanges(_currentBookmark.Extent);
                }
                m_localDispatch.UpdateSelectedExtent(null);
                _currentBookmark = value;
                NotifyPropertyChanged("CurrentBookmark");
                if (value != null && value.Extent != null && value.Extent.Initialized && !m_isDeleting)
                {
                    zoomToCurrentBookmark();
                }
            }
        }

        /// <summary>
        /// Read from the dispatch each time; raising "Bookmarks" after a change is what makes
        /// bindings fetch the list again.
        /// </summary>
        public MyExtents Bookmarks
        {
            get { return m_localDispatch.ListBookmarks(); }
        }

        private Extent m_selectedExtent;
        public Extent SelectedExtent
        {
            get { return m_selectedExtent; }
            set
            {
                // Stored first because CancelEditExtent and zoomToCurrentBookmark, both reached
                // below, read the new value through SelectedExtent and m_selectedExtent.
                m_selectedExtent = value;
                // While editing, CurrentBookmark holds a copy made by EditExtent, so the reference
                // never matches and any selection, even the same list item, cancels the edit.
                // Outside edit mode every path wraps the value in a fresh Bookmark; a null value
                // gives a Bookmark with a new empty Extent.
                if (_currentBookmark != null && !ReferenceEquals(value, _currentBookmark.Extent))
                {
                    if (_isEditMode)
                    {
                        CancelEditExtent(_currentBookmark.Extent);
                    }
                    else
                    {
                        CurrentBookmark = new Bookmark(m_selectedExtent, m_localDispatch);
                    }
                }
                else
                {
                    CurrentBookmark = new Bookmark(m_selectedExtent, m_localDispatch);
                }
                NotifyPropertyChanged("SelectedExtent");
            }
        }
        #endregion

        public BookmarksControl()
        {
        }

        /// <summary>
        /// The constructor does nothing, so the XAML tree is built here. The data model is copied
        /// only when the dispatch has an owner; otherwise DataModel stays null. It is written to
        /// the field, so no change notification is raised for it.
        /// </summary>
        public void Init(IBookmarksDispatch localDispatch, Action<Extent> exportCb, Action<Extent> printCb, BookmarksDialog dlg)
        {
            InitializeComponent();
            m_isDeleting = false;
            m_localDispatch = localDispatch;
            m_printCallback = printCb;
            m_exportCallback = exportCb;
            m_dlg = dlg;
            m_localDispatch.AddSelectedAreaChangedHandler(OnSelectionChanged);
            if (m_localDispatch.GetOwner() != null)
            {
                _dataModel = m_localDispatch.GetOwner().DataModel;
            }
            // The control is its own binding source. Named elements such as SavedBookmarks exist
            // only after InitializeComponent here, so no other member may run before Init; the
            // bindings read the dispatch and data model, so they are set first.
            DataContext = this;
        }

        /// <summary>
        /// The edit is cancelled first, while CurrentBookmark still holds the edited copy. Clearing
        /// SelectedExtent afterwards leaves CurrentBookmark as a Bookmark around an empty Extent,
        /// not null.
        /// </summary>
        public void DeInit()
        {
            if (IsEditMode)
            {
                CancelEditExtent(CurrentBookmark.Extent);
            }
            CurrentBookmark = null;
            SelectedExtent = null;
            SavedBookmarks.UnselectAll();
            m_localDispatch.UpdateSelectedExtent(null);
        }

        #region EntryPoints

        /// <summary>
        /// Leaves edit mode after removal but raises no "Bookmarks" notification itself.
        /// </summary>
        internal void DeleteExtent(Extent target)
        {
            m_localDispatch.RemoveBookmark(target);
            IsEditMode = false;
        }

        /// <summary>
        /// Clearing the selection first leaves CurrentBookmark as an empty placeholder, which
        /// OnSelectionChanged fills in when the dispatch reports a newly dropped area.
        /// </summary>
        internal void AddExtent()
        {
            SelectedExtent = null;
            SavedBookmarks.SelectedItem = null;
            m_localDispatch.CreateBookmark();
        }

        internal void EditExtent(Extent target)
        {
            // The copy keeps edits off the listed extent until SaveExtent stores it.
            Extent fresh = new Extent(target);
            CurrentBookmark = new Bookmark(fresh, m_localDispatch);
            CurrentBookmark.PropertyChanged += new PropertyChangedEventHandler(
                (s, e) =>
                {
                    NotifyPropertyChanged("CurrentBookmark");
                    // "Extent" and "IsValid" come from SetNewGeoSelection, which has already
                    // written the rectangle through the dispatch, so only edge edits such as
                    // CurrentGeoTop are pushed back to the map selection.
                    if (e.PropertyName != "Extent" && e.PropertyName != "IsValid")
                    {
                        m_localDispatch.UpdateSelectedExtent(CurrentBookmark.Extent);
                    }
                    IsValidBookmark = m_localDispatch.ValidateExtent(_currentBookmark.Extent);
                });

            // Validity is computed before IsEditMode turns on, so bindings show the right state
            // when StartEditSelection runs.
            IsValidBookmark = m_localDispatch.ValidateExtent(_currentBookmark.Extent);
            IsEditMode = true;
        }

        /// <summary>
        /// The target is not used. Rebuilding from SelectedExtent passes through the
        /// CurrentBookmark setter, which discards the copy's changes and zooms back to the selected
        /// extent.
        /// </summary>
        internal void CancelEditExtent(Extent target)
        {
            if (_isEditMode)
            {
                IsEditMode = false;
                CurrentBookmark = new Bookmark(SelectedExtent, m_localDispatch);
            }
        }

        internal void SaveExtent(Extent target)
        {
            if (target == null)
            {
                return;
            }
            // Identity is by ExtentId. An unknown id means a new bookmark, which is then checked
            // for a title clash, compared case-insensitively under the current culture, so
            // "Harbor" clashes with "harbor".
            Extent already = Bookmarks.FirstOrDefault(t => t.ExtentId == target.ExtentId);

            if (already == null)
            {
                Extent nameclash = Bookmarks.FirstOrDefault(t => t.Title.Equals(target.Title, StringComparison.CurrentCultureIgnoreCase));
                if (nameclash != null)
                {
                    ConfirmationDialog.Result r = Messenger.Confirmation("Duplicate Bookmark Name", "That name already exists.", "Overwrite", null, "Cancel");
                    if (r == ConfirmationDialog.Result.YES)
                    {
                        // Overwrite removes the clashing bookmark before adding the new one;
                        // choosing Cancel returns with edit mode still on.
                        m_localDispatch.RemoveBookmark(nameclash);
                        m_localDispatch.AddBookmark(target);
                        NotifyPropertyChanged("Bookmarks");
                    }
                    else
                    {
                        return;
                    }
                }
                else
                {
                    m_localDispatch.AddBookmark(target);
                    NotifyPropertyChanged("Bookmarks");
                }
            }
            else
            {
                m_localDispatch.SaveBookmark(target);
                NotifyPropertyChanged("Bookmarks");
            }
            // Edit mode ends before SelectedExtent is set, so that setter wraps the saved extent
            // instead of cancelling an edit.
            IsEditMode = false;
            SavedBookmarks.SelectedItem = target;
            SelectedExtent = target;
        }

        /// <summary>
        /// Clears the selection the same way AddExtent does, then asks the dispatch to start a drag
        /// selection on the map.
        /// </summary>
        public void AddExtentBySelection()
        {
            SelectedExtent = null;
            SavedBookmarks.SelectedItem = null;
            m_localDispatch.StartSelectionDrag();
        }

        #endregion

        #region WPF Events

        public void buttonClick_DeleteExtent(object sender, RoutedEventArgs e)
        {
            // A single selection names the bookmark via SelectedExtent, which
            // SavedBookmarks_SelectionChanged set for that one item; two or more just give the
            // count, for example "Delete the 3 selected bookmarks?".
            int itemCount = SavedBookmarks.SelectedItems.Count;
            if (itemCount == 0)
            {
                return;
            }

            string multipleItemMessage = "";
            if (itemCount == 1)
            {
                multipleItemMessage = String.Format("Delete the '{0}' bookmark?", SelectedExtent.Title);
            }
            else if (itemCount > 1)
            {
                multipleItemMessage = String.Format("Delete the {0} selected bookmarks?", itemCount);
            }
            ConfirmationDialog.Result r = Messenger.Confirmation("Confirm Delete", multipleItemMessage, "Delete", null, "Cancel");
            if (r == ConfirmationDialog.Result.YES)
            {
                m_isDeleting = true;
                // Copied to a list first, so removing bookmarks does not change the collection
                // being iterated.
                IEnumerable<Extent> foundextents = SavedBookmarks.SelectedItems.Cast<Extent>().ToList();
                foreach (Extent extent in foundextents)
                {
                    m_localDispatch.RemoveBookmark(extent);
                }
                NotifyPropertyChanged("Bookmarks");
                m_isDeleting = false;
            }
        }

        public void buttonClick_CreateExtent(object sender, RoutedEventArgs e)
        {
            AddExtent();
        }

        public void buttonClick_EditExtent(object sender, RoutedEventArgs e)
        {
            if (CurrentBookmark != null)
            {
                EditExtent(CurrentBookmark.Extent);
            }
        }

        public void buttonClick_SaveExtent(object sender, RoutedEventArgs e)
        {
            if (CurrentBookmark != null)
            {
                SaveExtent(CurrentBookmark.Extent);
            }
        }

        public void buttonClick_CancelEditExtent(object sender, RoutedEventArgs e)
        {
            if (CurrentBookmark != null)
            {
                CancelEditExtent(CurrentBookmark.Extent);
            }
        }
#endregion

#region ExportPrint

        public void buttonClick_ExportExtent(object sender, System.Windows.RoutedEventArgs e)
        {
            // The extent is synced through the dispatch before it is handed to the callback.
            if (m_exportCallback != null && CurrentBookmark != null && CurrentBookmark.Extent != null)
            {
                m_localDispatch.SyncExtent(CurrentBookmark.Extent);
                m_exportCallback(CurrentBookmark.Extent);
            }
        }

        public void buttonClick_PrintExtent(object sender, System.Windows.RoutedEventArgs e)
        {
            // Printing does nothing unless the data model reports a license.
            if (DataModel.IsLicensed)
            {
                if (m_printCallback != null && CurrentBookmark != null && CurrentBookmark.Extent != null)
                {
                    m_localDispatch.SyncExtent(CurrentBookmark.Extent);
                    m_printCallback(CurrentBookmark.Extent);
                }
            }
        }

        #endregion

        public void OnSelectionChanged(object sender, SelectedAreaChangedEventArgs e)
        {
            if (CurrentBookmark != null)
            {
                // A freshly drawn area gets default text and the next free id: existing ids 0, 3
                // and 5 give 6, an empty list gives 0. EditExtent then replaces CurrentBookmark
                // with a copy, so the geometry applied below lands on that copy.
                if (e.IsNewlyDropped)
                {
                    CurrentBookmark.Extent.Title = "Untitled";
                    CurrentBookmark.Extent.Description = "";
                    CurrentBookmark.Extent.ExtentId = Bookmarks.Count == 0 ? 0 : Bookmarks.Max(t => t.ExtentId) + 1;
                    EditExtent(CurrentBookmark.Extent);
                    if (m_dlg != null)
                    {
                        m_dlg.Show();
                    }
                }
                if (e.ValuesChanged)
                {
                    CurrentBookmark.SetNewGeoSelection(e.Selection);
                }
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String p)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(p));
        }

        /// <summary>
        /// Clicking the item that is already selected raises no selection change, so this re-zooms
        /// to it.
        /// </summary>
        private void ListView_ItemClicked(object sender, MouseButtonEventArgs e)
        {
            object selected = (sender as ListView).SelectedItem;
            if (selected != null && selected == m_selectedExtent)
            {
                zoomToCurrentBookmark();
            }
        }

        /// <summary>
        /// IsValid follows the zoom result, with a notification only when it flips. On failure the
        /// map selection is cleared and the user is told the bookmark lies outside the map bounds.
        /// </summary>
        private void zoomToCurrentBookmark()
        {
            bool didZoom = m_localDispatch.ZoomToExtent(m_selectedExtent);
            if (didZoom != _currentBookmark.IsValid)
            {
                _currentBookmark.IsValid = didZoom;
                NotifyPropertyChanged("CurrentBookmark");
            }
            if (didZoom)
            {
                m_localDispatch.UpdateSelectedExtent(_currentBookmark.Extent);
            }
            else
            {
                m_localDispatch.UpdateSelectedExtent(null);
                notifyBookmarkInvalid();
            }
        }

        private void notifyBookmarkInvalid()
        {
            // The message is shown only while the control is hosted in a window.
            Window w = Window.GetWindow(this);
            if (w != null)
            {
                Messenger.Message(w, 
                    "Bookmark Out of Bounds", 
                    "The selected bookmark is outside the map bounds. Add a layer that contains the location of the selected bookmark.");
            }
        }

        private void SavedBookmarks_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (m_isDeleting)
            {
                return;
            }
            // With several items selected no single bookmark is current, so SelectedExtent is
            // cleared, leaving an empty placeholder bookmark.
            if (SavedBookmarks.SelectedItems.Count > 1)
            {
                SelectedExtent = null;
                return;
            }
            SelectedExtent = (sender as ListBox).SelectedItem as Extent;
        }

        private void SelectivelyIgnoreMouseButton(object sender, MouseButtonEventArgs e)
        {
            // Walks up the visual tree from the clicked element to the nearest enclosing TextBox,
            // if any.
            DependencyObject visualParent = (e.OriginalSource as UIElement);
            while (visualParent != null && !(visualParent is TextBox))
                visualParent = VisualTreeHelper.GetParent(visualParent);

            if (visualParent != null)
            {
                TextBox tb = (TextBox)visualParent;
                // The first click into an unfocused TextBox only focuses it; marking the event
                // handled stops the click from going on to position the caret.
                if (!tb.IsKeyboardFocusWithin)
                {
                    tb.Focus();
                    e.Handled = true;
                }
            }
        }

        private void SelectAllText(object sender, RoutedEventArgs e)
        {
            TextBox tb = e.OriginalSource as TextBox;
            if (tb != null)
                tb.SelectAll();
        }
    }

    /// <summary>
    /// Pairs an Extent with the dispatch and exposes its geographic edges for binding. The
    /// constructor never leaves Extent null, substituting a new Extent.
    /// </summary>
    public class Bookmark
    {
        private IBookmarksDispatch m_localDispatch;

        private Extent _extent;
        public Extent Extent
        {
            get { return _extent; }
            set { _extent = value; }
        }

        private bool m_isValid;
        public bool IsValid
        {
            get { return m_isValid; }
            set { m_isValid = value; NotifyPropertyChanged("IsValid"); }
        }

        public Bookmark(Extent extent, IBookmarksDispatch d)
        {
            m_localDispatch = d;
            this.Extent = (extent == null) ? new Extent() : extent;
        }

        /// <summary>
        /// Each getter asks the dispatch for the rectangle. Each setter reads the whole rectangle,
        /// changes one edge, for example the top as uLeft.y, and writes the whole rectangle back
        /// through SetNewGeoSelection.
        /// </summary>
        public double CurrentGeoTop
        {
            get
            {
                LTIGeomDblRect r = m_localDispatch.GetGeoRect(_extent);
                return r.uLeft.y;
            }
            set
            {
                LTIGeomDblRect r = m_localDispatch.GetGeoRect(_extent);
                r.uLeft.y = value;
                SetNewGeoSelection(r);
                NotifyPropertyChanged("CurrentGeoTop");
            }
        }

        public double CurrentGeoLeft
        {
            get
            {
                LTIGeomDblRect r = m_localDispatch.GetGeoRect(_extent);
                return r.uLeft.x;
            }
            set
            {
                LTIGeomDblRect r = m_localDispatch.GetGeoRect(_extent);
                r.uLeft.x = value;
                SetNewGeoSelection(r);
                NotifyPropertyChanged("CurrentGeoLeft");
            }
        }

        public double CurrentGeoRight
        {
            get
            {
                LTIGeomDblRect r = m_localDispatch.GetGeoRect(_extent);
                return r.lRight.x;
            }
            set
            {
                LTIGeomDblRect r = m_localDispatch.GetGeoRect(_extent);
                r.lRight.x = value;
                SetNewGeoSelection(r);
                NotifyPropertyChanged("CurrentGeoRight");
            }
        }

        public double CurrentGeoBottom
        {
            get
            {
                LTIGeomDblRect r = m_localDispatch.GetGeoRect(_extent);
                return r.lRight.y;
            }
            set
            {
                LTIGeomDblRect r = m_localDispatch.GetGeoRect(_extent);
                r.lRight.y = value;
                SetNewGeoSelection(r);
                NotifyPropertyChanged("CurrentGeoBottom");
            }
        }

        /// <summary>
        /// Marking the extent initialized lets the CurrentBookmark setter zoom to it later. IsValid
        /// takes the result of SetGeoRect, and "IsValid" and "Extent" are raised so listeners
        /// refresh without re-sending the rectangle.
        /// </summary>
        public void SetNewGeoSelection(LTIGeomDblRect selectionArea)
        {
            Extent.Initialized = true;
            IsValid = m_localDispatch.SetGeoRect(this.Extent, selectionArea);
            NotifyPropertyChanged("Extent");
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String p)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(p));
        }
    }
}

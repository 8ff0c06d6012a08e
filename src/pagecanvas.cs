namespace UISketch {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using UISketch.Changes.Interface;
    using UISketch.ItemManipulation;
    using UISketch.Items;
    using UISketch.Model;
    using UISketch.Model.Basic;
    using UISketch.Util;
    using UISketch.Controls.ItemFinder;

    public partial class PageCanvas :UserControl, IPageCanvas, ISnapLineSource, INotifyPropertyChanged, IItemUiFactory {
        #region State

        /// <summary>
        /// The change that records edits made while the selection is active
        /// </summary>
        private IChange m_SelectionChange;

        /// <summary>
        /// True if the mouse went down on a movable item
        /// </summary>
        private bool m_MouseDownOnItem;

        /// <summary>
        /// True while the mouse button is down
        /// </summary>
        private bool m_MouseDown;

        /// <summary>
        /// True while a size handle is being dragged
        /// </summary>
        private bool m_DraggingSizeHandle;

        /// <summary>
        /// The position of the mouse when the button went down
        /// </summary>
        private Point m_LastPos;

        /// <summary>
        /// The size handle being dragged
        /// </summary>
        private SizeHandle m_DraggedSizeHandle;

        /// <summary>
        /// The item being dragged
        /// </summary>
        private IItemRepresentation m_DraggedItem;

        /// <summary>
        /// The initial position of the dragged item on the item canvas
        /// </summary>
        private Point m_DraggedItemInitialPos;

        /// <summary>
        /// The change for the current drag operation
        /// </summary>
        private IChange m_DragChange;

        /// <summary>
        /// The time at which the mouse button last went down
        /// </summary>
        private DateTime m_LastClickTime;

        /// <summary>
        /// The distance that the size handle has been dragged so far
        /// </summary>
        private Point m_DragDistance;

        /// <summary>
        /// The highlights for the currently selected items
        /// </summary>
        private readonly List<SelectedItemHighlight> m_SelectedItems = new List<SelectedItemHighlight>();

        /// <summary>
        /// Cache of the origin points of container canvases on the item canvas, by item identifier
        /// </summary>
        private readonly Dictionary<int, Point> m_CanvasOriginPoint = new Dictionary<int, Point>();

        #endregion

        public PageCanvas() {
            InitializeComponent();
        }

        #region Style

        /// <summary>
        /// The object we'll ask for item representations and groups
        /// </summary>
        IItemUiFactory m_ItemFactory = new SketchItemFactory();

        /// <summary>
        /// The item factory we use
        /// </summary>
        public IItemUiFactory Factory {
            // Setting the factory also updates the finder, so both build items in the same style.
            get { return m_ItemFactory; }
            set {
                m_ItemFactory = value;
                m_ItemFinder.ItemFactory = value;
                OnPropertyChanged("Factory");
            }
        }

        /// <summary>
        /// The name of the last style we used
        /// </summary>
        string m_LastStyle = "Wireframe";

        /// <summary>
        /// The object we'll ask for item factories
        /// </summary>
        IItemStyleFactory m_StyleFactory = new StyleFactory();

        #endregion
        #region Item management

        /// <summary>
        /// Gets a visual element for an item
        /// </summary>
        public UIElement VisualForItem(ISketchItem item) {
            return m_ItemFactory.VisualForItem(item);
        }

        /// <summary>
        /// Gets the item groups for this palette
        /// </summary>
        public IEnumerable<IItemGroup> Groups {
            get {
                return m_ItemFactory.Groups;
            }
        }

        /// <summary>
        /// Gets the style name for this palette
        /// </summary>
        public string StyleName {
            get {
                return m_ItemFactory.StyleName;
            }
        }

        /// <summary>
        /// Gets a panel that represents an item, that can be selected and
        /// so on
        /// </summary>
        public Panel PanelForItem(ISketchItem item) {
            UIElement visualForItem = VisualForItem(item);
            Panel panel = visualForItem as Panel;

            // Visuals that are not panels, or panels that cannot represent an item, are wrapped so
            // that every item on the canvas is an IItemRepresentation.
            if (panel == null || !(panel is IItemRepresentation)) {
                panel = new SketchItemUi() { 
                    Children = { visualForItem },
                    RepresentedItem = item,
                };
            }
            panel.Width = item.Width;
            panel.Height = item.Height;

            return panel;
        }

        /// <summary>
        /// Types of items created by this item factory
        /// </summary>
        public IEnumerable<string> SupportedTypes {
            get {
                return m_ItemFactory.SupportedTypes;
            }
        }

        /// <summary>
        /// The item finder for this canvas
        /// </summary>
        public ItemFinder ItemFinder {
            get { return m_ItemFinder; }
        }

        /// <summary>
        /// Finds the representation of an item on this canvas
        /// </summary>
        public IItemRepresentation RepresentationForItem(ISketchItem item) {
            return RepresentationForItem(item, m_ItemCanvas);
        }

        private IItemRepresentation RepresentationForItem(ISketchItem item, Panel parent) {
            // A shallow pass runs before any recursion, so a direct child is found without walking
            // into nested containers.
            foreach (UIElement child in parent.Children) {
                IItemRepresentation rep = child as IItemRepresentation;

                if (rep != null && object.ReferenceEquals(rep.RepresentedItem, item)) {
                    return rep;
                }
            }

            // fast search failed, so let's do a deep search
            foreach (UIElement child in parent.Children) {
                IItemRepresentation rep = child as IItemRepresentation;

                if (rep != null && rep.ContainerRegion != null) {
                    IItemRepresentation foundRep = RepresentationForItem(item, rep.ContainerRegion);

                    if (foundRep != null) {
                        return foundRep;
                    }
                }
            }

            return null;
        }

        #endregion
        #region Page management

        /// <summary>
        /// Dependency property for the CurrentPage property
        /// </summary>
        public static readonly DependencyProperty CurrentPageProperty = DependencyProperty.Register("CurrentPage", typeof(ISketchPage), typeof(PageCanvas), new PropertyMetadata((d, e) => OnCurrentPageChanged(d, e)));

        /// <summary>
        /// The page being displayed on this page.
        /// </summary>
        public ISketchPage CurrentPage {
            get { return (ISketchPage) GetValue(CurrentPageProperty);  }
            set { SetValue(CurrentPageProperty, value); }
        }

        /// <summary>
        /// Event triggered when the current page changes
        /// </summary>
        public event EventHandler CurrentPageChanged;

        /// <summary>
        /// Triggers the CurrentPageChanged event
        /// </summary>
        public void OnCurrentPageChanged() {
            // Copies the handler to a local before the null check, so a handler removed on another
            // thread cannot be invoked as null.
            var changedHandler = CurrentPageChanged;

            if (changedHandler != null) {
                changedHandler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Called when the CurrentPage property changes
        /// </summary>
        static void OnCurrentPageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            PageCanvas pc = d as PageCanvas;

            if (pc == null) {
                return;
            }

            // Reassigning the same page does not raise events or rebuild the canvas.
            if (!object.ReferenceEquals(e.OldValue, e.NewValue)) {
                // The pending selection change is committed against the outgoing page before the
                // selection is cleared.
                pc.CommitSelectionChange((ISketchPage)e.OldValue);
                pc.SelectedItems = null;
                pc.UpdateToPage((ISketchPage)e.NewValue, true);

                pc.OnPropertyChanged("CurrentPage");
                pc.OnCurrentPageChanged();
            }
        }

        /// <summary>
        /// The currently selected items
        /// </summary>
        public IEnumerable<ISketchItem> SelectedItems {
            get {
                foreach (SelectedItemHighlight sel in m_SelectedItems) {
                    yield return sel.SelectedItem.RepresentedItem;
                }
            }

            set {
                ClearSelection();

                if (value == null) {
                    return;
                }

                // Add the selected items
                foreach (ISketchItem newSelected in value) {
                    IItemRepresentation rep = RepresentationForItem(newSelected);

                    if (rep != null) {
                        AddSelectedItem(rep);
                    }
                }
            }
        }

        /// <summary>
        /// Event triggered when a new page is added to the document
        /// </summary>
        public event EventHandler<SelectPageEventArgs> NewPageAdded;

        /// <summary>
        /// Triggers the NewPageAdded event
        /// </summary>
        private void OnNewPage(ISketchPage newPage) {
            EventHandler<SelectPageEventArgs> addHandler = NewPageAdded;

            if (newPage != null && addHandler != null) {
                addHandler(this, new SelectPageEventArgs(newPage));
            }
        }

        /// <summary>
        /// Event triggered when we follow a link
        /// </summary>
        public event EventHandler<SelectPageEventArgs> FollowingLink;

        /// <summary>
        /// Triggers the FollowingLink event
        /// </summary>
        private void OnFollowLink(ISketchPage newPage) {
            EventHandler<SelectPageEventArgs> followHandler = FollowingLink;

            if (newPage != null && followHandler != null) {
                followHandler(this, new SelectPageEventArgs(newPage));
            }
        }

        /// <summary>
        /// Adds the UI for an item to this page
        /// </summary>
        /// <param name="item">The item to add to this page</param>
        /// <param name="parent">The parent canvas that will contain the item's UI</param>
        /// <returns>The item representation</returns>
        private IItemRepresentation AddVisualForItem(ISketchItem item, Canvas parent) {
            Panel itemPanel = PanelForItem(item);
            Point itemPos = ModelHelper.Position(item);

            // Add the panel to this canvas
            parent.Children.Add(itemPanel);
            Canvas.SetLeft(itemPanel, itemPos.X);
            Canvas.SetTop(itemPanel, itemPos.Y);
            // Z order comes from the item's order in its container.
            Panel.SetZIndex(itemPanel, item.Container.OrderForItem(item));
            itemPanel.Width = item.Width;
            itemPanel.Height = item.Height;

            // Add any child items
            if (item.Items == null) {
                return itemPanel as IItemRepresentation;
            }

            IItemRepresentation rep = itemPanel as IItemRepresentation;

            if (rep == null) {
                return rep;
            }

            if (rep.ContainerRegion == null) {
                return rep;
            }

            foreach (ISketchItem child in item.Items) {
                AddVisualForItem(child, rep.ContainerRegion);
            }

            return rep;

        }

        /// <summary>
        /// Updates this canvas to display a new page
        /// </summary>
        /// <param name="page">The page to display on this canvas</param>
        public void UpdateToPage(ISketchPage page) {
            // The same page is refreshed in place; a different page goes through the property,
            // whose callback performs a full rebuild.
            if (object.ReferenceEquals(page, CurrentPage)) {
                UpdateToPage(page, false);
            } else {
                CurrentPage = page;
            }
        }

        /// <summary>
        /// Updates this canvas to display a new page
        /// </summary>
        /// <param name="page">The page to display on this canvas</param>
        /// <param name="newPage">True if this is a new page</param>
        public void UpdateToPage(ISketchPage page, bool newPage) {
            // Cached container origins belong to the old layout and have to be dropped before
            // anything is measured.
            ClearCaches();

            CurrentPage = page;

            if (newPage) {
                ClearSelection();
                RepositionPropertiesPopup();
                m_ItemCanvas.Children.Clear();
            }

            if (page == null) {
                if (newPage) {
                    // Update the title page
                    OnPropertyChanged("CurrentPage");
                }

                return;
            }

            // If the style is different, then we need to update that first
            if (m_LastStyle != page.Style) {
                // This also forces a re-creation of the page
                ClearSelection();
                RepositionPropertiesPopup();
                m_ItemCanvas.Children.Clear();

                // Update the item factory
                Factory = m_StyleFactory.FactoryForStyle(page.Style);
                m_LastStyle = page.Style;
            }

            if (newPage) {
                // Workout how we need to offset the canvas so that the top-left corner of the
                // set of items is at the top left of our canvas
                bool first = false;
                double minx = 0;
                double miny = 0;
                double maxx = 0;
                double maxy = 0;

                foreach (ISketchItem item in page.Items) {
                    Point itemPos = ModelHelper.Position(item);

                    if (!first) {
                        minx = itemPos.X;
                        miny = itemPos.Y;
                        maxx = itemPos.X + item.Width;
                        maxy = itemPos.Y + item.Height;
                        first = true;
                    } else {
                        if (itemPos.X < minx) {
                            minx = itemPos.X;
                        }
                        if (itemPos.Y < miny) {
                            miny = itemPos.Y;
                        }

                        if (itemPos.X + item.Width > maxx) {
                            maxx = itemPos.X + item.Width;
                        }
                        if (itemPos.Y + item.Height > maxy) {
                            maxy = itemPos.Y + item.Height;
                        }
                    }
                }

                // Offset that centres the bounding box of the top-level items. Example: items
                // spanning x 100..300 in an 800-wide control give -100 + floor((800 - 200) / 2) =
                // 200. An empty page leaves all bounds at zero, so the offset is just half the
                // control size.
                double xpos = -minx + Math.Floor((ActualWidth - (maxx - minx)) / 2);
                double ypos = -miny + Math.Floor((ActualHeight - (maxy - miny)) / 2);

                // The translation is applied negated and as a layout transform, so the canvas's
                // own layout shifts rather than only its rendering.
                m_ItemCanvas.LayoutTransform = new TranslateTransform(-xpos, -ypos);
            }

            m_ParentPreview.Page = page.Parent;

            if (page.Parent == null) {
                m_ParentPreview.Visibility = Visibility.Hidden;
            } else {
                m_ParentPreview.Visibility = Visibility.Visible;
            }

            // Update the items on this page
            UpdateItems(m_ItemCanvas, page);
            // Layout runs before highlights and the popup are positioned, so that TranslatePoint
            // sees the new positions.
            m_ItemCanvas.UpdateLayout();

            // Update any selected items
            foreach (SelectedItemHighlight sel in m_SelectedItems) {
                sel.Position();
            }

            RepositionPropertiesPopup();

            if (newPage) {
                OnPropertyChanged("CurrentPage");
            }
        }

        /// <summary>
        /// Recursively updates the items in a canvas
        /// </summary>
        private void UpdateItems(Canvas parentCanvas, ISketchItemContainer parent) {
            if (parentCanvas == null) {
                return;
            }

            if (parent == null) {
                return;
            }

            // Gather information on what elements this canvas contains
            Dictionary<int, IItemRepresentation> itemRenderer = new Dictionary<int, IItemRepresentation>();
            Dictionary<int, int> requiredItems = new Dictionary<int, int>();

            foreach (UIElement child in parentCanvas.Children) {
                IItemRepresentation rep = child as IItemRepresentation;

                if (rep != null) {
                    // Dictionary.Add throws if two children in one canvas share an identifier, so
                    // identifiers must be unique per container.
                    itemRenderer.Add(rep.RepresentedItem.Identifier, rep);
                }
            }

            // Synchronise with the current set of items in this canvas
            foreach (ISketchItem item in parent.Items) {
                // requiredItems is used as a set; Add also throws on a duplicate identifier within
                // the container.
                requiredItems.Add(item.Identifier, item.Identifier);

                if (!itemRenderer.ContainsKey(item.Identifier)) {
                    // Add a new element to this canvas
                    AddVisualForItem(item, parentCanvas);
                } else {
                    // Move existing element
                    Point itemPos = ModelHelper.Position(item);

                    // Update the rendering: make sure it's rendering the correct item now-ish
                    IItemRepresentation itemRep = itemRenderer[item.Identifier];
                    FrameworkElement element = itemRep.Representation;
                    
                    Canvas.SetLeft(element, itemPos.X);
                    Canvas.SetTop(element, itemPos.Y);
                    // Z order follows the item's order in its container and is refreshed on every
                    // sync.
                    Panel.SetZIndex(element, item.Container.OrderForItem(item));
                    element.Width = item.Width;
                    element.Height = item.Height;

                    // Only existing items are synced recursively; new ones get their children from
                    // AddVisualForItem.
                    if (itemRep.ContainerRegion != null) {
                        UpdateItems(itemRep.ContainerRegion, item);
                    }
                }
            }

            // Remove any items that don't need to be there any more (the user might have pressed undo)
            List<UIElement> removeList = new List<UIElement>();

            foreach (UIElement child in parentCanvas.Children) {
                IItemRepresentation rep = child as IItemRepresentation;

                if (rep != null && !requiredItems.ContainsKey(rep.RepresentedItem.Identifier)) {
                    removeList.Add(child);
                }
            }

            // Elements are removed in a second pass because the children collection cannot change
            // while it is being enumerated. Non-item children such as highlights and text boxes
            // are left alone.
            foreach (UIElement remove in removeList) {
                parentCanvas.Children.Remove(remove);
            }
        }

        #endregion
        #region UI events

        /// <summary>
        /// Triggered when this canvas resizes
        /// </summary>
        private void ResizeCanvas(object sender, SizeChangedEventArgs e) {
            // Relocate the current page contents to the center of this canvas
            ISketchPage currentPage = CurrentPage;

            if (currentPage == null) {
                return;
            }

            // Becomes true once the first item has seeded the bounds; later items only widen them.
            bool first = false;
            double minx = 0;
            double miny = 0;
            double maxx = 0;
            double maxy = 0;

            foreach (ISketchItem item in currentPage.Items) {
                Point itemPos = ModelHelper.Position(item);

                if (!first) {
                    minx = itemPos.X;
                    miny = itemPos.Y;
                    maxx = itemPos.X + item.Width;
                    maxy = itemPos.Y + item.Height;
                    first = true;
                } else {
                    if (itemPos.X < minx) {
                        minx = itemPos.X;
                    }
                    if (itemPos.Y < miny) {
                        miny = itemPos.Y;
                    }

                    if (itemPos.X + item.Width > maxx) {
                        maxx = itemPos.X + item.Width;
                    }
                    if (itemPos.Y + item.Height > maxy) {
                        maxy = itemPos.Y + item.Height;
                    }
                }
            }

            // Same centring calculation as UpdateToPage, re-run on every size change so the page
            // stays centred. Example: items at y 50..150 in a 400-high control give -50 +
            // floor((400 - 100) / 2) = 100.
            double xpos = -minx + Math.Floor((ActualWidth - (maxx - minx)) / 2);
            double ypos = -miny + Math.Floor((ActualHeight - (maxy - miny)) / 2);

            m_ItemCanvas.LayoutTransform = new TranslateTransform(-xpos, -ypos);
        }

        /// <summary>
        /// The horizontal snapline being displayed
        /// </summary>
        private SnapLineDisplay m_HorizontalDisplayLine = null;

        /// <summary>
        /// The vertical snapline being displayed
        /// </summary>
        private SnapLineDisplay m_VerticalDisplayLine = null;

        /// <summary>
        /// Displays the specified snaplines
        /// </summary>
        private void ShowSnaplines(SnapLineMatch horizontal, SnapLineMatch vertical) {
            // Clear away any existing snapline displays
            if (horizontal == null && m_HorizontalDisplayLine != null) {
                m_ItemCanvas.Children.Remove(m_HorizontalDisplayLine);
                m_HorizontalDisplayLine = null;
            }
            if (vertical == null && m_VerticalDisplayLine != null) {
                m_ItemCanvas.Children.Remove(m_VerticalDisplayLine);
                m_VerticalDisplayLine = null;
            }

            // Create the snapline displays if required
            if (horizontal != null && m_HorizontalDisplayLine == null) {
                m_HorizontalDisplayLine = new SnapLineDisplay();
                m_ItemCanvas.Children.Add(m_HorizontalDisplayLine);
                Panel.SetZIndex(m_HorizontalDisplayLine, Int32.MaxValue);
            }
            if (vertical != null && m_VerticalDisplayLine == null) {
                m_VerticalDisplayLine = new SnapLineDisplay();
                m_ItemCanvas.Children.Add(m_VerticalDisplayLine);
                Panel.SetZIndex(m_VerticalDisplayLine, Int32.MaxValue);
            }

            // Position the lines when necessary
            if (horizontal != null) {
                m_HorizontalDisplayLine.Position(horizontal, m_ItemCanvas, horizontal.SnapLine.Origin);
            }
            if (vertical != null) {
                m_VerticalDisplayLine.Position(vertical, m_ItemCanvas, vertical.SnapLine.Origin);
            }
        }

        /// <summary>
        /// Previews the mouse click event
        /// </summary>
        public void PreviewMouseClick(object sender, MouseButtonEventArgs e) {
            if (e.Source == m_EditTextBox) {
                // Don't think about selecting things when the active source is the edit text box
                return;
            }

            // Trigger move events on this panel
            m_MouseDown = true;

            // End editing the text
            EndTextEditing();

            // Got to track the times at which various things happen so we can stop them from overlapping
            // (the item shader has a delay while the mouse is down, for example)
            m_LastClickTime = DateTime.Now;

            // We need to determine if any of the currently selected items are locked (we don't allow moving of items
            // if this is the case)
            bool anyItemsLocked = false;
            if (SelectedItems != null) {
                foreach (ISketchItem selectedItem in SelectedItems) {
                    if (selectedItem.Locked) {
                        anyItemsLocked = true;
                        break;
                    }
                }
            }

            // Find if any elements are items
            IItemRepresentation clickedItem = null;
            FrameworkElement clickedThing = e.OriginalSource as FrameworkElement;

            // The region the item is being dragged around in (for text editing)
            EditableTextRegion draggedRegion = null;

            m_DraggedSizeHandle = null;
            m_DraggingSizeHandle = false;
            // Walks up from the element under the mouse until it reaches this control, a size
            // handle, or a movable item. The loop keeps going past items that cannot move, so a
            // fixed child selects its movable ancestor.
            while (clickedThing != null && clickedThing != this && m_DraggedSizeHandle == null && (clickedItem == null || !clickedItem.CanMove)) {
                // Collect data for the first editable region this item is in
                if (draggedRegion == null) {
                    // Records the innermost editable text region, so a double-click edits the text
                    // nearest the pointer.
                    draggedRegion = clickedThing as EditableTextRegion;
                }

                // Click was on a control surface; do nothing special
                if (clickedThing is ClickableControlRegion) {
                    m_MouseDown = false;
                    return;
                }

                m_DraggedSizeHandle = clickedThing as SizeHandle;

                // Try the next step up the hierarchy
                clickedItem = clickedThing as IItemRepresentation;
                clickedThing = VisualTreeHelper.GetParent(clickedThing) as FrameworkElement;
            }

            m_LastPos = e.GetPosition(this);

            // Edit any text we've clicked
            if (e.ClickCount == 2 && draggedRegion != null) {
                EditTextRegion(draggedRegion);
                e.Handled = true;
                return;
            }

            // Start dragging anything that was clicked on (add it to the selection if we shift-click)
            if (m_DraggedSizeHandle != null && !anyItemsLocked) {
                // Drag the size handle
                HideFinder();
                m_DraggedItemInitialPos = m_DraggedSizeHandle.Item.Representation.TranslatePoint(new Point(0, 0), m_ItemCanvas);
                m_DragDistance = new Point(0, 0);
                m_DraggingSizeHandle = true;

                Focus();
                Mouse.Capture(m_ItemCanvas);
            } else if (clickedItem != null && clickedItem.CanMove) {
                // Make sure the item is selected and prepare for dragging
                HideFinder();
                m_DraggedItem = clickedItem;
                m_DraggedItemInitialPos = clickedItem.Representation.TranslatePoint(new Point(0, 0), m_ItemCanvas);

                // Add the item to the selection and start capturing the mouse cursor (if the item isn't locked)
                bool isAlreadySelected = false;

                foreach (SelectedItemHighlight sel in m_SelectedItems) {
                    if (sel.SelectedItem == clickedItem) {
                        isAlreadySelected = true;
                        break;
                    }
                }

                if (!isAlreadySelected) {
                    // Without Shift, a click on an unselected item replaces the selection. With
                    // Shift it is added to the selection, and Shift on a selected item removes it.
                    if (!Keyboard.IsKeyDown(Key.LeftShift) && !Keyboard.IsKeyDown(Key.RightShift)) {
                        ClearSelection();
                    }
                    AddSelectedItem(clickedItem);
                }

                if (isAlreadySelected && (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))) {
                    RemoveSelectedItem(clickedItem);
                }

                // Determine which items are locked again
                anyItemsLocked = false;
                if (SelectedItems != null) {
                    foreach (ISketchItem selectedItem in SelectedItems) {
                        if (selectedItem.Locked) {
                            anyItemsLocked = true;
                            break;
                        }
                    }
                }

                if (!anyItemsLocked) {
                    m_MouseDownOnItem = true;

                    Focus();
                    Mouse.Capture(m_ItemCanvas);
                }
            } else if (clickedItem == null && !Keyboard.IsKeyDown(Key.LeftShift) && !Keyboard.IsKeyDown(Key.RightShift)) {
                // (Mouse up = click)
                HideFinder();
                ClearSelection();
            }

            e.Handled = true;
        }

        /// <summary>
        /// Moves the selection by a certain amount
        /// </summary>
        public void MouseMoving(object sender, MouseEventArgs e) {
            // Only start dragging things around after they've been down a while
            if (DateTime.Now - m_LastClickTime < TimeSpan.FromMilliseconds(100)) {
                return;
            }

            // Drag the selection if an item was clicked on
            if (m_MouseDownOnItem && m_SelectedItems.Count > 0) {
                DragMove(e);
                return;
            }

            // Update any size handles
            if (m_DraggingSizeHandle && m_DraggedSizeHandle != null) {
                DragSize(e);
                return;
            }
        }

        /// <summary>
        /// Carries out a drag
        /// </summary>
        void DragMove(MouseEventArgs e) {
            ISketchPage currentPage = CurrentPage;

            e.Handled = true;

            // Create the change for this drag operation if we don't have one already
            if (m_DragChange == null) {
                // The pending selection change is committed first, so the drag gets its own undo
                // entry.
                CommitSelectionChange();
                m_DragChange = currentPage.BeginChange();
            }

            // If a null event is signalled by something, we reset the last click time, so this can remain 'down'
            TimeSpan dragDelay = DateTime.Now - m_LastClickTime;

            // Get the position of the mouse (relative to the item canvas)
            Point mouseNow = e.GetPosition(this);

            // MouseNow minus LastPos = amount to move the item by
            Point distance = new Point(mouseNow.X - m_LastPos.X, mouseNow.Y - m_LastPos.Y);

            // Add this to the initial position
            Point itemNow = new Point(m_DraggedItemInitialPos.X + distance.X, m_DraggedItemInitialPos.Y + distance.Y);

            // ... and calculate an offset that will position the item at this point
            Point tlCorner = m_DraggedItem.Representation.TranslatePoint(new Point(0, 0), m_ItemCanvas);
            // Offset from the item's current place to its target. Applying it to each item's
            // current position makes the total movement follow the mouse from the start of the
            // drag.
            Point offset = new Point(itemNow.X - tlCorner.X, itemNow.Y - tlCorner.Y);

            // Get the 'size' of the selection
            Size selSize = new Size(m_DraggedItem.RepresentedItem.Width, m_DraggedItem.RepresentedItem.Height);

            // See if we can snap it
            IEnumerable<SnapLineMatch> snaplines = SnapHelper.PossibleSnapLines(SelectionSnapLines(offset.X, offset.Y), this);
            SnapLineMatch bestHorzSnap = null;
            SnapLineMatch bestVertSnap = null;

            // For each snap point, look for the best horizontal and vertical snap line
            Point selCenter = new Point(itemNow.X + selSize.Width / 2, itemNow.Y + selSize.Height / 2);

            foreach (SnapLineMatch snapLine in snaplines) {
                SnapOrientation orientation = snapLine.SnapLine.Orientation;
                SnapLineMatch match;

                // Find how close the editing point is to the snapline
                switch (orientation) {
                    case SnapOrientation.Horizontal: match = bestHorzSnap; break;
                    case SnapOrientation.Vertical: match = bestVertSnap; break;
                    default: continue;  // Weird orientation
                }

                // Work out the closeness of the editing point to the matched/snap lines
                if (match != null) {
                    // Squared distances are compared from the selection centre to each line's
                    // origin. Only the order matters, so no square root is taken.
                    Point proposedVector = new Point(selCenter.X - snapLine.SnapLine.Origin.X, selCenter.Y - snapLine.SnapLine.Origin.Y);
                    Point currentVector = new Point(selCenter.X - match.SnapLine.Origin.X, selCenter.Y - match.SnapLine.Origin.Y);

                    double proposedDistance = proposedVector.X * proposedVector.X + proposedVector.Y * proposedVector.Y;
                    double currentDistance = currentVector.X * currentVector.X + currentVector.Y * currentVector.Y;

                    // When two candidates are equally close, a centre line replaces the current
                    // best. A non-centre line never displaces an equally close one, so the first
                    // such line found is kept.
                    if (proposedDistance > currentDistance || (proposedDistance == currentDistance && snapLine.SnapEdge != SnapEdge.Center)) {
                        // The current matching line is the nearest to the editing location
                        continue;
                    }
                }

                // This is the nearest line so far, so set it
                switch (snapLine.SnapLine.Orientation) {
                    case SnapOrientation.Horizontal: bestHorzSnap = snapLine; break;
                    case SnapOrientation.Vertical: bestVertSnap = snapLine; break;
                }
            }

            // Snap the selection if one of the snap requests was sucessful
            if (bestHorzSnap != null) {
                itemNow = SnapHelper.Snap(new Rect(itemNow, selSize), bestHorzSnap);
            }
            if (bestVertSnap != null) {
                itemNow = SnapHelper.Snap(new Rect(itemNow, selSize), bestVertSnap);
            }

            // Show snapping indicators if the drag has been going a while
            if (dragDelay > TimeSpan.FromMilliseconds(100)) {
                ShowSnaplines(bestHorzSnap, bestVertSnap);
            }

            // Recalculate the offset to the top-left of the item in 'itemsize'
            tlCorner = m_DraggedItem.Representation.TranslatePoint(new Point(0, 0), m_ItemCanvas);
            offset = new Point(itemNow.X - tlCorner.X, itemNow.Y - tlCorner.Y);

            // The tl corner of the item can be changed by a user 
            // Enforce the methodology by using the Canvas.SetTop and SetLeft
            // We need the current position onsceen to tell where to move the selection to
            // PERFORMANCE: we could record the position earlier on to save this step
            
            // We can move several selected items at once
            foreach (ISketchItem move in ContainerHelper.TopLevelItems(SelectedItems)) {
                IItemRepresentation rep = RepresentationForItem(move);
                FrameworkElement el = rep.Representation;

                double currentX = Canvas.GetLeft(el);
                double currentY = Canvas.GetTop(el);

                // Positions are floored to whole pixels in both the element and the model so that
                // the two stay equal.
                Canvas.SetLeft(el, Math.Floor(currentX + offset.X));
                Canvas.SetTop(el, Math.Floor(currentY + offset.Y));

                Point position = ModelHelper.Position(rep.RepresentedItem);

                position.X = Math.Floor(position.X + offset.X);
                position.Y = Math.Floor(position.Y + offset.Y);

                ModelHelper.SetPosition(rep.RepresentedItem, position);
            }

            // Redisplay things
            m_ItemCanvas.UpdateLayout();

            // Invalidate nodes that are being dragged
            foreach (SelectedItemHighlight h in m_SelectedItems) {
                InvalidateCachesForItem(h.SelectedItem.RepresentedItem);
            }

            // Update highlights for anything that's moved
            foreach (SelectedItemHighlight highlight in m_SelectedItems) {
                highlight.Position();
            }

            RepositionPropertiesPopup();
        }

        /// <summary>
        /// Carries out a size drag
        /// </summary>
        void DragSize(MouseEventArgs e) {
            ISketchPage currentPage = CurrentPage;

            e.Handled = true;

            // Create the change for this drag operation if we don't have one already
            if (m_DragChange == null) {
                CommitSelectionChange();
                m_DragChange = currentPage.BeginChange();
            }

            // Get the position of the mouse (relative to the item canvas)
            Point mouseNow = e.GetPosition(this);

            // MouseNow minus LastPos = amount to move the item by
            Point distance = new Point(mouseNow.X - m_LastPos.X, mouseNow.Y - m_LastPos.Y);

            if (distance.X != 0 && distance.Y != 0) {
                // The size label only appears once the pointer has moved on both axes.
                m_SizeInfoPanel.Visibility = Visibility.Visible;
            }

            // Update the size info position
            Point infoPanelPos = e.GetPosition(m_PropertiesCanvas);
            Canvas.SetLeft(m_SizeInfoPanel, infoPanelPos.X + 16);
            Canvas.SetTop(m_SizeInfoPanel, infoPanelPos.Y + 16);

            // First stage: update the items being dragged
            Point resizeOffset = new Point(distance.X - m_DragDistance.X, distance.Y - m_DragDistance.Y);

            ResizeByOffsetWhileDragging(resizeOffset);

            // Invalidate any items
            foreach (SelectedItemHighlight h in m_SelectedItems) {
                InvalidateCachesForItem(h.SelectedItem.RepresentedItem);
            }

            // Record any updates to the ending position for size calculations
            m_DragDistance.X += resizeOffset.X;
            m_DragDistance.Y += resizeOffset.Y;

            // Try to snap
            Point snapOffset = new Point(0, 0);
            SnapLineMatch bestHorzSnap = null;
            SnapLineMatch bestVertSnap = null;

            IEnumerable<SnapLineMatch> snaplines = SnapHelper.PossibleSnapLines(SelectionSnapLines(0, 0), this);

            // Zero means no edge on that axis, so every line on that axis fails the flag test. A
            // Top or Bottom handle therefore never snaps horizontally.
            SnapEdge vertSnap = 0;      // SnapEdge for the y-coordinate (ie, top/bottom)
            SnapEdge horzSnap = 0;      // SnapEdge for the x-coordinate (left/right)
            
            // Edge alignment depends on the dragged handle
            switch (m_DraggedSizeHandle.Direction) {
                case HandleDirection.TopLeft:
                case HandleDirection.TopRight:
                case HandleDirection.Top:
                    vertSnap = SnapEdge.Near;
                    break;

                case HandleDirection.BottomLeft:
                case HandleDirection.Bottom:
                case HandleDirection.BottomRight:
                    vertSnap = SnapEdge.Far;
                    break;
            }

            switch (m_DraggedSizeHandle.Direction) {
                case HandleDirection.TopLeft:
                case HandleDirection.Left:
                case HandleDirection.BottomLeft:
                    horzSnap = SnapEdge.Near;
                    break;

                case HandleDirection.TopRight:
                case HandleDirection.Right:
                case HandleDirection.BottomRight:
                    horzSnap = SnapEdge.Far;
                    break;
            }

            // For each snap point, look for the best horizontal and vertical snap line
            foreach (SnapLineMatch snapLine in snaplines) {
                // Only edges on the appropriate part of the thing we're dragging are valid matches
                if (snapLine.SnappedAgainst != null) {
                    SnapLineMatch match;

                    switch (snapLine.SnapLine.Orientation) {
                        case SnapOrientation.Horizontal:
                            // A line is only a candidate when both the dragged line and its target
                            // carry the edge that the handle moves.
                            if ((snapLine.SnappedAgainst.Edges & vertSnap) == 0) {
                                continue;
                            }
                            if ((snapLine.SnapLine.Edges & vertSnap) == 0) {
                                continue;
                            }
                            break;

                        case SnapOrientation.Vertical:
                            if ((snapLine.SnappedAgainst.Edges & horzSnap) == 0) {
                                continue;
                            }
                            if ((snapLine.SnapLine.Edges & horzSnap) == 0) {
                                continue;
                            }
                            break;

                        default:
                            continue;  // Weird orientation
                    }

                    // Find how close the editing point is to the snapline
                    switch (snapLine.SnapLine.Orientation) {
                        case SnapOrientation.Horizontal: match = bestHorzSnap; break;
                        case SnapOrientation.Vertical: match = bestVertSnap; break;
                        default: continue;  // Weird orientation
                    }

                    // Work out the closeness of the editing point to the matched/snap lines
                    if (match != null) {
                        // Here closeness is measured from the mouse, not from the selection centre
                        // as in DragMove. Ties keep the first candidate found.
                        Point proposedVector = new Point(mouseNow.X - snapLine.SnapLine.Origin.X, mouseNow.Y - snapLine.SnapLine.Origin.Y);
                        Point currentVector = new Point(mouseNow.X - match.SnapLine.Origin.X, mouseNow.Y - match.SnapLine.Origin.Y);

                        double proposedDistance = proposedVector.X * proposedVector.X + proposedVector.Y * proposedVector.Y;
                        double currentDistance = currentVector.X * currentVector.X + currentVector.Y * currentVector.Y;

                        if (proposedDistance > currentDistance) {
                            // The current matching line is the nearest to the editing location
                            continue;
                        }
                    }

                    // This is the nearest line so far, so set it
                    switch (snapLine.SnapLine.Orientation) {
                        case SnapOrientation.Horizontal: bestHorzSnap = snapLine; break;
                        case SnapOrientation.Vertical: bestVertSnap = snapLine; break;
                    }
                }
            }

            // Work out the offset from the snap lines
            snapOffset = new Point(0,0);

            // Vertical lines lie at x positions, so they correct the X offset, and horizontal
            // lines correct Y. Example: a target at 120 against a dragged edge at 117 gives 3.
            if (bestVertSnap != null) {
                snapOffset.X = bestVertSnap.SnapLine.Position - bestVertSnap.SnappedAgainst.Position;
            }
            if (bestHorzSnap != null) {
                snapOffset.Y = bestHorzSnap.SnapLine.Position - bestHorzSnap.SnappedAgainst.Position;
            }

            ShowSnaplines(bestHorzSnap, bestVertSnap);

            // The snap correction goes through the same incremental path as the drag and is added
            // to m_DragDistance. The next mouse move then subtracts it out instead of applying it
            // twice.
            if (snapOffset.X != 0 || snapOffset.Y != 0) {
                // This is the amount we need to adjust the user's edit by
                ResizeByOffsetWhileDragging(snapOffset);

                // Invalidate any items
                foreach (SelectedItemHighlight h in m_SelectedItems) {
                    InvalidateCachesForItem(h.SelectedItem.RepresentedItem);
                }

                // Record any updates to the ending position for size calculations
                m_DragDistance.X += snapOffset.X;
                m_DragDistance.Y += snapOffset.Y;
            }

            RepositionPropertiesPopup();
        }

        /// <summary>
        /// Resizes the current item by the offset provided, and updates the position of the selection highlight
        /// </summary>
        /// <param name="offset">The offset to move the item's edges by.</param>
        void ResizeByOffsetWhileDragging(Point offset) {
            foreach (SelectedItemHighlight highlight in m_SelectedItems) {
                m_DraggedSizeHandle.Resize(highlight.SelectedItem, offset);

                // Update the item
                FrameworkElement el = highlight.SelectedItem.Representation;
                ISketchItem item = highlight.SelectedItem.RepresentedItem;

                Point oldPos = ModelHelper.Position(item);

                // Dragging a handle past the opposite edge makes the model width or height
                // negative. The element is then placed at position plus size, with the absolute
                // size, so it still draws with positive dimensions.
                if (item.Width > 0) {
                    Canvas.SetLeft(el, oldPos.X);
                    el.Width = item.Width;
                } else {
                    Canvas.SetLeft(el, oldPos.X + item.Width);
                    el.Width = -item.Width;
                }

                if (item.Height > 0) {
                    Canvas.SetTop(el, oldPos.Y);
                    el.Height = item.Height;
                } else {
                    Canvas.SetTop(el, oldPos.Y + item.Height);
                    el.Height = -item.Height;
                }

                // Update the display labels
                m_SizeInfoWidth.Text = el.Width.ToString("F0");
                m_SizeInfoHeight.Text = el.Height.ToString("F0");
            }

            // Redisplay things
            m_ItemCanvas.UpdateLayout();

            // Update highlights for anything that's moved
            foreach (SelectedItemHighlight highlight in m_SelectedItems) {
                highlight.Position();
            }
        }

        /// <summary>
        /// The snap lines for the current selection
        /// </summary>
        IEnumerable<ISnapLine> SelectionSnapLines(double xoffset, double yoffset) {
            foreach (SelectedItemHighlight sel in m_SelectedItems) {
                foreach (ISnapLine relSl in sel.SelectedItem.SnapLines) {
                    ISnapLine sl = ConvertSnapline(relSl, sel.SelectedItem);

                    switch (sl.Orientation) {
                        case SnapOrientation.Horizontal:
                            // Shifts each selection line by the proposed move so that snapping
                            // tests where the selection would land, not where it is now.
                            yield return new HorizontalSnapLine(sl.Position + yoffset, new Point(sl.Origin.X + xoffset, sl.Origin.Y + yoffset), sl.Edges);
                            break;

                        case SnapOrientation.Vertical:
                            yield return new VerticalSnapLine(sl.Position + xoffset, new Point(sl.Origin.X + xoffset, sl.Origin.Y + yoffset), sl.Edges);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Triggered when the mouse button comes up
        /// </summary>
        void MouseButtonUp(object sender, MouseButtonEventArgs e) {
            m_SizeInfoPanel.Visibility = Visibility.Collapsed;

            m_MouseDown = false;

            string changeLabel = "Move";

            if (m_DraggingSizeHandle && m_DraggedSizeHandle != null) {
                changeLabel = "Resize";

                // Convert from width-height to top-left-corner relative to represent an item
                foreach (SelectedItemHighlight highlight in m_SelectedItems) {
                    ISketchItem item = highlight.SelectedItem.RepresentedItem;
                    Point pos = ModelHelper.Position(item);

                    // Turns a negative size from the drag back into a positive one with the corner
                    // moved. Example: x 50 with width -30 becomes x 20 with width 30.
                    if (item.Width < 0) {
                        pos.X += item.Width;
                        item.Width = -item.Width;
                    }
                    if (item.Height < 0) {
                        pos.Y += item.Height;
                        item.Height = -item.Height;
                    }

                    ModelHelper.SetPosition(item, pos);
                }
            }

            // Use the horizontal distance to determine if the item has been dropped on a different part of the display
            // Ignore clicks and tiny movements
            Point mouseNow = e.GetPosition(this);

            bool hiddenReparenting = false;

            // Some variables for the undo engine
            Point totalDistance = new Point(0, 0);

            // Continue dragging the item if we were dragging the item
            if (m_MouseDownOnItem || m_DraggingSizeHandle) {
                totalDistance = new Point(mouseNow.X - m_LastPos.X, mouseNow.Y - m_LastPos.Y);

                if (totalDistance.X != 0 || totalDistance.Y != 0) {
                    hiddenReparenting = true;
                }
            }

            // Reparent items here if necessary: we only worry about the top-level items, as reparenting these will also
            // reparent the child items
            if (m_MouseDownOnItem) {
                if (hiddenReparenting) {
                    // Fix the selection for any reparenting that might be required
                    ReparentSelectedItems(mouseNow, totalDistance);
                }
            }

            // Stop dragging the item around
            if (m_MouseDownOnItem || m_DraggingSizeHandle) {
                m_MouseDownOnItem = false;
                m_DraggedSizeHandle = null;
                m_DraggingSizeHandle = false;
                e.Handled = true;

                // Releases the capture taken on the press.
                Mouse.Capture(null);
            }
            m_DraggedItem = null;
            ShowSnaplines(null, null);

            // End the dragging change
            if (m_DragChange != null) {
                ISketchPage currentPage = CurrentPage;

                // Only add a change record if an edit occurred
                currentPage.EndChange(m_DragChange);
                if (!m_DragChange.Empty) {
                    currentPage.ChangeManager.AddChange(m_DragChange, changeLabel);
                }

                // Reopens the selection change that was committed when the drag started.
                StartSelectionChanges(); // Put the change for the selection back in place
                m_DragChange = null;
            }

            RepositionPropertiesPopup();
        }

        /// <summary>
        /// Finds the innermost container region at a point
        /// </summary>
        ContainedItemRegion ContainerItemAtPoint(Point pos, Canvas parent, bool excludedSelected) {
            // Enumerate the children of this canvas to see if any of them intersect with this location
            foreach (FrameworkElement child in parent.Children) {
                // Only Hidden elements are skipped; the check does not cover Collapsed.
                if (child.Visibility == Visibility.Hidden) {
                    continue;
                }

                // Do nothing if this child is not an item or if it isn't a container
                IItemRepresentation childRep = child as IItemRepresentation;

                if (childRep == null || childRep.ContainerRegion == null || childRep.ContainerRegion.Visibility == Visibility.Hidden) {
                    continue;
                }

                // Work out the boundaries for hit-testing
                Point location = childRep.ContainerRegion.TranslatePoint(new Point(0, 0), parent);
                Rect bounds = new Rect(location, new Size(childRep.ContainerRegion.ActualWidth, childRep.ContainerRegion.ActualHeight));

                if (bounds.Contains(pos)) {
                    // The mouse cursor is inside this item

                    // If one of its children is also a container for this point, then use that instead
                    ContainedItemRegion childContainer = ContainerItemAtPoint(parent.TranslatePoint(pos, childRep.ContainerRegion), childRep.ContainerRegion, excludedSelected);

                    if (childContainer != null) {
                        // A child of this container is what the cursor is actually over
                        return childContainer;
                    } else if (excludedSelected) {
                        // If a child item is selected, then it can't be a valid parent for it
                        // We need to go up a level to find how to reparent it

                        // Determine if the item is a selected item (highlight is always in front of the items it represents)
                        bool isSelected = false;
                        foreach (var selected in m_SelectedItems) {
                            if (selected.SelectedItem == childRep) {
                                isSelected = true;
                            }
                        }

                        // Only return this item if it's not selected
                        if (!isSelected) {
                            return childRep.ContainerRegion;
                        }
                    } else {
                        return childRep.ContainerRegion;
                    }
                }
            }

            // Nothing to return here
            return null;
        }

        /// <summary>
        /// Moves the selection between containers based on a new position for it
        /// </summary>
        void ReparentSelectedItems(Point newPos, Point totalDistance) {
            // When no container is under the point, the page becomes the new parent.
            ContainedItemRegion container = ContainerItemAtPoint(newPos, m_ItemCanvas, true);
            ISketchItemContainer newContainerItem = CurrentPage;

            if (container != null) {
                newContainerItem = container.Item.RepresentedItem;
            }

            // Only top-level selected items are moved, because their children travel with them.
            foreach (ISketchItem item in ContainerHelper.TopLevelItems(SelectedItems)) {
                ReparentItem(item, newContainerItem, container, totalDistance);
            }
        }

        /// <summary>
        /// Reparents an item by removing its representation and adding it to another container
        /// </summary>
        bool ReparentItem(ISketchItem item, ISketchItemContainer container, Canvas containerRegion, Point totalDistance) {
            if (item == null) {
                return false;
            }
            if (container == null) {
                return false;
            }
            if (containerRegion == null) {
                containerRegion = m_ItemCanvas;
            }

            // Do nothing if this item is already in the container
            if (item.Container == container) {
                return false;
            }
            if (item == container) {
                return false;
            }

            // Get the old representation
            IItemRepresentation rep = RepresentationForItem(item);

            if (rep == null) {
                return false;
            }

            Canvas parentCanvas = rep.Representation.Parent as Canvas;

            // Remove from the old container and add to the new...
            Point storedPosition = rep.Representation.TranslatePoint(new Point(0, 0), m_ItemCanvas);
            Point newContainerPos = m_ItemCanvas.TranslatePoint(storedPosition, containerRegion);

            Point itemPos = ModelHelper.Position(item);
            // The drag distance is removed before the move, so the container does not add the drag
            // offset a second time. The exact position is set again just after.
            itemPos.X -= totalDistance.X;
            itemPos.Y -= totalDistance.Y;

            // Note: if we don't do this, then when we add the item, it will have the same offset
            // up in the new container. Probably worth creating an 'offset' value for the position
            // overall.
            ModelHelper.SetPosition(item, itemPos);

            // The position set after this call is the one that counts. Changing the order would
            // leave the pre-move position in the model.
            container.MoveItem(item, false);

            ModelHelper.SetPosition(item, newContainerPos);

            if (parentCanvas != null) {
                parentCanvas.Children.Remove(rep.Representation);
            }

            // Add the item's new representation
            IItemRepresentation newRep = AddVisualForItem(item, containerRegion);

            // If the representation is selected, then update it
            foreach (SelectedItemHighlight selectedRep in m_SelectedItems) {
                // The highlight keeps the old representation until it is pointed at the new one.
                // Layout is updated first so the new element has a position to measure.
                if (selectedRep.SelectedItem == rep) {
                    m_ItemCanvas.UpdateLayout();
                    selectedRep.SelectedItem = newRep;
                }
            }

            return true;
        }

        /// <summary>
        /// Clear the selected items
        /// </summary>
        public void ClearSelection() {
            // The selection change is committed before the highlights are removed.
            CommitSelectionChange();

            foreach (SelectedItemHighlight sel in m_SelectedItems) {
                m_ItemCanvas.Children.Remove(sel);
            }
            m_SelectedItems.Clear();

            m_ItemProperties.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Starts any changes caused by changing the selection
        /// </summary>
        public void StartSelectionChanges() {
            // Only one selection change is open at a time; further calls do nothing.
            if (m_SelectionChange != null) {
                return;
            }
            m_SelectionChange = CurrentPage.BeginChange();
        }

        /// <summary>
        /// Commits any changes caused by changing the selection
        /// </summary>
        public void CommitSelectionChange() {
            CommitSelectionChange(CurrentPage);
        }

        /// <summary>
        /// Commits any changes caused by changing the selection against the page they were made on
        /// </summary>
        private void CommitSelectionChange(ISketchPage currentPage) {
            // Commit any change to the selection that might have happened
            if (m_SelectionChange == null) {
                return;
            }

            // With no page there is nothing to record the change against, so it is dropped.
            if (currentPage == null) {
                m_SelectionChange = null;
                return;
            }

            currentPage.EndChange(m_SelectionChange);

            if (!m_SelectionChange.Empty) {
                currentPage.ChangeManager.AddChange(m_SelectionChange, "Edit selection");
            }

            m_SelectionChange = null;
        }

        /// <summary>
        /// Repositions the item properties popup
        /// </summary>
        private void RepositionPropertiesPopup() {
            // The popup only appears for a single selection, so the union below only ever covers
            // that one item.
            if (m_SelectedItems.Count != 1) {
                m_ItemProperties.Props = null;
                m_ItemProperties.Visibility = Visibility.Hidden;
                return;
            }

            Point selPos = m_SelectedItems[0].SelectedItem.Representation.TranslatePoint(new Point(0, 0), m_ItemCanvas);
            Rect selectionBounds = new Rect(selPos.X, selPos.Y, 0, 0);

            foreach (SelectedItemHighlight highlightedItem in m_SelectedItems) {
                selPos = highlightedItem.SelectedItem.Representation.TranslatePoint(new Point(0, 0), m_ItemCanvas);
                selectionBounds.Union(new Rect(selPos.X, selPos.Y, highlightedItem.SelectedItem.Representation.ActualWidth, highlightedItem.SelectedItem.Representation.ActualHeight));
            }

            Size propSize = new Size(m_ItemProperties.ActualWidth, m_ItemProperties.ActualHeight);

            Point selBottomLeft = m_ItemCanvas.TranslatePoint(selectionBounds.Location, m_PropertiesCanvas);
            // The popup is centred horizontally over the selection and placed 8 px above it.
            Point propPos = new Point(selBottomLeft.X + (selectionBounds.Width - propSize.Width) / 2, selBottomLeft.Y - propSize.Height - 8);

            // If there is no room above, the popup goes 8 px below the selection. If that runs
            // past the canvas bottom, it is placed at the selection's top.
            if (propPos.Y < 0) {
                m_ItemProperties.Orientation = PropertiesOrientation.Below;
                propPos.Y = selBottomLeft.Y + selectionBounds.Height + 8;

                if (propPos.Y + propSize.Height > m_ItemCanvas.ActualHeight) {
                    propPos.Y = selBottomLeft.Y;
                }
            } else {
                m_ItemProperties.Orientation = PropertiesOrientation.Above;
            }

            Canvas.SetLeft(m_ItemProperties, propPos.X);
            Canvas.SetTop(m_ItemProperties, propPos.Y);

            m_ItemProperties.Props = m_SelectedItems[0].SelectedItem.ItemProperties;

            // The popup stays hidden while the button is held, except within 100 ms of the press.
            if (!m_MouseDown || DateTime.Now - m_LastClickTime < TimeSpan.FromMilliseconds(100)) {
                m_ItemProperties.Visibility = Visibility.Visible;
            } else {
                m_ItemProperties.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Adds an item to the selection
        /// </summary>
        public void AddSelectedItem(IItemRepresentation clicked) {
            StartSelectionChanges();

            SelectedItemHighlight highlight = new SelectedItemHighlight();
            // Highlights are kept above every item.
            Panel.SetZIndex(highlight, Int32.MaxValue);
            m_ItemCanvas.Children.Add(highlight);

            highlight.SelectedItem = clicked;
            m_SelectedItems.Add(highlight);

            RepositionPropertiesPopup();
        }

        /// <summary>
        /// Removes an item from the selection
        /// </summary>
        public void RemoveSelectedItem(IItemRepresentation clicked) {
            int foundIndex = -1;
            for (int x = 0; x < m_SelectedItems.Count; ++x) {
                if (m_SelectedItems[x].SelectedItem == clicked) {
                    foundIndex = x;
                    break;
                }
            }

            if (foundIndex < 0) {
                // Not found
                return;
            }

            // The highlight is removed without committing the selection change, so it stays open.
            m_ItemCanvas.Children.Remove(m_SelectedItems[foundIndex]);
            m_SelectedItems.RemoveAt(foundIndex);
        }

        #endregion
        #region Adding new items via the palette

        /// <summary>
        /// Adds a 'palette' item to this page
        /// </summary>
        public void AddFromPalette(DragEventArgs e, IItemRepresentation paletteRep) {
            ISketchPage currentPage = CurrentPage;

            CommitSelectionChange();

            IChange changeObj = currentPage.BeginChange();

            try {
                Point dropPoint = e.GetPosition(this);
                ContainedItemRegion container = ContainerItemAtPoint(dropPoint, m_ItemCanvas, false);
                ISketchItem newItem;

                // A drop inside a container is converted into that container's coordinates and
                // added there. Layout is updated so the new element can be measured.
                if (container != null) {
                    dropPoint = m_ItemCanvas.TranslatePoint(dropPoint, container);
                    newItem = container.Item.RepresentedItem.AddItem(paletteRep.RepresentedItem.Type, dropPoint);
                    m_ItemCanvas.UpdateLayout();
                } else {
                    newItem = currentPage.AddItem(paletteRep.RepresentedItem.Type, dropPoint);
                }

                newItem.Text = paletteRep.RepresentedItem.Text;

                // Set the default size of this item
                newItem.Width = paletteRep.PreferredSize.Width;
                newItem.Height = paletteRep.PreferredSize.Height;

                // Update our contents
                UpdateToPage(currentPage, false);

                // Select this item
                SelectedItems = new [] { newItem };
            } finally {
                currentPage.EndChange(changeObj);
                currentPage.ChangeManager.AddChange(changeObj, "Create");

                StartSelectionChanges();
            }
        }

        /// <summary>
        /// Triggered when something is dropped on the item canvas: a palette item is added to the page
        /// </summary>
        private void DropFromPalette(object sender, DragEventArgs e) {
            // The palette stores its item under the name of the item's type
            foreach (string format in e.Data.GetFormats()) {
                IItemRepresentation paletteRep = e.Data.GetData(format) as IItemRepresentation;

                if (paletteRep != null) {
                    AddFromPalette(e, paletteRep);
                    e.Handled = true;
                    return;
                }
            }
        }

        #endregion
        #region Editing text

        /// <summary>
        /// The currently active text box
        /// </summary>
        private TextBox m_EditTextBox = null;

        /// <summary>
        /// The item for the active text box
        /// </summary>
        private IItemRepresentation m_EditItem = null;

        /// <summary>
        /// The index of the text that we're editing on the selected item
        /// </summary>
        private int m_EditTextIndex = 0;

        /// <summary>
        /// Ends editing text in the active edit control
        /// </summary>
        private void EndTextEditing() {
            ISketchPage currentPage = CurrentPage;

            // Finish updating this text item if there's an active text box
            if (m_EditTextBox != null) {
                // Record the change if we have an edit item
                if (m_EditItem != null) {
                    // End any change that might be in place
                    CommitSelectionChange();

                    // Update the text value for this item
                    IChange editChange = currentPage.BeginChange();

                    // An index inside the extra-text list edits that entry and marks it selected;
                    // any other index edits the main text.
                    if (m_EditTextIndex >= 0 && m_EditItem.RepresentedItem.ExtendedProperties.ExtraText != null && m_EditTextIndex < m_EditItem.RepresentedItem.ExtendedProperties.ExtraText.ExtraText.Count) {
                        // Edit one of the extended properties
                        m_EditItem.RepresentedItem.ExtendedProperties.ExtraText.SelectedItem = m_EditTextIndex;
                        m_EditItem.RepresentedItem.ExtendedProperties.ExtraText.ExtraText[m_EditTextIndex] = m_EditTextBox.Text;
                    } else {
                        // Edit the main text
                        m_EditItem.RepresentedItem.Text = m_EditTextBox.Text;
                    }

                    // Deal with the change record (only if an edit occurred)
                    currentPage.EndChange(editChange);
                    if (!editChange.Empty) {
                        currentPage.ChangeManager.AddChange(editChange, "Edit Text");
                    }

                    // Start the selection change again
                    StartSelectionChanges();
                }

                // Update the representation
                UpdateToPage(currentPage, false);

                // No active text box (signifies that we're not editing the text any more)
                m_ItemCanvas.Children.Remove(m_EditTextBox);
                m_EditTextBox = null;
            }

            // In any case, close the edit item
            m_EditItem = null;
        }

        /// <summary>
        /// Edits a text region
        /// </summary>
        void EditTextRegion(EditableTextRegion region) {
            if (region == null) {
                return;
            }
            if (region.Item == null) {
                return;
            }

            // End any existing editing
            EndTextEditing();

            // Create the edit text box
            TextBox textBox = new TextBox();

            // Add it as a child of the canvas
            m_ItemCanvas.Children.Add(textBox);

            // Initialise it with the region's data
            string text = region.Item.RepresentedItem.Text;

            if (region.TextIndex >= 0 && region.Item.RepresentedItem.ExtendedProperties.ExtraText != null && region.TextIndex < region.Item.RepresentedItem.ExtendedProperties.ExtraText.ExtraText.Count) {
                // We're editing one of the extended properties
                text = region.Item.RepresentedItem.ExtendedProperties.ExtraText.ExtraText[region.TextIndex];
            }

            textBox.Text = text;
            textBox.HorizontalContentAlignment = region.TextHorizontalAlignment;
            textBox.VerticalContentAlignment = region.TextVerticalAlignment;
            textBox.TextWrapping = region.TextWrapping;

            double textWidth = region.ActualWidth;
            double textHeight = region.ActualHeight;
            bool isMultiline = region.Multiline;

            // Minimum editor size is 32 by 20, so empty or tiny regions can still be typed into.
            if (textWidth < 32) {
                textWidth = 32;
            }
            if (textHeight < 20) {
                textHeight = 20;
            }

            // Size and position it
            textBox.Width = textWidth;
            textBox.Height = textHeight;

            // The multiline flag is captured at creation time, so it applies to this text box
            // only.
            textBox.PreviewKeyDown += (a, b) => TextEditKeyDown(a, b, isMultiline);
            textBox.LostFocus += TextEditLostFocus;
            // Return is accepted so multiline regions can take new lines; single-line regions end
            // editing in the key handler instead.
            textBox.AcceptsReturn = true;

            Point boxLocation = region.TranslatePoint(new Point(0, 0), m_ItemCanvas);
            Point boxBottom = region.TranslatePoint(new Point(0, region.ActualHeight), m_ItemCanvas);

            Canvas.SetLeft(textBox, boxLocation.X);
            // Centres the editor vertically on the region. Example: a region 10 high with the 20
            // minimum gives floor((10 - 20) / 2) = -5.
            Canvas.SetTop(textBox, boxLocation.Y + Math.Floor((boxBottom.Y - boxLocation.Y - textHeight) / 2));

            Panel.SetZIndex(textBox, Int32.MaxValue);
            textBox.Focus();

            // Update the 'live' information
            m_EditTextBox = textBox;
            m_EditItem = region.Item;
            m_EditTextIndex = region.TextIndex;
        }

        /// <summary>
        /// Called when the text editing box loses focus
        /// </summary>
        void TextEditLostFocus(object sender, RoutedEventArgs e) {
            EndTextEditing();
        }

        /// <summary>
        /// Handles the user hitting enter/escape while editing text
        /// </summary>
        void TextEditKeyDown(object sender, KeyEventArgs e, bool multiline) {
            // Return or Escape with no modifiers ends editing in single-line regions. Escape also
            // keeps the typed text, because EndTextEditing always saves.
            if (!multiline && Keyboard.Modifiers == ModifierKeys.None) {
                if (e.Key == Key.Return || e.Key == Key.Escape) {
                    EndTextEditing();
                    e.Handled = true;
                }
            }
        }

        #endregion
        #region Snapline storage

        /// <summary>
        /// Used for converting points from child items to the item canvas
        /// </summary>
        Point ConvertPoint(IItemRepresentation rep, Point p) {
            ISketchItem parentItem = rep.RepresentedItem.Container as ISketchItem;

            if (parentItem == null) {
                return p;
            }

            Point parentOrigin;
            // Origins of container canvases are cached by the identifier of the parent item.
            // Anything that moves a container must remove its entry, and InvalidateCachesForItem
            // does this for an item and all its descendants.
            if (!m_CanvasOriginPoint.TryGetValue(parentItem.Identifier, out parentOrigin)) {
                // Look up the point on the canvas where the origin was
                Canvas parentCanvas = rep.Representation.Parent as Canvas;

                // A representation that is not yet in a canvas falls back to the parent's
                // container region.
                if (parentCanvas == null) {
                    IItemRepresentation parentRep = RepresentationForItem(parentItem);

                    if (parentRep != null) {
                        parentCanvas = parentRep.ContainerRegion;
                    }
                }

                // With no canvas to measure against, the point is returned unchanged in
                // parent-local coordinates.
                if (parentCanvas == null) {
                    return p;
                }
                
                parentOrigin = parentCanvas.TranslatePoint(new Point(0, 0), m_ItemCanvas);
                m_CanvasOriginPoint[parentItem.Identifier] = parentOrigin;
            }

            return new Point(p.X + parentOrigin.X, p.Y + parentOrigin.Y);
        }

        /// <summary>
        /// Invalidates the cached position of the selected item's representation
        /// </summary>
        private void InvalidateCachesForItem(ISketchItem item) {
            if (item == null) {
                return;
            }

            m_CanvasOriginPoint.Remove(item.Identifier);

            foreach (ISketchItem child in item.Items) {
                InvalidateCachesForItem(child);
            }
        }

        /// <summary>
        /// Removes any item position caches
        /// </summary>
        private void ClearCaches() {
            m_CanvasOriginPoint.Clear();
        }

        /// <summary>
        /// Converts a snapline to a snapline on the canvas
        /// </summary>
        ISnapLine ConvertSnapline(ISnapLine snapLine, IItemRepresentation rep) {
            if (rep == null) {
                return snapLine;
            }

            Point transOrigin = ConvertPoint(rep, snapLine.Origin);

            if (snapLine.Orientation == SnapOrientation.Horizontal) {
                // Position is a single coordinate, so it is converted as a point on the matching
                // axis and only that component is kept.
                return new HorizontalSnapLine(ConvertPoint(rep, new Point(0, snapLine.Position)).Y, transOrigin, snapLine.Edges);
            } else if (snapLine.Orientation == SnapOrientation.Vertical) {
                return new VerticalSnapLine(ConvertPoint(rep, new Point(snapLine.Position, 0)).X, transOrigin, snapLine.Edges);
            } else {
                return snapLine;
            }
        }

        /// <summary>
        /// Collects the snap lines in a canvas
        /// </summary>
        IEnumerable<ISnapLine> SnaplinesInCanvas(Canvas source, Dictionary<int, int> selectedIds) {
            foreach (UIElement element in source.Children) {
                ISnapLineSource lineSource = element as ISnapLineSource;

                if (lineSource != null) {
                    // Get the item for this element
                    IItemRepresentation itemRep = element as IItemRepresentation;

                    if (itemRep != null) {
                        // Exclude the item being dragged and any children
                        bool isSelected = true;
                        // Selected items add none of their own lines, so a dragged item never
                        // snaps to itself.
                        if (!selectedIds.ContainsKey(itemRep.RepresentedItem.Identifier)) {
                            isSelected = false;
                        }

                        if (!isSelected) {
                            foreach (ISnapLine snapLine in lineSource.SnapLines) {
                                yield return ConvertSnapline(snapLine, itemRep);
                            }
                        }

                        // While dragging the size handle, we also want to include the current point of the size handle as a target for snapping
                        if (isSelected && m_DraggingSizeHandle) {
                            ISketchItem item = itemRep.RepresentedItem;
                            Point pos = ModelHelper.Position(item);

                            if (item.PreferredWidth >= 1) {
                                VerticalSnapLine newSnapline = new VerticalSnapLine(pos.X + item.PreferredWidth, pos, SnapEdge.Far);
                                yield return ConvertSnapline(newSnapline, itemRep);
                            }
                            if (item.PreferredHeight >= 1) {
                                HorizontalSnapLine newSnapline = new HorizontalSnapLine(pos.Y + item.PreferredHeight, pos, SnapEdge.Far);
                                yield return ConvertSnapline(newSnapline, itemRep);
                            }
                        }

                        // Include the snap lines of any child items
                        if (!isSelected || m_DraggingSizeHandle) {
                            if (itemRep.ContainerRegion != null && itemRep.ContainerRegion.Visibility != Visibility.Hidden) {
                                foreach (ISnapLine childLine in SnaplinesInCanvas(itemRep.ContainerRegion, selectedIds)) {
                                    // Exclude any child snap lines from the item being dragged
                                    if (isSelected && (childLine.Edges & SnapEdge.SnapNear) != 0) {
                                        continue;
                                    }

                                    yield return childLine;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the snap lines for this source
        /// </summary>
        public IEnumerable<ISnapLine> SnapLines {
            get {
                // Index the IDs for the selected elements
                Dictionary<int, int> selectedIds = new Dictionary<int,int>();

                foreach (SelectedItemHighlight rep in m_SelectedItems) {
                    selectedIds[rep.SelectedItem.RepresentedItem.Identifier] = rep.SelectedItem.RepresentedItem.Identifier;
                }

                // Gather material for the snap lines
                foreach (ISnapLine line in SnaplinesInCanvas(m_ItemCanvas, selectedIds)) {
                    yield return line;
                }

                // The center of this control is an implicit snap line
                Point center = new Point(m_ItemCanvas.ActualWidth / 2, m_ItemCanvas.ActualHeight / 2);
                yield return new HorizontalSnapLine(center.Y, center, SnapEdge.Center);
                yield return new VerticalSnapLine(center.X, center, SnapEdge.Center);
                yield break;
            }
        }

        #endregion
        #region Property events
        
        /// <summary>
        /// Event that is triggered when a property of this object changes
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Triggers the PropertyChanged event
        /// </summary>
        void OnPropertyChanged(string propertyName) {
            // Copies the handler to a local before the null check, so a handler removed on another
            // thread cannot be invoked as null.
            var triggerEvent = PropertyChanged;

            if (triggerEvent != null) {
                triggerEvent(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
        #region Context menu management

        /// <summary>
        /// Called when the user right-clicks (for a context menu event)
        /// </summary>
        void PreviewRightClick(object sender, MouseButtonEventArgs e) {
            // Work out what was clicked on
            IItemRepresentation itemRep = null;
            FrameworkElement clickedObject = e.OriginalSource as FrameworkElement;

            // Walks the visual tree, as the left-click walk does, so templates and data templates are crossed.
            while (clickedObject != null && clickedObject != this && itemRep == null) {
                itemRep = clickedObject as IItemRepresentation;
                clickedObject = VisualTreeHelper.GetParent(clickedObject) as FrameworkElement;
            }

            // Display the context menu item
            if (itemRep != null) {
                ItemContextMenu menu = new ItemContextMenu();

                // Reset the selection
                ClearSelection();
                AddSelectedItem(itemRep);

                menu.TargetItem = itemRep;
                menu.ItemDelete += ContextDeleteItem;
                menu.ItemUndoLocal += ContextUndoLocal;
                menu.ItemLinkDuplicatePage += ContextLinkDuplicate;
                menu.ItemLinkNewPage += ContextLinkNewPage;
                menu.ItemLinkFollow += ContextLinkFollow;
                menu.ItemLinkBreak += ContextLinkBreak;

                // Setting the menu here lets the default context menu opening show it for this
                // click. A click off any item clears it.
                ContextMenu = menu;
                e.Handled = true;
            } else {
                ContextMenu = null;
            }
        }

        /// <summary>
        /// Removes the link from an item
        /// </summary>
        void ContextLinkBreak(object sender, EventArgs e) {
            ISketchPage currentPage = CurrentPage;

            CommitSelectionChange();
            IChange linkChange = currentPage.BeginChange();

            try {
                ItemContextMenu contextMenu = (ItemContextMenu)sender;

                // Breaking the link is recorded as its own undo entry, and the selection change is
                // reopened even if this throws.
                contextMenu.TargetItem.RepresentedItem.ExtendedProperties.Link = null;
            } finally {
                currentPage.EndChange(linkChange);
                currentPage.ChangeManager.AddChange(linkChange, "Break Link");

                StartSelectionChanges();
            }
        }

        /// <summary>
        /// Follows the link for an item
        /// </summary>
        void ContextLinkFollow(object sender, EventArgs e) {
            ISketchPage currentPage = CurrentPage;
            ItemContextMenu contextMenu = (ItemContextMenu)sender;

            // No extended properties or no link means there is nothing to follow, and no change is
            // recorded.
            if (contextMenu.TargetItem.RepresentedItem.ExtendedProperties == null) {
                return;
            }

            if (contextMenu.TargetItem.RepresentedItem.ExtendedProperties.Link == null) {
                return;
            }

            // Follow to the new page
            ISketchPage linkedPage = currentPage.Document.PageWithId(contextMenu.TargetItem.RepresentedItem.ExtendedProperties.Link.LinkedPage);
            if (linkedPage != null) {
                OnFollowLink(linkedPage);
            }
        }

        /// <summary>
        /// Triggered when the user wants to link to a new page
        /// </summary>
        void ContextLinkNewPage(object sender, EventArgs e) {
            ISketchPage currentPage = CurrentPage;

            CommitSelectionChange();
            IChange linkChange = currentPage.BeginChange();

            try {
                ItemContextMenu contextMenu = (ItemContextMenu)sender;

                // Create a new page
                ISketchPage newPage = currentPage.Document.AddPage();
                // The new page is made a child of this one, so its parent preview shows this page.
                newPage.Parent = currentPage;

                // Point to it
                contextMenu.TargetItem.RepresentedItem.ExtendedProperties.Link = new ItemLink(newPage.Identifier);

                // Follow to the new page
                OnNewPage(newPage);
            } finally {
                currentPage.EndChange(linkChange);
                currentPage.ChangeManager.AddChange(linkChange, "Link to New Page");

                StartSelectionChanges();
            }
        }

        /// <summary>
        /// Triggered when the user wants to link to a new page created by duplicating this one
        /// </summary>
        void ContextLinkDuplicate(object sender, EventArgs e) {
            ISketchPage currentPage = CurrentPage;

            CommitSelectionChange();
            IChange linkChange = currentPage.BeginChange();

            ISketchPage newPage;

            try {
                ItemContextMenu contextMenu = (ItemContextMenu)sender;

                // Create a new page
                newPage = currentPage.Document.AddPage();
                newPage.Parent = currentPage;

                newPage.Style = currentPage.Style;

                // Copy each item
                foreach (ISketchItem item in currentPage.Items) {
                    Point pos = ModelHelper.Position(item);
                    // Only top-level items are copied directly, and each keeps the same position
                    // as on the source page.
                    ISketchItem duplicatedItem = item.CopyToContainer(newPage);

                    // Offset the item by the same amount as the existing page
                    ModelHelper.SetPosition(duplicatedItem, pos);
                }

                // Point to it
                contextMenu.TargetItem.RepresentedItem.ExtendedProperties.Link = new ItemLink(newPage.Identifier);
            } finally {
                currentPage.EndChange(linkChange);
                currentPage.ChangeManager.AddChange(linkChange, "Link to Duplicate Page");

                StartSelectionChanges();
            }

            // Follow to the new page
            OnNewPage(newPage);
        }

        /// <summary>
        /// Triggered when the user wants to delete an item via the context menu
        /// </summary>
        void ContextDeleteItem(object sender, EventArgs e) {
            ISketchPage currentPage = CurrentPage;

            // Track another change
            CommitSelectionChange();
            IChange deleteChange = currentPage.BeginChange();

            try {
                // Remove the item
                ItemContextMenu contextMenu = (ItemContextMenu)sender;

                // The selection is cleared before removal, so no highlight points at the deleted
                // element.
                ClearSelection();
                contextMenu.TargetItem.RepresentedItem.Container.RemoveItem(contextMenu.TargetItem.RepresentedItem);
                UpdateToPage(currentPage, false);
            } finally {
                currentPage.EndChange(deleteChange);
                currentPage.ChangeManager.AddChange(deleteChange, "Delete");

                StartSelectionChanges();
            }
        }

        /// <summary>
        /// Triggered when the user wants to 'undo' a single item
        /// </summary>
        void ContextUndoLocal(object sender, EventArgs e) {
            ItemContextMenu contextMenu = (ItemContextMenu)sender;

            UndoInSelection(new [] { contextMenu.TargetItem.RepresentedItem });
        }

        #endregion
        #region Item finder

        /// <summary>
        /// Triggered when the editing ends on the item finder
        /// </summary>
        private void ItemFinderFinished(object sender, EventArgs e) {
            HideFinder();
        }

        /// <summary>
        /// Event handler for when an item is found
        /// </summary>
        private void FoundItem(object sender, ItemFoundEventArgs e) {
            ISketchPage currentPage = CurrentPage;

            CommitSelectionChange();

            IChange insertionChange = currentPage.BeginChange();

            try {
                ISketchItem template = e.TemplateItem;

                // Work out the top-left corner of the editor box
                Point editorPos = m_ItemFinder.TranslatePoint(new Point(0, 0), m_ItemCanvas);

                // Centres the new item where the finder stands. Example: a 320 by 240 finder at
                // 0,0 and a 100 by 50 item give 110,95.
                editorPos.X += m_ItemFinder.ActualWidth / 2;
                editorPos.Y += m_ItemFinder.ActualHeight / 2;

                editorPos.X = editorPos.X - (e.SuggestedSize.Width / 2);
                editorPos.Y = editorPos.Y - (e.SuggestedSize.Height / 2);

                editorPos.X = Math.Floor(editorPos.X);
                editorPos.Y = Math.Floor(editorPos.Y);

                // Create a new item
                ISketchItem newItem = template.CopyToContainer(currentPage);

                currentPage.SetPositionOfItem(newItem, editorPos);

                newItem.Text = template.Text;
                newItem.Width = e.SuggestedSize.Width;
                newItem.Height = e.SuggestedSize.Height;

                // Update the display
                UpdateToPage(currentPage, false);

                // Reparent the item if necessary
                ContainedItemRegion container = ContainerItemAtPoint(editorPos, m_ItemCanvas, false);
                if (container != null) {
                    ReparentItem(newItem, container.Item.RepresentedItem, container, new Point(0, 0));
                }

                // Select the new item last, so the selection change takes in none of the placement
                SelectedItems = new[] { newItem };
            } finally {
                currentPage.EndChange(insertionChange);
                currentPage.ChangeManager.AddChange(insertionChange, "Create");

                StartSelectionChanges();
            }
        }

        /// <summary>
        /// Shows the item finder at the specified position
        /// </summary>
        public void ShowFinder(KeyEventArgs e) {
            // Normalise the mouse position
            Point mousePos = Mouse.GetPosition(m_PropertiesCanvas);
            Point location = mousePos;

            // Centre the position on the mouse pointer, then bring it back on screen as necessary
            location.X = Math.Floor(mousePos.X - m_ItemFinder.Width / 2);
            location.Y = Math.Floor(mousePos.Y - m_ItemFinder.Height / 2);

            if (location.X + m_ItemFinder.Width > ActualWidth) {
                location.X = ActualWidth - m_ItemFinder.Width;
            }
            if (location.Y + m_ItemFinder.Height > ActualHeight) {
                location.Y = ActualHeight - m_ItemFinder.Height;
            }
            if (location.X < 0) {
                location.X = 0;
            }
            if (location.Y < 0) {
                location.Y = 0;
            }

            Canvas.SetLeft(m_ItemFinder, location.X);
            Canvas.SetTop(m_ItemFinder, location.Y);

            // Animate the item finder if necessary
            if (m_ItemFinder.Visibility == Visibility.Hidden || m_ItemFinder.Visibility == Visibility.Collapsed) {
                ScaleTransform trans = new ScaleTransform(1, 1, m_ItemFinder.Width / 2, m_ItemFinder.Height / 2);
                m_ItemFinder.RenderTransform = trans;

                DoubleAnimation scaleUp = new DoubleAnimation() {
                    From = 0,
                    To = 1,
                    Duration = TimeSpan.FromSeconds(0.15),
                    AccelerationRatio = 0.5,
                    DecelerationRatio = 0.5
                };
                DoubleAnimation scaleAcross = new DoubleAnimation() {
                    From = 0,
                    To = 1,
                    Duration = TimeSpan.FromSeconds(0.15),
                    AccelerationRatio = 0.5,
                    DecelerationRatio = 0.5,
                };

                trans.BeginAnimation(ScaleTransform.ScaleXProperty, scaleUp);
                trans.BeginAnimation(ScaleTransform.ScaleYProperty, scaleAcross);
            }

            // Clearing first means setting the key text always counts as a change, even when it
            // equals the previous text.
            m_ItemFinder.Text = "";
            // Seeds the search with the key that opened the finder, upper case only when Shift
            // alone is held.
            m_ItemFinder.Text = Keyboard.Modifiers == ModifierKeys.Shift ? e.Key.ToString().ToUpperInvariant() : e.Key.ToString().ToLowerInvariant();

            m_ItemFinder.Visibility = Visibility.Visible;
            m_ItemFinder.Focus();
        }

        /// <summary>
        /// Hides the item finder
        /// </summary>
        public void HideFinder() {
            if (m_ItemFinder.Visibility == Visibility.Visible) {
                ScaleTransform trans = new ScaleTransform(1, 1, m_ItemFinder.Width / 2, m_ItemFinder.Height / 2);
                m_ItemFinder.RenderTransform = trans;

                DoubleAnimation scaleUp = new DoubleAnimation() {
                    From = 1,
                    To = 0,
                    Duration = TimeSpan.FromSeconds(0.15),
                    AccelerationRatio = 0.5,
                    DecelerationRatio = 0.5
                };
                DoubleAnimation scaleAcross = new DoubleAnimation() {
                    From = 1,
                    To = 0,
                    Duration = TimeSpan.FromSeconds(0.15),
                    AccelerationRatio = 0.5,
                    DecelerationRatio = 0.5,
                };

                // The finder is collapsed only after the scale-out ends, so the animation can be
                // seen.
                scaleAcross.Completed += (a, b) => {
                    m_ItemFinder.Visibility = Visibility.Collapsed;
                };

                trans.BeginAnimation(ScaleTransform.ScaleXProperty, scaleUp);
                trans.BeginAnimation(ScaleTransform.ScaleYProperty, scaleAcross);
            }
        }

        #endregion
        #region Undo/redo

        /// <summary>
        /// Saves the selection as a series of change identifiers
        /// </summary>
        /// <returns></returns>
        private IEnumerable<Guid> SaveSelection() {
            List<Guid> selectedChanges = new List<Guid>();

            foreach (SelectedItemHighlight item in m_SelectedItems) {
                // Change identifiers are saved instead of representations, because undo and redo
                // rebuild the elements.
                selectedChanges.Add(item.SelectedItem.RepresentedItem.ChangeIdentifier);
            }

            return new System.Collections.ObjectModel.ReadOnlyCollection<Guid>(selectedChanges);
        }

        /// <summary>
        /// Restores a previously saved item selection (by object IDs)
        /// </summary>
        private void RestoreSelection(IEnumerable<Guid> selection) {
            ISketchPage currentPage = CurrentPage;

            ClearSelection();

            foreach (Guid changeId in selection) {
                // Items that the change manager can no longer find, or that have no element, are
                // left out of the restored selection.
                ISketchItem targetItem = currentPage.ChangeManager.FindTarget(changeId) as ISketchItem;

                if (targetItem != null) {
                    IItemRepresentation rep = RepresentationForItem(targetItem);

                    if (rep != null) {
                        AddSelectedItem(rep);
                    }
                }
            }
        }

        /// <summary>
        /// Triggered when the user requests an 'undo' command in the main window
        /// </summary>
        public void Undo() {
            CommitSelectionChange();
            ISketchPage currentPage = CurrentPage;

            if (currentPage == null) {
                return;
            }

            // Preserve the selection so that undo doesn't clear it
            IEnumerable<Guid> savedSelection = SaveSelection();
            // Clearing commits and removes the highlights before the model is rolled back, so no
            // highlight refers to a stale element.
            ClearSelection();

            if (currentPage.ChangeManager.Undo()) {
                m_ItemProperties.Props = null;
                UpdateToPage(currentPage, false);
            }

            // Restore the selection (in case undo forgot to re-select some stuff)
            RestoreSelection(savedSelection);
        }

        /// <summary>
        /// Triggered when the user requests a 'redo' command in the main window
        /// </summary>
        public void Redo() {
            CommitSelectionChange();
            ISketchPage currentPage = CurrentPage;

            if (currentPage == null) {
                return;
            }

            // Preserve the selection so that undo doesn't clear it
            IEnumerable<Guid> savedSelection = SaveSelection();
            ClearSelection();

            if (currentPage.ChangeManager.Redo()) {
                m_ItemProperties.Props = null;
                UpdateToPage(currentPage, false);
            }

            // Restore the selection (in case undo forgot to re-select some stuff)
            RestoreSelection(savedSelection);
        }
        
        /// <summary>
        /// Undoes all the previous changes involving the current selection
        /// </summary>
        public void UndoInSelection() {
            CommitSelectionChange();

            // Get the most recent change involving a member of the current selection
            IEnumerable<ISketchItem> selectedItems = m_SelectedItems.Select(item => item.SelectedItem.RepresentedItem);
            UndoInSelection(selectedItems);
        }

        /// <summary>
        /// Undoes all the previous changes involving the current selection
        /// </summary>
        public void UndoInSelection(IEnumerable<ISketchItem> items) {
            CommitSelectionChange();

            if (!items.Any()) {
                return;
            }

            // Only the first item's most recent change is undone. Guid.Empty means it has none.
            IChangeable item = items.FirstOrDefault();

            if (item == null) {
                // Can't undo in the selection (nothing to undo)
                return;
            }

            // Use the change manager from the item to get the most recent change
            var currentPage = CurrentPage;
            var recentChange = currentPage.ChangeManager.MostRecentChangeForTarget(item.ChangeIdentifier);

            if (recentChange == Guid.Empty) {
                return;
            }

            // Preserve the selection so that undo doesn't clear it
            IEnumerable<Guid> savedSelection = SaveSelection();
            ClearSelection();

            if (currentPage.ChangeManager.UndoOnly(recentChange, item.ChangeIdentifier, true)) {
                UpdateToPage(currentPage, false);
            }

            // Restore the selection (in case undo forgot to re-select some stuff)
            RestoreSelection(savedSelection);
        }

        #endregion

        /// <summary>
        /// Goes to the parent page of the current page
        /// </summary>
        private void GoToParent(object sender, MouseButtonEventArgs e) {
            ISketchPage currentPage = CurrentPage;

            if (currentPage == null) {
                return;
            }

            if (currentPage.Parent == null) {
                return;
            }

            // Only a double-click goes to the parent page.
            if (e.ClickCount != 2) {
                return;
            }

            OnFollowLink(currentPage.Parent);
        }
    }
}

/*
 * Model node for one sketch item that is also a container for child items. Text, Width, Height and
 * Locked are dependency properties whose shared callback records a DependencyChange through
 * AddChange and raises PropertyChanged. ExtendedProperties is a read-only dependency property
 * backed by a field. Children are held in two index-aligned lists, one of items and one of their
 * positions, and each add, remove, reorder or move records a change object as it edits them.
 * Identifiers and change propagation go up to m_Page, so AddItem, GetNextIdentifier and SnapLines
 * need a container.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using UISketch.Changes;
using UISketch.Changes.Interface;
using UISketch.Items;
using UISketch.Model.Changes;

namespace UISketch.Model.Basic {
    internal class SketchItem: DependencyChangeable, IInternalSketchItem, IInternalSketchItemContainer {
        private readonly int m_Identifier;
        /// <summary>
        /// m_Items and m_ItemPosition are parallel: index i in both describes the same child, so
        /// every insert or removal must touch both lists.
        /// </summary>
        private readonly List<ISketchItem> m_Items = new List<ISketchItem>();
        private readonly List<Point> m_ItemPosition = new List<Point>();
        /// <summary>
        /// The container this item sits in, which may itself be a SketchItem; only SetContainer
        /// replaces it after construction.
        /// </summary>
        private IInternalSketchItemContainer m_Page;
        private readonly string m_Type;

        /// <summary>
        /// The field initializer has already created m_ExtendedProperties, so it can be stored
        /// through the read-only key. m_Page is assigned before the Width and Height setters, whose
        /// callback records DependencyChanges. Text = "" matches the default and so returns early
        /// without recording.
        /// </summary>
        public SketchItem(int identifier, IInternalSketchItemContainer page, string type) {
            SetValue(ExtendedPropertiesProperty, m_ExtendedProperties);
            m_ExtendedProperties.SetPropagator(this);
            m_Identifier = identifier;
            m_Page = page;
            m_Type = type;
            Text = "";
            Width = 100.0;
            Height = 100.0;
        }

        /// <summary>
        /// Only the listed types get subclasses; every other type string, such as "Label" or
        /// "TextBox", becomes a plain SketchItem.
        /// </summary>
        internal static SketchItem CreateItem(int identifier, IInternalSketchItemContainer page, string itemType) {
            switch(itemType) {
            case "Button": return new ButtonItem(identifier, page, itemType);
            case "ComboBox": return new ComboBoxItem(identifier, page, itemType);
            case "GroupBox": return new GroupBoxItem(identifier, page, itemType);
            case "Image": return new ImageItem(identifier, page, itemType);
            case "ScrollRegion": return new ScrollRegionItem(identifier, page, itemType);
            case "TabView": return new TabViewItem(identifier, page, itemType);
            case "Window": return new WindowItem(identifier, page, itemType);
            default:
                return new SketchItem(identifier, page, itemType);
            }
        }

        public bool Locked {
            get { return (bool?)GetValue(LockedProperty) ?? false; }
            set { SetValue(LockedProperty, value); }
        }

        public ISketchItemContainer Container {
            get { return m_Page; }
        }

        public int Identifier {
            get { return m_Identifier; }
        }

        /// <summary>
        /// Only rebinds the container reference; removing the item from the old container's lists
        /// is left to MoveItem.
        /// </summary>
        public void SetContainer(IInternalSketchItemContainer newContainer) {
            if (newContainer == null)
                throw new ArgumentNullException("newContainer");
            m_Page = newContainer;
        }

        public string Type {
            get { return m_Type; }
        }

        /// <summary>
        /// The duplicate is created through newPage.AddItem, so it gets a new identifier and starts
        /// at (0,0). Scalar values are copied, and each extended property is passed through Clone,
        /// with null kept as null. Children are then copied recursively into the duplicate, and
        /// each is given its original offset through ModelHelper.SetPosition.
        /// </summary>
        public virtual ISketchItem CopyToContainer(ISketchItemContainer newPage) {
            if (newPage == null)
                throw new ArgumentNullException("newPage");

            var dup = newPage.AddItem(Type, new Point());

            dup.Text = Text;
            dup.Width = Width;
            dup.Height = Height;
            dup.Locked = Locked;

            dup.ExtendedProperties.Background = ExtendedProperties.Background == null ? null : ExtendedProperties.Background.Clone();
            dup.ExtendedProperties.Foreground = ExtendedProperties.Foreground == null ? null : ExtendedProperties.Foreground.Clone();
            dup.ExtendedProperties.State = ExtendedProperties.State == null ? null : ExtendedProperties.State.Clone();
            dup.ExtendedProperties.ImageProperties = ExtendedProperties.ImageProperties == null ? null : ExtendedProperties.ImageProperties.Clone();
            dup.ExtendedProperties.Link = ExtendedProperties.Link == null ? null : ExtendedProperties.Link.Clone();
            dup.ExtendedProperties.TextStyle = ExtendedProperties.TextStyle == null ? null : ExtendedProperties.TextStyle.Clone();
            dup.ExtendedProperties.ExtraText = ExtendedProperties.ExtraText == null ? null : ExtendedProperties.ExtraText.Clone();

            if(Items != null) {
                // One index walks both parallel lists, pairing each child with its stored
                // position.
                for(int indexOfEntry = 0; indexOfEntry<m_Items.Count; indexOfEntry++) {
                    var childItem = m_Items[indexOfEntry];
                    var childPos = m_ItemPosition[indexOfEntry];
                    var newChild = childItem.CopyToContainer(dup);
                    ModelHelper.SetPosition(newChild, childPos);
                    if(childItem.Container != null) {
                        newPage.SetOrderForItem(newChild, childItem.Container.OrderForItem(childItem));
                    }
                }
            }
            return dup;
        }

        public string Text {
            get { return GetValue(TextProperty) as string; }
            set {
                // Returns early on an equal value, so assigning the same text records no change
                // and raises no PropertyChanged.
                if(Equals(Text, value))
                    return;
                SetValue(TextProperty, value);
            }
        }

        public double Width {
            // GetValue returns a boxed object; the nullable cast with ?? yields 0.0 if no double
            // is stored.
            get { return (double?)GetValue(WidthProperty) ?? 0.0; }
            set { SetValue(WidthProperty, value); }
        }

        public double Height {
            get { return (double?)GetValue(HeightProperty) ?? 0.0; }
            set { SetValue(HeightProperty, value); }
        }

        /// <summary>
        /// All four properties register NotifyPropertyChanged, so every effective value change
        /// becomes a recorded change.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text",
                                        typeof(string),
                                        typeof(SketchItem),
                                        new PropertyMetadata("", NotifyPropertyChanged));

        public static readonly DependencyProperty WidthProperty =
            DependencyProperty.Register("Width",
                                        typeof(double),
                                        typeof(SketchItem),
                                        new PropertyMetadata(0.0, NotifyPropertyChanged));

        public static readonly DependencyProperty HeightProperty =
            DependencyProperty.Register("Height",
                                        typeof(double),
                                        typeof(SketchItem),
                                        new PropertyMetadata(0.0, NotifyPropertyChanged));

        public static readonly DependencyProperty LockedProperty =
            DependencyProperty.Register("Locked",
                                        typeof(bool),
                                        typeof(SketchItem),
                                        new PropertyMetadata(false, NotifyPropertyChanged));

        /// <summary>
        /// Registered read-only with no metadata; the constructor sets it once through this key,
        /// and the CLR getter reads the field directly.
        /// </summary>
        public static readonly DependencyPropertyKey ExtendedPropertiesProperty =
            DependencyProperty.RegisterReadOnly("ExtendedProperties",
                                                typeof(ISketchItemExtendedProperties),
                                                typeof(SketchItem),
                                                null);

        private readonly ExtendedProperties m_ExtendedProperties = new ExtendedProperties();

        public ISketchItemExtendedProperties ExtendedProperties {
            get { return m_ExtendedProperties; }
        }

        public virtual double PreferredWidth {
            get { return 0.0; }
        }

        public virtual double PreferredHeight {
            get { return 0.0; }
        }

        /// <summary>
        /// The order is the index in m_Items; a non-child gives -1.
        /// </summary>
        public int OrderForItem(ISketchItem item) {
            return m_Items.IndexOf(item);
        }

        /// <summary>
        /// newOrder is the slot to insert before, clamped to 0..Count, and recorded in
        /// ItemOrderChange before the lists change. Moving forward subtracts one, because removal
        /// shifts later items. For [A,B,C], moving A to 3 gives index 2 and the result [B,C,A];
        /// moving A to 1 leaves the order unchanged. Non-children are ignored.
        /// </summary>
        public void SetOrderForItem(ISketchItem item, int newOrder) {
            if(!m_Items.Contains(item))
                return;
            if(newOrder < 0)
                newOrder = 0;
            if(newOrder > m_Items.Count)
                newOrder = m_Items.Count;

            AddChange(new ItemOrderChange(this, item, newOrder));

            int oldOrder = m_Items.IndexOf(item);
            if(newOrder > oldOrder)
                newOrder--;
            var pos = m_ItemPosition[oldOrder];
            m_Items.RemoveAt(oldOrder);
            m_ItemPosition.RemoveAt(oldOrder);
            m_Items.Insert(newOrder, item);
            m_ItemPosition.Insert(newOrder, pos);
        }

        /// <summary>
        /// Enumerates m_Items lazily, so adding or removing children while a caller is iterating
        /// makes the List enumerator throw.
        /// </summary>
        public IEnumerable<ISketchItem> Items {
            get {
                foreach(var item in m_Items)
                    yield return item;
            }
        }

        /// <summary>
        /// Does nothing if the item is already here or is not an IInternalSketchItem. With an
        /// internal old container, it records one MoveItemChange and removes the item through
        /// WillMove, which records nothing. Otherwise it calls item.Container.RemoveItem, so the
        /// item must already have a container, and records an add at the origin plus its restore
        /// state. The item is appended last at (0,0).
        /// </summary>
        public void MoveItem(ISketchItem item, bool undoing) {
            if(item == null)
                throw new ArgumentNullException("item");
            if(item.Container == this)
                return;
            var internalItem = item as IInternalSketchItem;
            if(internalItem == null)
                return;

            var oldContainer = item.Container as IInternalSketchItemContainer;
            var identifierChange = new IdentifierChange(item);
            if(oldContainer != null) {
                AddChange(new MoveItemChange(this, item, identifierChange));
                oldContainer.WillMove(item);
            } else {
                item.Container.RemoveItem(item);
                AddChange(new AddItemToContainerChange(this, item, new Point()));
                AddChange(new TargetedChange(item.GetRestoreState(), item.ChangeIdentifier));
            }
            internalItem.SetContainer(this);
            // While undoing, the IdentifierChange is still created, and handed to MoveItemChange
            // in the first branch, but it is not performed.
            if(!undoing) {
                identifierChange.Perform(item, new ContainerOracle(item));
            }
            m_Items.Add(item);
            m_ItemPosition.Add(new Point());
        }

        public ISketchItem AddItem(string itemType, Point position) {
            // The identifier comes from m_Page, so nested containers all draw from the same
            // top-level counter.
            var newItem = CreateItem(m_Page.GetNextIdentifier(), this, itemType);
            m_Items.Add(newItem);
            m_ItemPosition.Add(position);
            AddChange(new AddItemToContainerChange(this, newItem, position));
            return newItem;
        }

        private int IndexOfItem(ISketchItem item) {
            return m_Items.IndexOf(item);
        }

        /// <summary>
        /// A non-child yields (0,0), which callers cannot tell apart from a child at the origin.
        /// </summary>
        public Point PositionOfItem(ISketchItem item) {
            int index = IndexOfItem(item);
            if(index<0)
                return new Point();
            return m_ItemPosition[index];
        }

        public void SetPositionOfItem(ISketchItem item, Point position) {
            int index = IndexOfItem(item);
            if(index<0)
                return;
            // The change is recorded before the list is updated; for a non-child, nothing is
            // recorded.
            AddChange(new ItemPositionChange(item, position));
            m_ItemPosition[index] = position;
        }

        public void RemoveItem(ISketchItem item) {
            // The removal change is added before the membership check, so it is recorded even when
            // the item is not a child.
            AddChange(new RemoveItemFromContainerChange(this, item));
            int index = IndexOfItem(item);
            if(index<0)
                return;
            m_Items.RemoveAt(index);
            m_ItemPosition.RemoveAt(index);
        }

        /// <summary>
        /// Same list removal as RemoveItem but with no recorded change; MoveItem records its own
        /// MoveItemChange instead.
        /// </summary>
        public void WillMove(ISketchItem item) {
            int index = IndexOfItem(item);
            if(index < 0)
                return;
            m_Items.RemoveAt(index);
            m_ItemPosition.RemoveAt(index);
        }

        public int GetNextIdentifier() {
            return m_Page.GetNextIdentifier();
        }

        /// <summary>
        /// Changes climb the container chain and stop silently at an item with no container.
        /// </summary>
        public void PropagateChange(IChange change, IChangeable source) {
            if(m_Page != null) {
                m_Page.PropagateChange(change, source);
            }
        }

        /// <summary>
        /// Shared callback for Text, Width, Height and Locked: records old and new values, then
        /// raises PropertyChanged with the property's registered name, e.g. "Width".
        /// </summary>
        private static void NotifyPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            SketchItem item = d as SketchItem;
            if(item == null)
                return;
            item.AddChange(new DependencyChange(e.OldValue, e.NewValue, e.Property));
            item.OnPropertyChanged(e.Property.Name);
        }

        /// <summary>
        /// For each child, this adds the child at its current position and then the child's own
        /// restore state. Replaying the set rebuilds the whole subtree in that order.
        /// </summary>
        public override IMutableChangeSet RestoreState() {
            var rv = base.RestoreState();

            foreach(var item in m_Items) {
                rv.AddChange(new AddItemToContainerChange(this, item, ModelHelper.Position(item)));
                rv.AddChange(item.GetRestoreState());
            }

            return rv;
        }

        /// <summary>
        /// Yields this item first, then its extended-property targets, then each child's targets
        /// depth-first.
        /// </summary>
        public override IEnumerable<IChangeable> OwnedTargets {
            get {
                yield return this;
                foreach(var owned in m_ExtendedProperties.OwnedTargets) {
                    yield return owned;
                }
                foreach(var child in m_Items) {
                    foreach(var owned in child.OwnedTargets) {
                        yield return owned;
                    }
                }
            }
        }

        private PropertyChangedEventHandler m_PropertyChanged;

        public event PropertyChangedEventHandler PropertyChanged {
            add {
                m_PropertyChanged += value;
            }
            remove {
                m_PropertyChanged -= value;
            }
        }

        private void OnPropertyChanged(string propName) {
            // The handler is copied to a local first, so an unsubscription between the null check
            // and the call cannot null it.
            var h = m_PropertyChanged;
            if(h != null) {
                h(this, new PropertyChangedEventArgs(propName));
            }
        }

        #region ISnapLineSource Members

        /// <summary>
        /// Position comes from m_Page, so the item must be in a container. For an item at (10,20)
        /// that is 100×50, the origin is (60,45). The edge lines are x=10, 110 and y=20, 70; the
        /// outer lines are x=4, 116 and y=14, 76; the center lines are x=60 and y=45.
        /// </summary>
        public virtual IEnumerable<ISnapLine> SnapLines {
            get {
                var pos = m_Page.PositionOfItem(this);
                var origin = new Point(pos.X+Width/2.0, pos.Y+Height/2.0);
                yield return new VerticalSnapLine(pos.X, origin, SnapEdge.Near|SnapEdge.Far|SnapEdge.SnapNear);
                yield return new VerticalSnapLine(pos.X+Width, origin, SnapEdge.Near|SnapEdge.Far|SnapEdge.SnapFar);
                yield return new HorizontalSnapLine(pos.Y, origin, SnapEdge.Near|SnapEdge.Far|SnapEdge.SnapNear);
                yield return new HorizontalSnapLine(pos.Y+Height, origin, SnapEdge.Near|SnapEdge.Far|SnapEdge.SnapFar);

                // The outer lines sit 6 units beyond each edge and carry only the single edge flag
                // opposite their side.
                yield return new VerticalSnapLine(pos.X-6.0, origin, SnapEdge.Far);
                yield return new VerticalSnapLine(pos.X+Width+6.0, origin, SnapEdge.Near);
                yield return new HorizontalSnapLine(pos.Y-6.0, origin, SnapEdge.Far);
                yield return new HorizontalSnapLine(pos.Y+Height+6.0, origin, SnapEdge.Near);
                yield return new VerticalSnapLine(pos.X+Width/2.0, origin, SnapEdge.Center|SnapEdge.SnapCenter);
                yield return new HorizontalSnapLine(pos.Y+Height/2.0, origin, SnapEdge.Center|SnapEdge.SnapCenter);
            }
        }

        #endregion
    }
}

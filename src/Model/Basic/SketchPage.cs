/*
 * Represents one page: a change-tracked container that keeps its items in z-order in a list, with
 * each item's position at the same index of a parallel list, and hands out item identifiers from
 * its own counter. Undoable mutations record a change through AddChange around the list edits, and
 * the page also acts as its own change oracle and identity equivalence map, resolving GUIDs to
 * itself or to targets owned by its items. Parent and Template are held as page identifiers and
 * looked up through the document on each read.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using UISketch.Changes;
using UISketch.Changes.Interface;
using UISketch.Model.Changes;
using IChange = UISketch.Changes.Interface.IChange;

namespace UISketch.Model.Basic
{
    class SketchPage :
        DependencyChangeable,
        ISketchPage,
        IChangeOracle,
        IInternalSketchItemContainer
    {
        public event PropertyChangedEventHandler PropertyChanged;

        readonly int m_Identifier;
        readonly ISketchDocument m_Document;
        int m_MaxItemIdentifier;
        /// <summary>
        /// m_Items and m_ItemPosition must keep the same length and order; each add, remove and
        /// reorder below touches both at the same index.
        /// </summary>
        readonly List<ISketchItem> m_Items = new List<ISketchItem>();
        readonly List<Point> m_ItemPosition = new List<Point>();

        public SketchPage(
            int id,
            ISketchDocument document)
        {
            if (document == null)
                throw new ArgumentNullException("document");
            m_Document = document;
            m_Identifier = id;
            Name = string.Format("Page {0}", id);
            m_ChangeManager = new ChangeManager(this);
        }

        public static readonly DependencyProperty NameProperty =
            DependencyProperty.Register(
                "Name",
                typeof(string),
                typeof(SketchPage),
                new PropertyMetadata("", NameChanged));
        public string Name
        {
            get { return GetValue(NameProperty) as string; }
            set { SetValue(NameProperty, value); }
        }
        /// <summary>
        /// Records the rename as a DependencyChange and then raises PropertyChanged for Name;
        /// senders of other types are ignored.
        /// </summary>
        static void NameChanged(
            DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            var obj = d as SketchPage;
            if (obj == null)
                return;
            obj.AddChange(
                new DependencyChange(
                    e.OldValue,
                    e.NewValue,
                    e.Property));
            obj.OnPropertyChanged("Name");
        }

        /// <summary>
        /// Unlike Name, Style is a plain field: a new value raises PropertyChanged but adds no
        /// change record.
        /// </summary>
        string m_Style = "Wireframe";
        public string Style
        {
            get { return m_Style; }
            set
            {
                if (Equals(value, m_Style))
                    return;
                m_Style = value;
                OnPropertyChanged("Style");
            }
        }

        /// <summary>
        /// -1 means none; document page identifiers start at 1, so it never matches. A parent later
        /// removed from the document also reads back as null.
        /// </summary>
        int m_ParentIdentifier = -1;
        public ISketchPage Parent
        {
            get { return m_Document.PageWithId(m_ParentIdentifier); }
            set
            {
                if (value == null)
                {
                    m_ParentIdentifier = -1;
                    return;
                }
                m_ParentIdentifier = value.Identifier;
            }
        }

        int m_TemplateIdentifier = -1;
        public ISketchPage Template
        {
            get { return m_Document.PageWithId(m_TemplateIdentifier); }
            set
            {
                if (value == null)
                {
                    m_TemplateIdentifier = -1;
                    return;
                }
                m_TemplateIdentifier = value.Identifier;
            }
        }

        public int Identifier
        {
            get { return m_Identifier; }
        }

        public ISketchDocument Document
        {
            get { return m_Document; }
        }

        readonly IChangeManager m_ChangeManager;
        public IChangeManager ChangeManager
        {
            get { return m_ChangeManager; }
        }

        /// <summary>
        /// The index in the list is the item's z-order, or -1 if the page does not hold it.
        /// </summary>
        public int OrderForItem(ISketchItem item)
        {
            return m_Items.IndexOf(item);
        }

        /// <summary>
        /// newOrder is an insertion point in the list as it stands before the item is removed,
        /// clamped to 0..Count; items not on the page are ignored.
        /// </summary>
        public void SetOrderForItem(ISketchItem item, int newOrder)
        {
            if (!m_Items.Contains(item))
                return;

            if (newOrder < 0)
                newOrder = 0;
            if (newOrder > m_Items.Count)
                newOrder = m_Items.Count;
            // Recorded before the lists change, because ItemOrderChange reads the item's old order
            // from this page in its constructor.
            AddChange(
                new ItemOrderChange(
                    this,
                    item,
                    newOrder));

            var oldOrder = m_Items.IndexOf(item);
            // Removing the item shifts later slots down by one. Example: items A, B, C with A
            // moved to 3: oldOrder is 0, newOrder drops to 2, removal leaves B, C, and insertion
            // gives B, C, A.
            if (newOrder > oldOrder)
                --newOrder;
            var pos = m_ItemPosition[oldOrder];

            m_Items.RemoveAt(oldOrder);
            m_ItemPosition.RemoveAt(oldOrder);

            m_Items.Insert(newOrder, item);
            m_ItemPosition.Insert(newOrder, pos);
        }

        public IEnumerable<ISketchItem> Items
        {
            get
            {
                foreach (var item in m_Items)
                    yield return item;
            }
        }

        /// <summary>
        /// Brings an item from another container onto this page; an item already here, or one that
        /// is not an IInternalSketchItem, is left alone.
        /// </summary>
        public void MoveItem(ISketchItem item, bool undoing)
        {
            if (item == null)
                throw new ArgumentNullException("item");
            if (item.Container == this)
                return;

            var internalItem = item as IInternalSketchItem;
            if (internalItem == null)
                return;

            var oldContainer = item.Container as IInternalSketchItemContainer;
            var identifierChange = new IdentifierChange(item);

            // With an internal old container the move is recorded as one MoveItemChange and
            // WillMove drops the item without a record; otherwise the old container's RemoveItem
            // handles its side, and this page records an add plus a change restoring the item's
            // state.
            if (oldContainer != null)
            {
                AddChange(
                    new MoveItemChange(
                        this,
                        item,
                        identifierChange));

                oldContainer.WillMove(item);
            }
            else
            {
                item.Container.RemoveItem(item);
                AddChange(
                    new AddItemToContainerChange(
                        this,
                        item,
                        ModelHelper.Position(item)));
                AddChange(
                    new TargetedChange(
                        item.GetRestoreState(),
                        item.ChangeIdentifier));
            }


            internalItem.SetContainer(this);
            if (!undoing)
                identifierChange.Perform(item, new ContainerOracle(item));
            m_Items.Add(item);
            // A moved item starts at (0, 0) on this page; its old position is not carried over.
            m_ItemPosition.Add(new Point(0, 0));
        }

        /// <summary>
        /// The item is put into the lists before AddChange, and the change reads the item's GUIDs
        /// and type when it is built.
        /// </summary>
        public ISketchItem AddItem(string itemType, Point position)
        {
            var item = SketchItem.CreateItem(GetNextIdentifier(), this, itemType);
            m_Items.Add(item);
            m_ItemPosition.Add(position);
            AddChange(
                new AddItemToContainerChange(
                    this,
                    item,
                    position));
            return item;
        }

        int IndexOfItem(ISketchItem item)
        {
            return m_Items.IndexOf(item);
        }

        public Point PositionOfItem(ISketchItem item)
        {
            var idx = IndexOfItem(item);
            if (idx < 0)
                return new Point(0, 0);
            return m_ItemPosition[idx];
        }

        /// <summary>
        /// Unknown items are ignored without recording anything; otherwise the change is recorded
        /// before the new position is stored.
        /// </summary>
        public void SetPositionOfItem(ISketchItem item, Point position)
        {
            var index = IndexOfItem(item);
            if (index < 0)
                return;
            AddChange(new ItemPositionChange(item, position));
            m_ItemPosition[index] = position;
        }

        public void RemoveItem(ISketchItem item)
        {
            AddChange(
                new RemoveItemFromContainerChange(
                    this,
                    item));
            var idx = IndexOfItem(item);
            if (idx < 0)
                return;
            m_Items.RemoveAt(idx);
            m_ItemPosition.RemoveAt(idx);
        }

        /// <summary>
        /// MoveItem on the destination calls this after it has recorded a MoveItemChange, so the
        /// item leaves both lists here without a change of its own.
        /// </summary>
        public void WillMove(ISketchItem item)
        {
            var idx = IndexOfItem(item);
            if (idx < 0)
                return;
            m_Items.RemoveAt(idx);
            m_ItemPosition.RemoveAt(idx);
        }

        /// <summary>
        /// Pre-increment, so the first item on a page gets 1.
        /// </summary>
        public int GetNextIdentifier()
        {
            return ++m_MaxItemIdentifier;
        }

        /// <summary>
        /// Guid.Empty and the page's own GUID both resolve to the page; any other GUID is searched
        /// among OwnedTargets, giving null when nothing matches.
        /// </summary>
        public IChangeable FindTarget(Guid changeIdentifier)
        {
            if (changeIdentifier == Guid.Empty ||
                changeIdentifier == ChangeIdentifier)
                return this;

            return OwnedTargets.FirstOrDefault(
                owned => owned.ChangeIdentifier == changeIdentifier);
        }

        public bool Equivalent(Guid changeableGuid, Guid changeGuid)
        {
            return changeableGuid == changeGuid;
        }

        /// <summary>
        /// The page first, then each item's own targets, item by item in z-order.
        /// </summary>
        public override IEnumerable<IChangeable> OwnedTargets
        {
            get
            {
                yield return this;
                foreach (var child in m_Items)
                    foreach (var owned in child.OwnedTargets)
                        yield return owned;
            }
        }

        public Guid EquivalentGuid(Guid guid)
        {
            return guid;
        }


        public IChangeEquivalenceMap ReverseMap
        {
            get { return this; }
        }

        /// <summary>
        /// Changes whose source is the page itself are not added again.
        /// </summary>
        public void PropagateChange(IChange change, IChangeable source)
        {
            if (source != this)
                AddChange(change);
        }

        void OnPropertyChanged(string propertyName)
        {
            var eh = PropertyChanged;
            if (eh != null)
                eh(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

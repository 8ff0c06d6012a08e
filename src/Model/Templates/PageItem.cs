/*
 * Turns the items of a page into one composite item that a toolbox can offer as a template. The
 * constructor copies each source item into this object and keeps each copy's position in a
 * parallel list. It then measures the bounding box of all copies, shifts every position so the box
 * starts at (0, 0), and stores the box size. CopyToContainer later rebuilds the group in a real
 * container as one item that holds copies of the children at those shifted offsets.
 * PageTemplateItem decides, each time its template is read, whether to hand out a page's single
 * item directly or to wrap all of the page's items in a new PageItem. Most of the change-tracking
 * members here return fixed values or do nothing.
 */
using UISketch.Model.Basic;
using UISketch.Changes.Interface;
using System;
using System.Windows;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;

namespace UISketch.Model.Templates
{
    /// <summary>Represents a page, which appears as a single item on the toolbox.</summary>
    sealed class PageItem : ISketchItem, IInternalSketchItemContainer
    {
        /// <summary>
        /// AddItem appends to this list and to m_ItemPosition together, so index i in one matches
        /// index i in the other.
        /// </summary>
        private readonly List<ISketchItem> m_Items = new List<ISketchItem>();
        private readonly List<Point> m_ItemPosition = new List<Point>();
        /// <summary>
        /// Stays at the default zero size when the source has no items, because it is only assigned
        /// inside the non-empty branch.
        /// </summary>
        private readonly Size m_Size;
        public PageItem(IEnumerable<ISketchItem> items)
        {
            // Copy each item
            foreach (ISketchItem item in items)
            {
                // SetPositionOfItem below ignores any item that is not in m_Items, so the position
                // is only kept if the copy was added to this container.
                ISketchItem copy = item.CopyToContainer(this);

                // Set the position afterwards, since the item may have recalculated it during copy
                this.SetPositionOfItem(copy, ModelHelper.Position(item));
            }

            // Calculate the entire size
            if (this.m_Items.Count > 0)
            {
                // The box starts as the first item's extent, and the loop widens it. For example,
                // an item at (10,20) sized 30x5 and one at (5,40) sized 10x10 give a minimum of
                // (5,20) and a maximum of (40,50).
                Point minimum = this.m_ItemPosition[0];
                Point maximum = this.m_ItemPosition[0];
                maximum.X += this.m_Items[0].Width;
                maximum.Y += this.m_Items[0].Height;
                for (int i = 0; i < this.m_Items.Count; ++i)
                {
                    Point pos = this.m_ItemPosition[i];
                    Point end = pos;
                    end.X += this.m_Items[i].Width;
                    end.Y += this.m_Items[i].Height;
                    if (pos.X < minimum.X)
                        minimum.X = pos.X;
                    if (pos.Y < minimum.Y)
                        minimum.Y = pos.Y;
                    if (end.X > maximum.X)
                        maximum.X = end.X;
                    if (end.Y > maximum.Y)
                        maximum.Y = end.Y;
                }

                // Reposition all of the pieces to an origin of (0, 0)
                for (int i = 0; i < this.m_Items.Count; ++i)
                {
                    // Continuing that example, the positions become (5,0) and (0,20), and the
                    // stored size is 35x30.
                    Point p = this.m_ItemPosition[i];
                    this.m_ItemPosition[i] = new Point(p.X - minimum.X, p.Y - minimum.Y);
                }

                this.m_Size = new Size(maximum.X - minimum.X, maximum.Y - minimum.Y);
            }
        }
        // IChangeable members
        public bool Locked { get { return false; } set { } }
        public Guid ChangeIdentifier { get; set; }
        public void RefreshIdentification() { }
        public IEnumerable<UISketch.Changes.Interface.IChangeable> OwnedTargets { get { yield break; } }
        public bool Owns(IChangeable target) { return false; }
        public IChange BeginChange() { return null; }
        public void EndChange(IChange change) { }
        public IChange GetRestoreState() { return null; }
        public void PropagateChange(IChange change, IChangeable source) { }
        // IInternalSketchItemContainer members
        public int GetNextIdentifier() { return this.m_Items.Count; }
        public void WillMove(ISketchItem item) { }
        public IEnumerable<ISketchItem> Items { get { return this.m_Items; } }
        public ISketchItem AddItem(string type, Point position)
        {
            // The requested position is ignored. Each item starts at (0,0) until SetPositionOfItem
            // is called, as the constructor does right after copying.
            SketchItem item = new SketchItem(this.m_Items.Count, this, type);
            this.m_Items.Add(item);
            this.m_ItemPosition.Add(new Point(0, 0));
            return item;
        }
        private int IndexOfItem(ISketchItem item) { return this.m_Items.IndexOf(item); }
        public Point PositionOfItem(ISketchItem item)
        {
            // An item that is not in this container reports (0,0) instead of failing.
            int index = this.IndexOfItem(item);
            if (index < 0)
                return new Point(0, 0);
            else
                return this.m_ItemPosition[index];
        }
        public void SetPositionOfItem(ISketchItem item, Point position)
        {
            int index = this.IndexOfItem(item);
            if (index < 0)
                return;

            this.m_ItemPosition[index] = position;
        }
        public void RemoveItem(ISketchItem item)
        {
            this.m_Items.Remove(item);
        }
        public void MoveItem(ISketchItem item, bool undoing)
        {
            throw new NotSupportedException();
        }
        /// <summary>
        /// The order is simply the list index, so an unknown item gives -1.
        /// </summary>
        public int OrderForItem(ISketchItem item)
        {
            return this.IndexOfItem(item);
        }
        public void SetOrderForItem(ISketchItem item, int newOrder)
        {
            // Nothing, since our items will be destroyed shortly anyway.
        }
        // ISketchItem members
        public IEnumerable<ISnapLine> SnapLines { get { yield break; } }
        public event PropertyChangedEventHandler PropertyChanged;
        public int Identifier { get { return 0; } }
        /// <summary>
        /// CopyToContainer uses this type name when it creates the single item that stands for the
        /// whole group.
        /// </summary>
        public string Type { get { return "TemplateContainer"; } }
        public ISketchItemContainer Container { get { return null; } }
        public ISketchItem CopyToContainer(ISketchItemContainer newPage)
        {
            if (newPage == null)
                throw new ArgumentNullException("newPage");

            // The children go into this new item rather than into newPage, so the copied group
            // stays nested under one parent.
            ISketchItem copy = newPage.AddItem(this.Type, new Point(0, 0));
            copy.Text = this.Text;
            copy.Width = this.Width;
            copy.Height = this.Height;
            copy.ExtendedProperties.Background = this.ExtendedProperties.Background == null ? null : this.ExtendedProperties.Background.Clone();
            copy.ExtendedProperties.Foreground = this.ExtendedProperties.Foreground == null ? null : this.ExtendedProperties.Foreground.Clone();
            copy.ExtendedProperties.State = this.ExtendedProperties.State == null ? null : this.ExtendedProperties.State.Clone();
            copy.ExtendedProperties.ImageProperties = this.ExtendedProperties.ImageProperties == null ? null : this.ExtendedProperties.ImageProperties.Clone();
            copy.ExtendedProperties.Link = this.ExtendedProperties.Link == null ? null : this.ExtendedProperties.Link.Clone();

            if (this.Items != null)
            {
                for (int i = 0; i < this.m_Items.Count; ++i)
                {
                    ISketchItem item = this.m_Items[i];
                    Point pos = this.m_ItemPosition[i];
                    ISketchItem subItemCopy = item.CopyToContainer(copy);
                    // Uses the origin-shifted offsets from the constructor, so children keep their
                    // layout relative to the group's top-left corner.
                    ModelHelper.SetPosition(subItemCopy, pos);
                }
            }

            return copy;
        }
        public string Text { get { return ""; } set { } }
        /// <summary>
        /// The setters discard their values, so the size is fixed by the constructor.
        /// </summary>
        public double Width { get { return this.m_Size.Width; } set { } }
        public double Height { get { return this.m_Size.Height; } set { } }
        /// <summary>
        /// Builds a new instance on every read, so values set on the returned object are not kept.
        /// </summary>
        public ISketchItemExtendedProperties ExtendedProperties { get { return new ExtendedProperties(); } }
        public double PreferredWidth { get { return this.m_Size.Width; } }
        public double PreferredHeight { get { return this.m_Size.Height; } }
    }

    /// <summary>The public-facing templates.</summary>
    sealed class PageTemplateItem : ISketchTemplateItem
    {
        private readonly ISketchPage m_Page;
        public PageTemplateItem(ISketchPage page, string identifier)
        {
            if (page == null)
                throw new ArgumentNullException("page");
            this.m_Page = page;

            this.Identifier = identifier;
        }
        // Members
        public string Identifier { get; private set; }
        public string Name { get { return this.m_Page.Name; } }
        public ISketchItem Template
        {
            get
            {
                // A page with exactly one item returns that item itself, not a copy. Any other
                // count, including zero, builds a new PageItem on every read, which copies all of
                // the page's items each time.
                int itemCount = this.m_Page.Items.Count();
                if (itemCount == 1)
                    return this.m_Page.Items.First();
                else
                    return new PageItem(this.m_Page.Items);
            }
        }
    }
}

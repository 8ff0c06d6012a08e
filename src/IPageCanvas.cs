using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using UISketch.Items;
using UISketch.Model;

namespace UISketch
{
    /// <summary>
    /// Describes a surface that displays and edits a single <see cref="ISketchPage"/>.
    /// </summary>
    public interface IPageCanvas : ISnapLineSource, INotifyPropertyChanged
    {
        /// <summary>
        /// Refreshes the display to show the given page.
        /// </summary>
        void UpdateToPage(ISketchPage page);

        /// <summary>
        /// Gets or sets the factory used to build item visuals.
        /// </summary>
        IItemUiFactory Factory { get; set; }

        /// <summary>
        /// Gets or sets the page being displayed.
        /// </summary>
        ISketchPage CurrentPage { get; set; }

        /// <summary>
        /// Gets or sets the currently selected items.
        /// </summary>
        IEnumerable<ISketchItem> SelectedItems { get; set; }

        /// <summary>
        /// Returns the on-screen representation of the given item.
        /// </summary>
        IItemRepresentation RepresentationForItem(ISketchItem item);

        /// <summary>
        /// Raised when a new page has been added.
        /// </summary>
        event EventHandler<SelectPageEventArgs> NewPageAdded;

        /// <summary>
        /// Raised when a link to another page is followed.
        /// </summary>
        event EventHandler<SelectPageEventArgs> FollowingLink;
    }

    /// <summary>
    /// Describes a view that shows pages.
    /// </summary>
    interface IPageViewer
    {
        /// <summary>
        /// Gets the element to place into the visual tree.
        /// </summary>
        FrameworkElement Representation { get; }

        /// <summary>
        /// Returns the position of the given page within the view.
        /// </summary>
        Rect PositionOfPage(ISketchPage page);
    }
}

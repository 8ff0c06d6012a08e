using System.Windows.Ink;
using UISketch.Model;
using System.Windows;

namespace UISketch.Items
{
    /// <summary>
    /// Describes an on-screen visual representation of an <see cref="ISketchItem"/>.
    /// </summary>
    public interface IItemRepresentation : ISnapLineSource
    {
        /// <summary>
        /// Gets or sets the <see cref="ISketchItem"/> this representation represents.
        /// </summary>
        ISketchItem RepresentedItem { get; set; }

        /// <summary>
        /// Gets the <see cref="System.Windows.FrameworkElement"/> that can be placed into the visual tree in order
        /// to display this representation on screen.
        /// </summary>
        FrameworkElement Representation { get; }

        /// <summary>
        /// Gets the <see cref="System.Windows.Size"/> the this representation would like to be shown at
        /// by default.
        /// </summary>
        Size PreferredSize { get; }

        /// <summary>
        /// Gets the <see cref="IItemProperties"/> that describe this representation's appearance.
        /// </summary>
        IItemProperties ItemProperties { get; }
        
        /// <summary>
        /// If <c>true</c>, the represented <see cref="ISketchItem"/> will be movable using a regular
        /// drag operation within the bounds of its container.
        /// </summary>
        bool CanMove { get; }

        /// <summary>
        /// Gets / sets an <see cref="IItemRegion"/> that represents manipulation regions of an
        /// <see cref="ISketchItemContainer"/>. Otherwise gets <c>null</c>.
        /// </summary>
        ContainedItemRegion ContainerRegion { get; set; }

        /// <summary>
        /// Gets / sets an <see cref="IItemRegion"/> that represents manipulation regions of
        /// text within an <see cref="ISketchItem"/>. Otherwise gets <c>null</c> if this item
        /// accepts no text.
        /// </summary>
        TextItemRegion TextItemRegion { get; set; }
    }
}

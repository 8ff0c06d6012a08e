using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using UISketch.Model;

namespace UISketch
{
    /// <summary>
    /// A named group of item types.
    /// </summary>
    public interface IItemGroup
    {
        /// <summary>
        /// Gets the name of the group.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets the item type identifiers in this group.
        /// </summary>
        IEnumerable<string> Items { get; }
    }

    /// <summary>
    /// Provides <see cref="IItemUiFactory"/>s for the available styles.
    /// </summary>
    public interface IItemStyleFactory
    {
        /// <summary>
        /// Returns the factory for the style with the given name.
        /// </summary>
        IItemUiFactory FactoryForStyle(string styleName);

        /// <summary>
        /// Gets the names of all available styles.
        /// </summary>
        IEnumerable<string> AvailableStyles { get; }
    }

    /// <summary>
    /// Creates the on-screen visuals for <see cref="ISketchItem"/>s in one style.
    /// </summary>
    public interface IItemUiFactory
    {
        /// <summary>
        /// Creates a visual that displays the given item.
        /// </summary>
        UIElement VisualForItem(ISketchItem item);

        /// <summary>
        /// Creates a panel that holds the child items of the given item.
        /// </summary>
        Panel PanelForItem(ISketchItem item);

        /// <summary>
        /// Gets the item type identifiers this factory can display.
        /// </summary>
        IEnumerable<string> SupportedTypes { get; }

        /// <summary>
        /// Gets the groups of item types offered by this factory.
        /// </summary>
        IEnumerable<IItemGroup> Groups { get; }

        /// <summary>
        /// Gets the name of the style this factory produces.
        /// </summary>
        string StyleName { get; }
    }
}

using System;
using System.Linq;
using System.ComponentModel;
using UISketch.Util;
using System.Windows;
using System.Windows.Media;
using UISketch.Model;
using UISketch.Changes.Interface;

namespace UISketch.Items
{
    /// <summary>
    /// Base interface for <see cref="ISketchItemExtendedProperties"/> that can display
    /// themselves graphically and that can be changed.
    /// </summary>
    public interface IItemProperties : ISketchItemExtendedProperties, IChangeable, INotifyPropertyChanged, ICloneable<ISketchItemExtendedProperties>
    {
        /// <summary>
        /// Gets or sets the <see cref="ISketchItem"/> to which these properties apply.
        /// </summary>
        ISketchItem Item { get; set; }

        /// <summary>
        /// Gets or sets the <see cref="ISketchItemExtendedProperties"/> that would be defaulted to
        /// when a change is withdrawn from a <see cref="ISketchItem"/>.
        /// </summary>
        ISketchItemExtendedProperties DefaultProperties { get; set; }

        /// <summary>
        /// Gets the background <see cref="System.Windows.Media.Brush"/> to be used for an
        /// item described by these properties.
        /// </summary>
        Brush BackgroundBrush { get; }

        /// <summary>
        /// Gets the foreground <see cref="System.Windows.Media.Brush"/> to be used for an
        /// item described by these properties.
        /// </summary>
        Brush ForegroundBrush { get; }

        /// <summary>
        /// Gets or sets a <see cref="System.Windows.Media.Color"/> describing the foreground color.
        /// </summary>
        System.Windows.Media.Color ForegroundColor { get; set; }
        
        /// <summary>
        /// Gets or sets a <see cref="System.Windows.Media.Color"/> describing the background color.
        /// </summary>
        System.Windows.Media.Color BackgroundColor { get; set; }

        /// <summary>
        /// Gets or sets the text alignment. Not necessarily useful in all item types.
        /// </summary>
        TextAlignment TextAlignment { get; set; }
    }
}

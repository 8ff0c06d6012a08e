using System.ComponentModel;
using UISketch.Changes.Interface;

namespace UISketch.Model
{
    /// <summary>
    /// An item is also a container, so items can nest, which is what the ancestor walk in
    /// TopLevelItems relies on.
    /// </summary>
    internal interface IInternalSketchItem : ISketchItem, ISketchItemContainer, IChangePropagator, ISnapLineSource, INotifyPropertyChanged, IChangeable
    {
        /// <summary>
        /// Sets the container in which this item is contained.
        /// </summary>
        /// <param name="newContainer">The new containing container.</param>
        void SetContainer(IInternalSketchItemContainer newContainer);
    }
}

using UISketch.Changes.Interface;

namespace UISketch.Model
{
    /// <summary>
    /// An <see cref="ISketchItemContainer"/> that is contained within another such object.
    /// Can tell its parent container about itself.
    /// </summary>
    internal interface IInternalSketchItemContainer : ISketchItemContainer, IChangeable, IChangePropagator
    {
        /// <summary>
        /// Gets the next identifier that will be used.
        /// </summary>
        int GetNextIdentifier();

        /// <summary>
        /// Notification that a particular <see cref="ISketchItem"/> is about to be moved.
        /// </summary>
        /// <param name="item">The item about to be moved.</param>
        void WillMove(ISketchItem item);
    }
}

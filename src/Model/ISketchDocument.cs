using System;
using System.Collections.Generic;
using System.Linq;

namespace UISketch.Model
{
    /// <summary>
    /// Describes abstractly a document that can contain multiple pages composed of items.
    /// </summary>
    public interface ISketchDocument
    {
        /// <summary>
        /// Gets a stable collection of the <see cref="ISketchPage"/>s making up this document.
        /// </summary>
        IEnumerable<ISketchPage> Pages { get; }

        /// <summary>
        /// Creates a new <see cref="ISketchPage"/> and adds it to the end of the page
        /// collection.
        /// </summary>
        /// <returns>A new <see cref="ISketchPage"/>.</returns>
        ISketchPage AddPage();

        /// <summary>
        /// Removes the given <see cref="ISketchPage"/> from this document. Also removes from all
        /// possible offered sets.
        /// </summary>
        /// <param name="oldPage">The page to remove.</param>
        void RemovePage(ISketchPage oldPage);


        /// <summary>
        /// Event that gets thrown when pages are added or removed from the page collection.
        /// </summary>
        event EventHandler PagesChanged;

        /// <summary>
        /// Finds a page with the given identifier.
        /// </summary>
        /// <param name="identifier">Identifier of the page to find.</param>
        /// <returns>An <see cref="ISketchPage"/>, or <c>null</c> if the identifier
        /// did not match any existing page.</returns>
        ISketchPage PageWithId(int identifier);

        /// <summary>
        /// The list of al images stored in this document.
        /// </summary>
        IEnumerable<ISketchImage> Images { get; }
    }

    // These use an interface because we'll probably need to build them with special characteristics
    // at some point, for instance when using them for caching strategies to get to external data.
    /// <summary>
    /// Describes abstractly an entity that contains data for an image.
    /// </summary>
    public interface ISketchImage
    {
        /// <summary>
        /// Gets the identifier of this image. Must be valid and unique within owning
        /// <see cref="ISketchDocument"/>, or else files might get loaded incorrectly.
        /// </summary>
        int Identifier { get; }

        /// <summary>
        /// Gets the raw bytes that contain the image data.
        /// </summary>
        byte[] Data { get; }
    }
}

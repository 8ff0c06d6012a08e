using System.IO;

namespace UISketch.Model
{
    /// <summary>
    /// Serializes sketches + pages to some format.
    /// </summary>
    interface ISketchSerializer
    {
        /// <summary>
        /// The caller owns the stream; this signature does not say whether it is flushed or closed.
        /// </summary>
        void Write(Stream target, ISketchDocument document);
        ISketchDocument Read(Stream source);
    }
}

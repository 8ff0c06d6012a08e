using System;

namespace UISketch.Model
{
    /// <summary>
    /// Describes an object that can produce a typed copy of itself.
    /// </summary>
    /// <typeparam name="T">Type of the copy.</typeparam>
    public interface ICloneable<T>
    {
        /// <summary>
        /// Creates a copy of this object.
        /// </summary>
        T Clone();
    }
}

using System.Collections.Generic;
using UISketch.Model;

namespace UISketch.Util
{
    /// <summary>
    /// Utility methods that operate on <see cref="ISketchItemContainer">containers</see> and
    /// <see cref="ISketchItem">sketch items</see>.
    /// </summary>
    public static class ContainerHelper
    {
        /// <summary>
        /// Returns a collection of <see cref="ISketchItem"/>s in the given sequence, that
        /// are not contained within any of the other items in the sequence.
        /// </summary>
        /// <remarks>
        /// <para>
        /// Typically used before <see cref="ISketchItem.CopyToContainer"/>.
        /// </para></remarks>
        public static IEnumerable<ISketchItem> TopLevelItems(this IEnumerable<ISketchItem> items)
        {
            // A null sequence yields nothing. Because of yield, nothing here runs until the result
            // is enumerated.
            Dictionary<int, bool> idMap = null;
            if (items != null)
            {
                idMap = new Dictionary<int, bool>();
                // The whole sequence is read once to collect identifiers before the second pass,
                // so it must allow being enumerated twice.
                foreach (var item in items)
                {
                    // The indexer is used, so duplicate identifiers overwrite each other and do
                    // not throw.
                    idMap[item.Identifier] = true;
                }
                foreach (var item in items)
                {
                    // Is the parent of this item found in our sequence? If so, we no longer care
                    // about this item - we only want the ones unrelated to any of the other items
                    // in the sequence.
                    bool found = false;
                    // Only ancestors are checked, starting from the container. An item never drops
                    // itself just because its own identifier is in the map.
                    ISketchItem ancestor = item.Container as ISketchItem;
                    while (ancestor != null)
                    {
                        if (idMap.ContainsKey(ancestor.Identifier))
                        {
                            found = true;
                            break;
                        }
                        // The walk upward stops at the first container that is not an ISketchItem,
                        // such as a page.
                        ancestor = ancestor.Container as ISketchItem;
                    }
                    // If not found, this item is in the list of toplevel items.
                    if (!found)
                    {
                        yield return item;
                    }
                }
            }
        }
    }
}

/*
 * Maps a style name to an item UI factory: "Wireframe" and "Sketch" give a sketch factory,
 * "Realistic" gives a realistic one, and any other name, including null, falls back to the sketch
 * factory.
 */
using System.Collections.Generic;

namespace UISketch.Items
{
    internal sealed class StyleFactory : IItemStyleFactory
    {
        public IItemUiFactory FactoryForStyle(string styleName)
        {
            switch (styleName)
            {
                case "Wireframe":
                case "Sketch":
                    return new SketchItemFactory();

                case "Realistic":
                    return new RealisticItemFactory();
            }

            return new SketchItemFactory();
        }

        public IEnumerable<string> AvailableStyles
        {
            get
            {
                yield return "Wireframe";
                yield return "Realistic";
            }
        }
    }
}

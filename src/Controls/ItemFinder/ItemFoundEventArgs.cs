using System;
using System.Windows;
using UISketch.Model;

namespace UISketch.Controls.ItemFinder
{
    /// <summary>
    /// Carries the chosen item and the size proposed for it to ItemFound handlers.
    /// </summary>
    public class ItemFoundEventArgs : EventArgs
    {
        public ItemFoundEventArgs(ISketchItem templateItem, Size size)
        {
            TemplateItem = templateItem;
            SuggestedSize = size;
        }

        /// <summary>
        /// The item the user wants
        /// </summary>
        public ISketchItem TemplateItem { get; private set; }

        /// <summary>
        /// The size the user wants
        /// </summary>
        public Size SuggestedSize { get; private set; }
    }
}

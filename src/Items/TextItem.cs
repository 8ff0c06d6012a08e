/*
 * Immutable holder for one text entry with its index and selection flag; null or empty text is
 * stored as an empty string, so Text is never null.
 */
using System;

namespace UISketch.Items
{
    public sealed class TextItem
    {
        public TextItem(string text, int index, bool selected)
        {
            if (String.IsNullOrEmpty(text))
                text = "";

            Text = text;
            Index = index;
            Selected = selected;
        }

        public string Text
        {
            get; private set;
        }

        public int Index
        {
            get; private set;
        }

        public bool Selected
        {
            get; private set;
        }
    }
}

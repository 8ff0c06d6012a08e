/*
 * Tests for item behaviour that the palette, the selection and copying rely on: defaults taken
 * from an item's type, filtering a selection down to its outermost items, copying list lines to
 * another page, and cloning state.
 */
using System.Linq;
using System.Windows;
using UISketch.Model;
using UISketch.Model.Basic;
using UISketch.Util;
using Xunit;

namespace UISketch.Tests
{
    /// <summary>
    /// Items as the palette, the selection and copying handle them
    /// </summary>
    public class ItemTests
    {
        [Fact]
        public void AnItemAddedToAPageTakesTheBehaviourOfItsType()
        {
            ISketchPage page = new SketchDocument().AddPage();

            ISketchItem comboBox = page.AddItem("ComboBox", new Point(10, 20));
            ISketchItem note = page.AddItem("StickyNote", new Point(0, 0));

            // Page items keep the order they were added in.
            Assert.Equal(new[] { comboBox, note }, page.Items);
            // The preferred height comes from the type: 21 for a ComboBox and 0 for a StickyNote.
            Assert.Equal(21, comboBox.PreferredHeight);
            Assert.Equal("StickyNote", note.Type);
            Assert.Equal(0, note.PreferredHeight);
        }

        [Fact]
        public void OnlyTheOutermostSelectedItemsAreTopLevel()
        {
            ISketchPage page = new SketchDocument().AddPage();
            ISketchItem window = page.AddItem("Window", new Point(0, 0));
            ISketchItem button = window.AddItem("Button", new Point(0, 0));
            ISketchItem label = page.AddItem("Label", new Point(0, 0));

            // The button is dropped because its window is also selected, and the others keep their
            // order; a child selected alone is still top level.
            Assert.Equal(new[] { window, label }, new[] { window, button, label }.TopLevelItems());
            Assert.Equal(new[] { button }, new[] { button }.TopLevelItems());
        }

        [Fact]
        public void ACopyKeepsTheListLines()
        {
            ISketchDocument document = new SketchDocument();
            ISketchItem comboBox = document.AddPage().AddItem("ComboBox", new Point(0, 0));
            // A fresh ItemExtraText starts with Item 1 to Item 3, so the source holds four lines
            // before it is copied.
            comboBox.ExtendedProperties.ExtraText = new ItemExtraText();
            comboBox.ExtendedProperties.ExtraText.ExtraText.Add("Item 4");

            // The copy goes to a different page of the same document and still carries all four
            // lines.
            ISketchItem copy = comboBox.CopyToContainer(document.AddPage());

            Assert.Equal(new[] { "Item 1", "Item 2", "Item 3", "Item 4" }, copy.ExtendedProperties.ExtraText.ExtraText);
        }

        [Fact]
        public void AnItemsStateIsItsOwnCopyOfTheDefault()
        {
            // The state editor works on a clone of the view's default state, stored on the item
            ISketchItemState defaultState = new ItemState();
            // Changing the clone leaves the default state as it was, Enabled and not Open, and
            // cloning the changed state keeps its changes.
            ISketchItemState itemState = defaultState.Clone();
            itemState.Enabled = false;
            itemState.Open = true;

            Assert.True(defaultState.Enabled);
            Assert.False(defaultState.Open);
            Assert.False(itemState.Clone().Enabled);
            Assert.True(itemState.Clone().Open);
        }
    }
}

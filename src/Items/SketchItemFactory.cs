/*
 * Builds the "Wireframe" visuals for sketch items and describes which item types this style offers
 * and how they are grouped. PanelForItem switches on the item's Type string to create a Panel from
 * the Sketch, Shapes or Decals namespaces. If the panel implements IItemRepresentation, it links
 * the panel back to the item. VisualForItem returns that same panel as a UIElement. SupportedTypes
 * and Groups are separate, hand-written lists, so a new type must be added to the switch and to
 * those lists to be both drawn and offered.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using UISketch.Model;

namespace UISketch.Items {
    public class SketchItemFactory: IItemUiFactory {
        /// <summary>
        /// Named list of type strings; the constructor copies the sequence into an array, so later
        /// changes to the caller's collection are not seen.
        /// </summary>
        private class Group: IItemGroup {
            public Group(string name, IEnumerable<string> items) {
                Name = name;
                Items = new ReadOnlyCollection<string>(items.ToArray());
            }

            /// <summary>
            /// The cast selects the IEnumerable overload; without it a string[] argument would bind
            /// to this params constructor again.
            /// </summary>
            public Group(string name, params string[] items):this(name, (IEnumerable<string>)items) {}

            public string Name { get; private set; }

            public IEnumerable<string> Items { get; private set; }
        }

        #region IItemUiFactory Members

        public string StyleName {
            get { return "Wireframe"; }
        }

        public UIElement VisualForItem(ISketchItem item) {
            return PanelForItem(item);
        }

        public Panel PanelForItem(ISketchItem item) {
            Panel returnValue;

            // Each call creates a fresh panel, so two items never share one visual; "RadioButton"
            // maps to the RadioUnchecked visual.
            switch(item.Type) {
            case "Button": returnValue = new Sketch.Button(); break;
            case "Label": returnValue = new Sketch.Label(); break;
            case "TextBox": returnValue = new Sketch.TextBox(); break;
            case "Window": returnValue = new Sketch.Window(); break;
            case "CheckBox": returnValue = new Sketch.CheckBox(); break;
            case "RadioButton": returnValue = new Sketch.RadioUnchecked(); break;
            case "ScrollRegion": returnValue = new Sketch.ScrollRegion(); break;
            case "MultilineText": returnValue = new Sketch.MultilineText(); break;
            case "ComboBox": returnValue = new Sketch.ComboBox(); break;
            case "GroupBox": returnValue = new Sketch.GroupBox(); break;
            case "TabView": returnValue = new Sketch.TabView(); break;
            case "Table": returnValue = new Sketch.Table(); break;
            case "Rectangle": returnValue = new Shapes.Rectangle(); break;
            case "Ellipse": returnValue = new Shapes.Ellipse(); break;
            case "Image": returnValue = new Shapes.Image(); break;
            case "StickyNote": returnValue = new Decals.StickyNote(); break;
            case "TemplateContainer": returnValue = new Shapes.TemplateContainer(); break;
            // An unrecognised type string, e.g. "Slider", still gets a visual: it is drawn as a
            // Sketch.Button.
            default:
                returnValue = new Sketch.Button();
                break;
            }


            // Panels that do not implement IItemRepresentation are returned without any link to
            // the item.
            var repr = returnValue as IItemRepresentation;
            if(repr != null)
                repr.RepresentedItem = item;

            return returnValue;
        }

        /// <summary>
        /// Lazily yielded in this fixed order on every enumeration; nothing is cached.
        /// </summary>
        public IEnumerable<string> SupportedTypes {
            get {
                yield return "Window";

                yield return "ScrollRegion";
                yield return "GroupBox";
                yield return "Button";
                yield return "Label";
                yield return "TextBox";
                yield return "CheckBox";
                yield return "RadioButton";
                yield return "ComboBox";
                yield return "MultilineText";
                yield return "TabView";
                yield return "Table";
                yield return "Image";
                yield return "Rectangle";
                yield return "Ellipse";
                yield return "StickyNote";
            }
        }

        /// <summary>
        /// Each enumeration creates new Group objects; an item type may appear here only if it is
        /// also meant to show in that palette section.
        /// </summary>
        public IEnumerable<IItemGroup> Groups {
            get {
                yield return new Group("Controls", "Button", "Label", "TextBox", "CheckBox", "RadioButton", "ComboBox", "MultilineText", "Table", "Image");
                yield return new Group("Containers", "Window", "ScrollRegion", "GroupBox", "TabView");
                yield return new Group("Shapes", "Rectangle", "Ellipse");
                yield return new Group("Notes", "StickyNote");
            }
        }

        #endregion
    }
}

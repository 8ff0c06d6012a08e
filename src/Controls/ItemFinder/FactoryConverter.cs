/*
 * Turns a finder entry name into a preview panel. GetItem reads the name's prefix (_label_,
 * _special_, _template_, or none) and builds an item from it. The factory then makes a panel for
 * that item, and AddVisualForItem adds the item's children into the panel's container region,
 * recursing as deep as they go. Finally the panel is measured with no size limit and scaled down
 * to fit MaxWidth or MaxHeight. GetItem is public and static so ItemFinder can build the same item
 * when an entry is picked.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using UISketch.Items;
using static UISketch.ItemManipulation.ItemPalette;
using UISketch.Model;

namespace UISketch.Controls.ItemFinder
{
    /// <summary>
    /// Convert an item name into a visual representation
    /// </summary>
    internal class FactoryConverter : IMultiValueConverter
    {
        /// <summary>
        /// The default maximum height
        /// </summary>
        private const double c_DefaultMaxHeight = 86;

        /// <summary>
        /// CTOR
        /// </summary>
        public FactoryConverter()
        {
            // MaxWidth is left at 0, which turns off the width limit until a caller sets it.
            MaxHeight = c_DefaultMaxHeight;
        }

        public double MaxHeight { get; set; }

        public double MaxWidth { get; set; }

        /// <summary>
        /// Plain names become a palette item of that type. For example, "_label_Hello" skips the
        /// 7-character prefix and gives a MultilineText item with text "Hello".
        /// </summary>
        public static ISketchItem GetItem(string name, IItemUiFactory factory, ISketchTemplateManager templateManager)
        {
            PaletteItem paletteItem = new PaletteItem();
            if (name.StartsWith("_label_"))
            {
                paletteItem.Type = "MultilineText";
                paletteItem.Text = name.Substring(7);
            }
            else if (name.StartsWith("_special_"))
            {
                // For example, "_special_Button_Next.>" leaves "Button_Next.>", which gives Type
                // "Button" and Text "Next >". Parts after the second are ignored, and a name with
                // no further underscore leaves Text unset.
                string content = name.Substring(9);
                int count = 0;
                foreach (string part in content.Split('_'))
                {
                    if (count == 0) { paletteItem.Type = part; }
                    if (count == 1) { paletteItem.Text = part.Replace('.', ' '); }
                    count++;
                }
            }
            else if (name.StartsWith("_template_"))
            {
                // "Button" is the fallback when there is no manager or the identifier is unknown.
                // When the identifier resolves, the template's own item is returned instead of the
                // palette item.
                paletteItem.Type = "Button";

                if (templateManager != null)
                {
                    string identifier = name.Substring(10);
                    ISketchTemplateItem templateItem = templateManager.ItemWithIdentifier(identifier);
                    if (templateItem != null)
                    {
                        return templateItem.Template;
                    }
                }
            }
            else
            {
                paletteItem.Type = name;
            }
            return paletteItem;
        }

        /// <summary>
        /// Places the item's panel on the parent canvas at the item's model position and gives it
        /// the item's size. It recurses into the panel's container region and stops when the item
        /// has no children or the panel exposes no region.
        /// </summary>
        private static void AddVisualForItem(ISketchItem item, Canvas parent, IItemUiFactory factory)
        {
            Panel panel = factory.PanelForItem(item);
            Point position = ModelHelper.Position(item);
            parent.Children.Add(panel);
            Canvas.SetLeft(panel, position.X);
            Canvas.SetTop(panel, position.Y);
            panel.Width = item.Width;
            panel.Height = item.Height;
            if (item.Items == null) { return; }
            IItemRepresentation representation = panel as IItemRepresentation;
            if (representation == null) { return; }
            if (representation.ContainerRegion == null) { return; }
            foreach (ISketchItem child in item.Items)
            {
                AddVisualForItem(child, representation.ContainerRegion, factory);
            }
        }

        /// <summary>
        /// Converts to a panel
        /// </summary>
        /// <returns>Panel</returns>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // The values arrive in the order name, factory, template manager, which is the same
            // order ItemFinder passes them. A missing name or factory yields null.
            string name = values[0] as string;
            IItemUiFactory factory = values[1] as IItemUiFactory;
            var templateManager = values[2] as ISketchTemplateManager;
            if (name == null) { return null; }
            if (factory == null) { return null; }
            ISketchItem item = GetItem(name, factory, templateManager);
            Panel panel = factory.PanelForItem(item);
            // The item's size is forced only when both dimensions are positive; otherwise the
            // panel keeps the natural size found by Measure below.
            if (item.Width > 0 && item.Height > 0) { panel.Width = item.Width; panel.Height = item.Height; }
            IItemRepresentation representation = panel as IItemRepresentation;
            if (representation != null && representation.ContainerRegion != null)
            {
                foreach (ISketchItem child in item.Items)
                {
                    AddVisualForItem(child, representation.ContainerRegion, factory);
                }
            }
            // Measuring with infinite space gives the natural size. The width limit is checked
            // first. For example, a desired width of 200 with MaxWidth 100 gives a ratio of 0.5,
            // applied to both axes. The height limit is used only when the width is within bounds.
            panel.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            if (MaxWidth > 0 && panel.DesiredSize.Width > MaxWidth)
            {
                double ratio = MaxWidth / panel.DesiredSize.Width;
                panel.LayoutTransform = new System.Windows.Media.ScaleTransform(ratio, ratio);
            }
            else if (MaxHeight > 0 && panel.DesiredSize.Height > MaxHeight)
            {
                double ratio = MaxHeight / panel.DesiredSize.Height;
                panel.LayoutTransform = new System.Windows.Media.ScaleTransform(ratio, ratio);
            }
            panel.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            return panel;
        }

        /// <summary>
        /// The conversion is one-way; nothing is converted back.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return new object[0];
        }

    }
}

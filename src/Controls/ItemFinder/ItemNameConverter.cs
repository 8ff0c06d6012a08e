/*
 * Gives the display name for a finder entry. Labels show "Label", specials show their type part,
 * templates show their template's Name, and any other name is returned unchanged.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using UISketch.Model;

namespace UISketch.Controls.ItemFinder
{
    /// <summary>
    /// Resolve a found item name into an item
    /// </summary>
    internal class ItemNameConverter : IMultiValueConverter
    {
        public object Convert(object[] value, Type targetType, object parameter, CultureInfo culture)
        {
            string name = value[0] as string;
            ISketchTemplateManager manager = value[1] as ISketchTemplateManager;

            // When the first value is not a string, the whole values array is returned as is.
            if (name == null) { return value; }

            if (name.StartsWith("_label_"))
            {
                return "Label";
            }
            else if (name.StartsWith("_special_"))
            {
                string content = name.Substring(9);
                int count = 0;
                // Split always yields at least one part, so the first part is returned at once.
                // For example, "_special_Button_OK" gives "Button".
                foreach (string part in content.Split('_'))
                {
                    if (count == 0) { return part; }
                    count++;
                }
            }
            else if (manager != null && name.StartsWith("_template_"))
            {
                // With no manager or an unknown identifier, the raw encoded name falls through and
                // is returned.
                string identifier = name.Substring(10);
                ISketchTemplateItem item = manager.ItemWithIdentifier(identifier);
                if (item != null)
                {
                    return item.Name;
                }
            }
            return name;
        }


        public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
        {
            return new[] { value };
        }
    }
}

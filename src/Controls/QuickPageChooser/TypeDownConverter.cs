/*
 * Filters a page list by typed text for a WPF multi-binding. values[0] is the page collection and
 * values[1] the search text. The result lists pages whose name starts with the text before pages
 * whose name only contains it, and each group is sorted by name.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;
using UISketch.Model;

namespace UISketch.Controls.QuickPageChooser
  {
  class TypeDownConverter : IMultiValueConverter
    {
    public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
      {
      IEnumerable<ISketchPage> pages = values[0] as IEnumerable<ISketchPage>;
      string text = values[1] as string;
      
      // Empty text, or a first value that is not a page sequence, returns the input unchanged, so
      // nothing is filtered.
      if (String.IsNullOrEmpty(text) || pages == null)
        return pages;

      List<ISketchPage> startsWith = new List<ISketchPage>();
      List<ISketchPage> contains = new List<ISketchPage>();
      // Matching ignores case. For example, "pa" puts "Page1" in startsWith and "MapA" in
      // contains, while "Home" is dropped.
      text = text.ToLowerInvariant();
      foreach (ISketchPage page in pages)
        {
        if (page.Name.ToLowerInvariant().StartsWith(text))
          startsWith.Add(page);
        else if (page.Name.ToLowerInvariant().Contains(text))
          contains.Add(page);
        }

      startsWith.Sort((a, b) => a.Name.CompareTo(b.Name));
      contains.Sort((a, b) => a.Name.CompareTo(b.Name));

      List<ISketchPage> sorted = new List<ISketchPage>();
      sorted.AddRange(startsWith);
      sorted.AddRange(contains);

      return sorted;
      }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
      {
      return new object[0];
      }
    }
  }

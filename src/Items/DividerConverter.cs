/*
 * Splits a numeric length into sections of a fixed size taken from the converter parameter, and
 * sums a section count back into a length.
 */
namespace UISketch.Items {
  using System;
  using System.Collections.Generic;
  using System.Globalization;
  using System.Linq;
  using System.Windows.Data;

  class DividerConverter : IValueConverter
  {
    /// <summary>
    /// Every yielded element is this one shared instance, so only the number of elements carries
    /// information.
    /// </summary>
    private static readonly object s_TheObject = new object();
    private IEnumerable<object> Values(int count)
    {
      for( int x = 0; x < count; x++ )
        yield return s_TheObject;
    }

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      // A string parameter, as written in XAML, is parsed with the invariant culture, so '.' is
      // the decimal separator whatever the UI culture.
      if (parameter is string)
        parameter = double.Parse((string)parameter, CultureInfo.InvariantCulture);
      double sectionSize = parameter is double ? (double)parameter : parameter is float ? (float)parameter : parameter is int ? (int)parameter : 0;
      double size = value is double ? (double)value : value is float ? (float)value : value is int ? (int)value : 0;
      // The quotient is truncated and one is added: size 250 with section 100 gives 2 + 1 = 3
      // elements, and size 0 still gives 1.
      int sectionCount = (int)(size / sectionSize)+1;
      return Values(sectionCount);
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      IEnumerable<object> elements = value as IEnumerable<object>;
      if (parameter is string)
        parameter = double.Parse((string)parameter, CultureInfo.InvariantCulture);
      double sectionSize = parameter is double ? (double)parameter : parameter is float ? (float)parameter : parameter is int ? (int)parameter : 0;
      
      if (elements == null)
        return 0.0;

      // Each element adds sectionSize whatever its value, so 3 elements with section 100 give 300.
      return elements.Sum(obj=>sectionSize);
    }
  }
}

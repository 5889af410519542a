using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace AlnoBex.Views
{
    /// <summary>
    /// Hands a collection on as a new list, so that an ItemsControl bound through it shows the current
    /// items whenever the property is raised, even when the collection object itself is the same.
    /// </summary>
    public class NewListConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value as IEnumerable)?.Cast<object>().ToList();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

/*
 * Turns a bound ListViewItem into its position within the ListView that hosts it, for one-way
 * display only, since converting back throws.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;

namespace Jaldalix._3DMaker.Converters
{
    public class IndexConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A value that is not a ListViewItem makes this cast throw.
            var item = (ListViewItem) value;
            var listView = ItemsControl.ItemsControlFromItemContainer(item) as ListView;
            
            if (listView != null)
            {
               int index = listView.ItemContainerGenerator.IndexFromContainer(item);
                return index;
            }
           // An item not hosted in a ListView shows index 0.
           return 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

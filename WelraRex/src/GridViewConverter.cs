/*
 * Binding converter that turns a ListViewItem into its 1-based row number as text, for numbering
 * rows in a ListView; conversion works one way only.
 */
using System;
using System.Globalization;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace WelraRex
{
        public class IndexConverter : IValueConverter
        {
                public object Convert(object value, Type TargetType, object parameter, CultureInfo culture)
                {
                        // value must be a ListViewItem hosted in a ListView; otherwise the cast
                        // throws or listView is null.
                        var item = (ListViewItem)value;
                        var listView = ItemsControl.ItemsControlFromItemContainer(item) as ListView;

                        // IndexFromContainer is 0-based and returns -1 for an unknown container,
                        // which shows as "0".
                        int index = listView.ItemContainerGenerator.IndexFromContainer(item) + 1;
                        return index.ToString();
                }

                public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
                {
                        throw new NotSupportedException();
                }
        }
}

/*
 * Maps a list of strings to a double for binding: 0.5 when the list's second entry is "IsReaded",
 * otherwise 1.0. ConvertBack returns null.
 */
using System;
using System.Windows.Data;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Collections.Generic;

namespace BestGoogleReader
{
    public class IsReadedConverter : IValueConverter
    {
        public object Convert(object value, Type targetType,
                              object parameter, System.Globalization.CultureInfo culture)
        {
            
            List<String> lists = value as List<String>;
            // Only index 1 is checked. A one-element list, or any other second entry, gives 1.0.
            if (lists.Count > 1 && lists[1] == "IsReaded")
            {
                return 0.5;
            }
            return 1.0;
        }

        public object ConvertBack(object value, Type targetType,
                              object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}

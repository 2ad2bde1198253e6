/*
 * Maps a boolean to a brush for display; converting back always throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows;

namespace StorageAnalyzer
{
    public class EnableToBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The as-cast gives null for a non-bool, and null == false is false, so null and
            // non-bool values get white; only a real false gets the disabled brush.
            if (value as bool? == false)
                return Application.Current.Resources["PhoneDisabledBrush"] as SolidColorBrush;
            else
                return new SolidColorBrush(Colors.White);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

/*
 * Turns a bound string into a BitmapImage. FileHelper.GetPicUrl extracts candidate picture paths
 * from the string, and the first one is used. When none are found, the converter falls back to
 * "1.png". ConvertBack returns null.
 */
using System;
using System.IO.IsolatedStorage;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace BestGoogleReader
{
    #region Class
    public class PicUrlConverter:IValueConverter
    {
        public object Convert(object value, Type targetType, 
                          object parameter, System.Globalization.CultureInfo culture)
        {
            string[] path = FileHelper.GetPicUrl((string)value);
            // The fallback image is built first and replaced only when a path exists.
            BitmapImage FlashImage = new BitmapImage(new Uri("1.png", UriKind.RelativeOrAbsolute));
            // An empty array keeps the fallback. Any paths after the first are ignored.
            if (path.Length > 0)
            {
                FlashImage = new BitmapImage(new Uri(path[0], UriKind.RelativeOrAbsolute));
                return FlashImage;
            }
            return FlashImage;
        }

        public object ConvertBack(object value, Type targetType,
                              object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
    #endregion Class
}

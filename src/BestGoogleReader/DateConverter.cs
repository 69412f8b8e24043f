/*
 * Turns a DateTimeOffset publish time into a relative-time label for data binding, measured
 * against the current UTC time. ConvertBack returns null, so the binding works one way only.
 */
using System;
using System.Linq;
using System.IO.IsolatedStorage;
using System.Windows.Data;

namespace BestGoogleReader
{
    #region Class
    public class DateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            DateTime nowtime = DateTime.UtcNow;
            // Casting here requires the bound value to be a DateTimeOffset; both times are
            // compared in UTC.
            DateTime pubtime = ((DateTimeOffset)value).UtcDateTime;
            TimeSpan ltime = nowtime.Subtract(pubtime);
            // Under a day, the unit shrinks until the gap fits. For example, 90 minutes gives
            // TotalHours 1.5, which is not under 1, so the result is Hours (1) with the hours
            // suffix. 40 seconds reaches the innermost branch and yields "40秒前".
            if(ltime.TotalDays < 1 && ltime.TotalDays >0)
            {
                if(ltime.TotalHours < 1 && ltime.TotalHours > 0)
                {
                    if(ltime.TotalMinutes < 1 && ltime.TotalMinutes > 0)
                    {
                        return String.Concat(ltime.Seconds, "秒前");
                    }
                    return String.Concat(ltime.Minutes, "分钟前");
                }
                return String.Concat(ltime.Hours, "小时前");
            }
            if ( ltime.TotalDays >= 1 && ltime.TotalDays < 6)
            {
                return String.Concat(ltime.Days, "天前");
            }
            // Six days or more shows the publish date itself, as a UTC short date, instead of a
            // relative count.
            if (ltime.TotalDays >= 6)
            {
                return pubtime.ToShortDateString();
            }
            // A negative gap means the publish time lies ahead of the local UTC clock, and it gets
            // a fixed label.
            if(ltime.TotalDays < 0)
            {
                return "不久前";
            }
            // Only a gap of exactly zero passes every test above and reaches this line.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
    #endregion Class
}

/*
 * Formats a TimeSpan as total hours, minutes, seconds and milliseconds for WPF binding, and parses
 * that text back into a TimeSpan. TimeSpan.MaxValue is shown as an empty string.
 */
using System;
using System.Windows.Data;

namespace Microscopic_Traffic_Simulator.Converters
{
    class FromTimeSpanToHoursString : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(
            object value
            , Type targetType
            , object parameter
            , System.Globalization.CultureInfo culture
            )
        {
            var timeSpan = (TimeSpan)value;
            if (timeSpan == TimeSpan.MaxValue)
                return string.Empty;
            // Total hours are truncated to an int and never roll over into days. For example, 1
            // day 2 h 5 min 3.25 s is written as 26:05:03.250.
            int hour = (int)timeSpan.TotalHours;
            return string.Format("{0}:{1:00}:{2:00}.{3:000}"
                , hour
                , timeSpan.Minutes
                , timeSpan.Seconds
                , timeSpan.Milliseconds
                );
        }

        public object ConvertBack(
            object value
            , Type targetType
            , object parameter
            , System.Globalization.CultureInfo culture
            )
        {
            TimeSpan timeSpan;
            // Hours of 24 or more, as Convert writes them, are read apart from the rest.
            string text = (string)value;
            int hours, colon = text.IndexOf(':');
            // The hour text must be non-empty, because colon has to be above zero. For
            // 26:05:03.250, hours is 26 and "0:05:03.250" parses to 5 min 3.25 s, so the sum gives
            // back the original span.
            if (colon > 0 && int.TryParse(text.Substring(0, colon), out hours)
                && TimeSpan.TryParse("0:" + text.Substring(colon + 1), out timeSpan))
                return TimeSpan.FromHours(hours) + timeSpan;
            // This covers text with no integer before the first colon, or whose rest does not
            // parse. A failed plain parse returns null.
            return TimeSpan.TryParse(text, out timeSpan) 
                ? timeSpan : (object)null;
        }

        #endregion
    }
}

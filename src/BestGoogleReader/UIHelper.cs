using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using System.Threading;

namespace BestGoogleReader
{
    /// <summary>
    /// 保护主UI线程和子线程交互的助手类
    /// </summary>
    public static class UIHelper
    {
        /// <summary>
        /// Runs the action on the UI thread and waits for it. A background caller blocks until the
        /// UI thread has run it.
        /// </summary>
        public static void UIInvoke(Action action)
        {
            var dispatcher = Deployment.Current.Dispatcher;
            if (dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                // Not on the UI thread, so wait for the method to complete execution on the UI thread
                var resetEvent = new ManualResetEvent(false);
                resetEvent.Reset();
                // Request the UI thread to invoke the method 
                dispatcher.BeginInvoke(() =>
                {
                    action();
                    // When the method completes running on the UI thread notify the waiting thread
                    resetEvent.Set();
                });
                // Wait until the method completes executing on the UI thread
                resetEvent.WaitOne();
            }
        }

        /// <summary>
        /// One generator for every call, so colors asked for in quick succession still differ.
        /// </summary>
        private static Random random = new Random();

        public static Color GetRandomColor()
        {
            // Each channel, alpha included, lies in 40 to 219.
            int alpha = random.Next(40, 220);
            int red = random.Next(40, 220);
            int green = random.Next(40, 220);
            int blue = random.Next(40, 220);
            return Color.FromArgb((byte)alpha, (byte)red, (byte)green, (byte)blue);
        }
        public static long unix_timestamp(System.DateTime time)
        {
            // Seconds since 1970; the epoch is converted to local time, so the result depends on
            // the time zone.
            System.DateTime start = System.TimeZoneInfo.ConvertTime(new System.DateTime(1970, 1, 1), System.TimeZoneInfo.Local);
            return (long)(time.ToUniversalTime() - start).TotalSeconds;
        }
    }
}

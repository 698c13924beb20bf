using Salamandra.Engine.Domain;
using System;
using System.Windows;

namespace Salamandra.Extensions
{
    public static class WindowExtensions
    {
        /// <summary>
        /// Restores a saved position (and size when withSize is true). Values of -1 (not saved)
        /// keep the window's own.
        /// </summary>
        public static void ApplyLocationInfo(this Window window, WindowLocationInfo locationInfo, bool withSize)
        {
            if (locationInfo.Top >= 0 && locationInfo.Left >= 0)
            {
                window.WindowStartupLocation = WindowStartupLocation.Manual;
                window.Top = locationInfo.Top;
                window.Left = locationInfo.Left;
            }

            if (withSize && locationInfo.Width > 0 && locationInfo.Height > 0)
            {
                window.Width = locationInfo.Width;
                window.Height = locationInfo.Height;
            }

            if (locationInfo.IsMaximized == true)
                window.WindowState = WindowState.Maximized;
        }

        /// <summary>
        /// Stores the position (and size when withSize is true); a maximized window stores its
        /// restored bounds.
        /// </summary>
        public static void SaveLocationInfo(this Window window, WindowLocationInfo locationInfo, bool withSize)
        {
            Rect bounds = window.WindowState == WindowState.Normal ? new Rect(window.Left, window.Top, window.ActualWidth, window.ActualHeight) : window.RestoreBounds;

            locationInfo.IsMaximized = window.WindowState == WindowState.Maximized;
            locationInfo.Top = (int)bounds.Top;
            locationInfo.Left = (int)bounds.Left;

            if (withSize)
            {
                locationInfo.Width = (int)bounds.Width;
                locationInfo.Height = (int)bounds.Height;
            }
        }

        /// <summary>
        /// Shrinks the window to the work area when it is larger.
        /// </summary>
        public static void SizeWindowToFit(this Window window)
        {
            Rect workArea = SystemParameters.WorkArea;

            if (window.Width > workArea.Width)
                window.Width = workArea.Width;

            if (window.Height > workArea.Height)
                window.Height = workArea.Height;
        }

        /// <summary>
        /// Moves the window so it lies within the virtual screen (all monitors).
        /// </summary>
        public static void MoveIntoView(this Window window)
        {
            double width = double.IsNaN(window.Width) ? window.ActualWidth : window.Width;
            double height = double.IsNaN(window.Height) ? window.ActualHeight : window.Height;
            double screenLeft = SystemParameters.VirtualScreenLeft;
            double screenTop = SystemParameters.VirtualScreenTop;
            double screenRight = screenLeft + SystemParameters.VirtualScreenWidth;
            double screenBottom = screenTop + SystemParameters.VirtualScreenHeight;

            if (double.IsNaN(window.Left) || double.IsNaN(window.Top))
                return;

            window.Left = Math.Max(screenLeft, Math.Min(window.Left, screenRight - width));
            window.Top = Math.Max(screenTop, Math.Min(window.Top, screenBottom - height));
        }
    }
}

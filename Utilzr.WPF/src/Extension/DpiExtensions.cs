using System;
using System.Windows;
using System.Windows.Media;

namespace Utilzr.WPF.Extension
{
    /// <summary>
    /// DPI helpers for elements that lay out text themselves.
    /// </summary>
    public static class DpiExtensions
    {
        /// <summary>
        /// Pixels per device-independent pixel of the monitor the visual is shown on (1.0 at 96 DPI).
        /// </summary>
        public static double GetDpi(this Visual visual)
        {
            return VisualTreeHelper.GetDpi(visual).PixelsPerDip;
        }

        /// <summary>
        /// Runs the action whenever the window hosting the element changes DPI. The window is looked up each time
        /// the element is loaded, and the handler is removed again when it is unloaded.
        /// </summary>
        public static void RegisterDpiChanged(this FrameworkElement element, Action onDpiChanged)
        {
            Window window = null;
            DpiChangedEventHandler handler = (s, e) => onDpiChanged();

            element.Loaded += (s, e) =>
            {
                window = Window.GetWindow(element);
                if (window != null)
                    window.DpiChanged += handler;
            };
            element.Unloaded += (s, e) =>
            {
                if (window != null)
                    window.DpiChanged -= handler;
                window = null;
            };
        }
    }
}

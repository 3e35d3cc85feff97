using System;
using System.Windows;

namespace Utilzr.WPF.Util
{
    /// <summary>
    /// A view made on the UI thread when it is first shown. The optional callback gets the view once it is made.
    /// </summary>
    public class LazyUI : LazyLoadDispatch<FrameworkElement>
    {
        public LazyUI(Func<FrameworkElement> factory, Action<FrameworkElement> created = null)
            : base(() =>
            {
                var view = factory();
                created?.Invoke(view);
                return view;
            })
        {
        }
    }
}

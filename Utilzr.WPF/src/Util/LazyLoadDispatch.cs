using System;
using System.Windows;

namespace Utilzr.WPF.Util
{
    /// <summary>
    /// A lazily made value that is made on the application's UI thread, as WPF elements must be.
    /// </summary>
    public class LazyLoadDispatch<T> : LazyLoad<T>
    {
        public LazyLoadDispatch(Func<T> factory) : base(factory)
        {
        }

        protected override T Create(Func<T> factory)
        {
            var dispatcher = Application.Current?.Dispatcher;
            return dispatcher == null || dispatcher.CheckAccess() ? factory() : dispatcher.Invoke(factory);
        }
    }
}

using System;

namespace Utilzr.WPF.Util
{
    /// <summary>
    /// A value made by its factory on first read and kept.
    /// </summary>
    public class LazyLoad<T>
    {
        private readonly Func<T> _factory;
        private readonly object _lock = new object();
        private T _value;

        public LazyLoad(Func<T> factory)
        {
            _factory = factory ?? throw new ArgumentNullException(nameof(factory));
        }

        public bool IsValueLoaded { get; private set; }

        public T Value
        {
            get
            {
                // Concurrent first reads wait on the lock, so the factory runs once; every later
                // read still takes the lock.
                lock (_lock)
                {
                    if (!IsValueLoaded)
                    {
                        // If Create throws, IsValueLoaded stays false and the next read calls the
                        // factory again.
                        _value = Create(_factory);
                        IsValueLoaded = true;
                    }
                    return _value;
                }
            }
        }

        /// <summary>
        /// An override runs inside the lock, so it must not read Value of this same instance on
        /// another thread and wait for it.
        /// </summary>
        protected virtual T Create(Func<T> factory) => factory();
    }
}

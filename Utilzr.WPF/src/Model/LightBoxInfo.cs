using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Utilzr.WPF.Model
{
    /// <summary>
    /// A lightbox over a window: its content (an element or a LazyUI), whether the close button and the background
    /// close it, and whether the content brings its own buttons. Setting Show to false closes it and runs onClosed.
    /// </summary>
    public class LightBoxInfo : INotifyPropertyChanged
    {
        private bool _show;
        private bool _hasClose;

        public event PropertyChangedEventHandler PropertyChanged;

        public LightBoxInfo(object content, bool cancelIsClickable = true, bool backgroundIsClickable = true, bool contentHasOwnButtons = false, Action onClosed = null)
        {
            Content = content;
            _hasClose = cancelIsClickable;
            BackgroundIsClickable = backgroundIsClickable;
            ContentHasOwnButtons = contentHasOwnButtons;
            OnClosed = onClosed;
            _show = content != null;
        }

        /// <summary>
        /// A lightbox that shows nothing.
        /// </summary>
        public static LightBoxInfo Empty() => new LightBoxInfo(null);

        public object Content { get; }

        public bool BackgroundIsClickable { get; }

        public bool ContentHasOwnButtons { get; }

        public Action OnClosed { get; }

        public bool HasClose
        {
            get => _hasClose;
            set { _hasClose = value; Changed(); }
        }

        public bool Show
        {
            get => _show;
            set
            {
                if (_show == value)
                    return;
                _show = value;
                Changed();
                if (!value)
                    OnClosed?.Invoke();
            }
        }

        private void Changed([CallerMemberName] string name = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}

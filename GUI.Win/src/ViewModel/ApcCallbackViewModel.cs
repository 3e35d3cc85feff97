using System.IO;
using System.Windows.Input;
using GetText;
using Utilizr;
using Utilzr.WPF;

namespace GUI.Win.ViewModel
{
    /// <summary>
    /// The popup of one file that the antivirus checks in the cloud (ApcCallbackWindow): checking, then clean. It is
    /// shown while antivirus messages are on and until the user closes it (WasShown).
    /// </summary>
    public class ApcCallbackViewModel : ParentViewModel
    {
        private bool _scanComplete;
        private bool _isClean;

        public ApcCallbackViewModel(string filePath)
        {
            FilePath = filePath;
            WasShown = Loadable<SharedDesktop.Settings>.Instance.ShowAntivirusMessages;
            L.LocaleChanged += (s, e) => OnPropertyChanged(nameof(Title), nameof(Message), nameof(CloseText));
        }

        public string FilePath { get; }

        public string FileName => Path.GetFileName(FilePath);

        /// <summary>
        /// Whether the popup is shown: false once the user has closed it.
        /// </summary>
        public bool WasShown { get; set; }

        public bool ScanComplete
        {
            get => _scanComplete;
            set
            {
                _scanComplete = value;
                OnPropertyChanged(nameof(ScanComplete), nameof(Title), nameof(Message));
            }
        }

        public bool IsClean
        {
            get => _isClean;
            set
            {
                _isClean = value;
                OnPropertyChanged(nameof(IsClean), nameof(Title), nameof(Message));
            }
        }

        public ITranslatable Title => !ScanComplete ? L._i("Checking a file in the cloud") : IsClean ? L._i("The file is safe") : L._i("The file was checked");

        public ITranslatable Message => !ScanComplete
            ? L._i("{0} is new to us: it is being checked in the cloud before it runs.", () => L.args(FileName))
            : L._i("{0} was checked in the cloud.", () => L.args(FileName));

        public ITranslatable CloseText { get; } = L._i("Close");
    }
}

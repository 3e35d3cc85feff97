using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using GetText;
using GUI.Win.ViewModel;
using SharedDesktop;

namespace GUI.Win.Notifications.LightBox.App
{
    /// <summary>
    /// A scheduled scan came due while results wait to be seen: it starts when the countdown ends or the user says so,
    /// unless the user goes to the smart scan's results or closes this first.
    /// </summary>
    public partial class ScheduledScan : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// The countdown length: the scan starts 30 ticks after the lightbox is loaded.
        /// </summary>
        private const int CountdownSeconds = 30;
        private readonly ScheduledScanType _scanType;
        private readonly Action _close;
        private readonly DispatcherTimer _timer;
        private int _secondsLeft = CountdownSeconds;

        public event PropertyChangedEventHandler PropertyChanged;

        public ScheduledScan(ScheduledScanType scanType, bool hasSmartScanResults, Action close)
        {
            InitializeComponent();
            _scanType = scanType;
            _close = close;
            HasSmartScanResults = hasSmartScanResults;
            LayoutRoot.DataContext = this;
            _timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
            _timer.Tick += (s, e) =>
            {
                // Counted down before Message is announced, so the first tick shows 29.
                _secondsLeft--;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Message)));
                // <= 0, not == 0, so the scan still starts if the count ever goes below zero.
                // StartScan stops the timer, so the scan starts once.
                if (_secondsLeft <= 0)
                    StartScan();
            };
            // The countdown runs only while the control is loaded. Loading it again resumes from
            // the seconds left and does not restart at 30.
            Loaded += (s, e) => _timer.Start();
            Unloaded += (s, e) => _timer.Stop();
        }

        public bool HasSmartScanResults { get; }

        public ITranslatable Title { get; } = L._i("A scheduled scan is about to start");

        /// <summary>
        /// The count is read when the text is rendered, so each announcement shows the current
        /// seconds.
        /// </summary>
        public ITranslatable Message => HasSmartScanResults
            ? L._i("It starts in {0} seconds and replaces the results of your last smart scan.", () => L.args(_secondsLeft))
            : L._i("It starts in {0} seconds; the threats found before that you have not dealt with are dismissed.", () => L.args(_secondsLeft));

        public ITranslatable StartNowText { get; } = L._i("Start now");

        public ITranslatable ViewResultsText { get; } = L._i("View results first");

        /// <summary>
        /// The lightbox was closed (its background clicked): no scan starts.
        /// </summary>
        public void StopCountdown() => _timer.Stop();

        private void StartScan()
        {
            _timer.Stop();
            // The lightbox is closed before the scan is started.
            _close?.Invoke();
            MalwareScanViewModel.Instance.StartScanForSchedule(_scanType);
        }

        private void StartNow_Click(object sender, RoutedEventArgs e) => StartScan();

        /// <summary>
        /// Stops the countdown, so no scan starts from this lightbox.
        /// </summary>
        private void ViewResults_Click(object sender, RoutedEventArgs e)
        {
            _timer.Stop();
            _close?.Invoke();
            ProtectionStatusViewModel.Instance.SmartScanViewResults();
        }
    }
}

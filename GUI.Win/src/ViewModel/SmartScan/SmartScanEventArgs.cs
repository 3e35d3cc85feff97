using System;

namespace GUI.Win.ViewModel.SmartScan
{
    /// <summary>
    /// A smart scan segment's event, with the message it gives (empty when it has none).
    /// </summary>
    public class SmartScanEventArgs : EventArgs
    {
        public string Message { get; }

        public SmartScanEventArgs(string message)
        {
            Message = message;
        }
    }
}

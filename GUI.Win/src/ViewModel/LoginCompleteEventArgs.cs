/*
 * EventArgs subclass carrying one settable boolean flag, which defaults to false.
 */
using System;

namespace GUI.Win.ViewModel
{
    public class LoginCompleteEventArgs : EventArgs
    {
        public bool CanStartSmartScan { get; set; }
    }
}

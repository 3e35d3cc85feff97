/*
 * Adds a ServiceFaulted event to the SmartScan scanner contract and inherits all its other
 * members.
 */
using System;
using GetText;
using System.Runtime.CompilerServices;
using SharedDesktop.Model;
using GUI.Win.View.SmartScan;
using GUI.Win.Controls;
using PropertyChanged;

namespace GUI.Win.ViewModel.SmartScan
{
    public interface ISmartScanServiceScannerViewModel : ISmartScanScannerViewModel
    {
        event EventHandler ServiceFaulted;
    }
}

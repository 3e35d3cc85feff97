/*
 * Describes one expandable SmartScan result section: its Index, header icon and text, intro, view,
 * colour, and results and separator flags. It also declares text initialisation and disposal.
 */
using System;
using Utilzr.WPF.Util;

namespace GUI.Win.ViewModel.SmartScan
{
    public interface ISmartScanResultsViewModel : IDisposable
    {
        event EventHandler IsExpandedInvalidated;
        int Index { get; }
        string ExpanderHeaderIcon { get; }
        GetText.ITranslatable ExpanderHeaderText { get; }
        string IntroText { get; }
        LazyUI View { get; }
        ExpanderTextForeground ExpanderTextForeground { get; }
        bool HasResults { get; }
        bool IsExpanded { get; set; }
        bool HasSeparator { get; }

        void InitText();
    }
}

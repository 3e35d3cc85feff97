using System.ComponentModel;
using GetText;
using JalleLix;
using static GetText.L;

namespace GUI.Win.Model
{
    /// <summary>
    /// A dropdown option for what realtime protection does with a file it detects. Value is fixed; only the label
    /// changes with the language, as it is read each time.
    /// </summary>
    public class VirusActionSelectionItem : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public JDIScanAction Value { get; }

        public ITranslatable DisplayValue => Value switch
        {
            JDIScanAction.JDIActionJustReport => _i("Block and report"),
            JDIScanAction.JDIActionDeleteAndReport => _i("Delete and report"),
            JDIScanAction.Quarntine => _i("Quarantine"),
            _ => _i("Unknown")
        };

        public VirusActionSelectionItem(JDIScanAction value)
        {
            Value = value;
        }
    }
}

using System.Windows.Controls;

namespace GUI.Win.Notifications.LightBox.App
{
    /// <summary>
    /// The progress of the check for an update and of its install, over AutoUpdateViewModel (the DataContext).
    /// </summary>
    public partial class AutoUpdate : UserControl
    {
        public AutoUpdate()
        {
            InitializeComponent();
        }
    }
}

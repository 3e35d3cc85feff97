/*
 * Design-time subclass that adds nothing to `BrowsersViewModel`.
 */
namespace GUI.Win.ViewModel {
    public class DesignTimeBrowsersViewModel : BrowsersViewModel {
        public DesignTimeBrowsersViewModel() : base()
        {
        }
    }
}

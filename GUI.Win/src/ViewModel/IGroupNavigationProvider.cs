/*
 * Lets a view model hand out its navigation group view model.
 */
using CyleRia;


namespace GUI.Win.ViewModel
{
    public interface IGroupNavigationProvider
    {
        NavigationGroupViewModel NavGroupVm { get; }
    }
}

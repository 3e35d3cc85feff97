/*
 * Lets a view model hand out its navigation item view model.
 */
using CyleRia;


namespace GUI.Win.ViewModel
{
    public interface INavigationProvider
    {
        NavigationItemViewModel NavItemVm { get; }
    }
}

/*
 * Builds the System Tuneup navigation group, made once through Instance, which gathers the junk,
 * duplicate, application, startup and browser view models under the Tuneup category.
 */
using GetText;
using System.Windows;
using GUI.Win.Util;
using GUI.Win.View;

namespace GUI.Win.ViewModel
{
	public class SystemTuneupViewModel : IGroupNavigationProvider
	{
		#region ---------- IGroupNavigationProvider ----------

		public NavigationGroupViewModel NavGroupVm { get; }

		#endregion

		private static SystemTuneupViewModel _instance;
		public static SystemTuneupViewModel Instance
		{
			get { return _instance ?? (_instance = new SystemTuneupViewModel()); }
		}

		/// <summary>
		/// Building the group reads each child's Instance, which creates those shared view models
		/// if they do not exist yet.
		/// </summary>
		private SystemTuneupViewModel()
		{
			NavGroupVm = new NavigationGroupViewModel(BrandingTokenNames.SystemTuneup, L._i("System Tuneup"), NavCategory.Tuneup, "JunkFiles,DuplicateFiles,Applications,StartupItems,BrowserSettings", "On/ss/images/navigation/speed-clean@2x.png/Off/ss/images/navigation/speed-clean-inactive@2x.png", JunkCleanerViewModel.Instance, DuplicatesViewModel.Instance, ApplicationsViewModel.Instance, StartupManagerViewModel.Instance, BrowsersViewModel.Instance);
		}
	}
}

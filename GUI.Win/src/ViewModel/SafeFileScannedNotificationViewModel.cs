/*
 * Toast view model that shows a translated message naming the file from the supplied args, and
 * exposes a settable close command that raises change notification. It passes a fixed notification
 * key to its base and re-raises Message on each locale change so the text re-translates.
 */
using System.Windows.Input;
using JalleLix;
using GetText;
using GUI.Win.View;
using SharedDesktop.Notifications.EventArgs;
using Utilizr.Logging;

namespace GUI.Win.ViewModel
{
	public class SafeFileScannedNotificationViewModel : AbstractToastNotificationEventArgs
	{
		public ICommand CloseCommand
		{
			get => _closeCommand;
			set
			{
				if (Equals(_closeCommand, value))
				{
					return;
				}
				_closeCommand = value;
				OnPropertyChanged(nameof(CloseCommand));
			}
		}

		private ICommand _closeCommand;

		private readonly SafeFileNotificationArgs _item;

		/// <summary>
		/// A null item leaves the file name argument null.
		/// </summary>
		public ITranslatable Message => L._i("{0} might be a potential privacy concern.", () => L.args(_item?.FileName));

		public SafeFileScannedNotificationViewModel(SafeFileNotificationArgs item) : base("safeFileScanned_notification")
		{
			_item = item;
			L.LocaleChanged += (s, e) =>
			{
				OnPropertyChanged(nameof(Message));
			};
		}
	}
}

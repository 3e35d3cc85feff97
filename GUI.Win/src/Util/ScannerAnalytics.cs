using Engine.Win;
using System;
using System.Collections.Generic;
using Utilizr;
using Utilizr.Logging;

namespace GUI.Win.Util
{
	/// <summary>
	/// Helper to add functionality of tracking time.
	/// </summary>
	internal static class ScannerAnalytics
	{
		private const string _logCat = "scanner-analytics";

		/// <summary>
		/// We keep track of timestamps for all scanners: Smart, Quick, System, Custom and Startup. Keeping Dictionary helps us with retrieving them.
		/// </summary>
		private static readonly System.Collections.Generic.Dictionary<Scanner, DateTime?> _startedTimestamps = new System.Collections.Generic.Dictionary<Scanner, DateTime?>();

		/// <summary>
		/// Every enum value is pre-filled with null, so reading a known scanner in Finishing never
		/// misses the key. Null means no start has been recorded yet. Enum values added later are
		/// covered automatically.
		/// </summary>
		static ScannerAnalytics()
		{
			foreach (Scanner s in System.Enum.GetValues(typeof(Scanner)))
			{
				_startedTimestamps[s] = null;
			}
		}

		/// <summary>
		/// Store the current timestamp and help track when scanner is starting.
		/// </summary>
		/// <param name="scanner">Enum prepared where we can choose to track a certain scanner.</param>
		/// <param name="appCenterEventName">Name of the event to report.</param>
		internal static void Starting(Scanner scanner, string appCenterEventName)
		{
			// An empty name throws before the try, so it reaches the caller. Failures inside the
			// try are only logged.
			if (string.IsNullOrEmpty(appCenterEventName))
			{
				throw new ArgumentException("appCenterEventName cannot be empty");
			}

			try
			{
				// The start time is stored before logging and tracking, so a failure in either
				// still leaves a start that Finishing can measure.
				_startedTimestamps[scanner] = System.DateTime.UtcNow;
				Log.Info(_logCat, string.Format("{0} has started scanning, reporting {1}.", scanner, appCenterEventName));
				AppCenterHelper.TrackEvent(appCenterEventName, null);
			}
			catch (System.Exception e)
			{
				Log.Exception(_logCat, e, appCenterEventName);
			}
		}

		/// <summary>
		/// Called after the scanner has ended.
		/// Reports the event together with the duration of the scan.
		/// </summary>
		/// <param name="scanner">Enum prepared where we can choose to track a certain scanner.</param>
		/// <param name="appCenterEventName">Name of the event to report.</param>
		internal static void Finishing(Scanner scanner, string appCenterEventName, System.Collections.Generic.Dictionary<string, string> eventProperties = null)
		{
			if (string.IsNullOrEmpty(appCenterEventName))
			{
				throw new ArgumentException("appCenterEventName cannot be empty");
			}

			try
			{
				// if we don't have the timestamp stored, nothing will happen and we stop the code here
				DateTime? startTimestamp = _startedTimestamps[scanner];
				// Finishing without an earlier Starting reports nothing. The stored start is not
				// cleared here, so a second Finishing measures from the same start.
				if (startTimestamp == null)
				{
					return;
				}

				// UTC keeps a daylight-saving switch during a scan from skewing the duration.
				TimeSpan scanDuration = System.DateTime.UtcNow - startTimestamp.Value;
				Log.Info(_logCat, string.Format("{0} has finished scanning after {2}, reporting {1}.", scanner, appCenterEventName, scanDuration));

				// A dictionary supplied by the caller is not copied, so the duration keys are
				// added to the caller's own instance.
				if (eventProperties == null)
				{
					eventProperties = new Dictionary<string, string>();
				}

				AddDurationProperties(eventProperties, scanDuration);
				AppCenterHelper.TrackEvent(appCenterEventName, eventProperties);
			}
			catch (Exception e)
			{
				Log.Exception(_logCat, e, appCenterEventName);
			}
		}

		/// <summary>
		/// We want to know if a scan has happened quickly.
		/// We decided to differentiate different types of fast scans as it is helpful comparing them when debugging.
		/// </summary>
		/// <param name="properties">Event properties to report. Extra information is added here.</param>
		/// <param name="scanDuration">TimeSpan that calculates the duration of the scan.</param>
		private static void AddDurationProperties(Dictionary<string, string> properties, TimeSpan scanDuration)
		{
			// The buckets are cumulative, not exclusive. A 90 s scan gives false for 60s and true
			// for 120s through 3h. A scan of 3h or more is false for all of them.
			properties["durationUnder_60s"] = scanDuration.TotalSeconds < 60 ? AppCenterHelper.IsTrue : AppCenterHelper.IsFalse;
			properties["durationUnder_120s"] = scanDuration.TotalSeconds < 120 ? AppCenterHelper.IsTrue : AppCenterHelper.IsFalse;
			properties["durationUnder_5m"] = scanDuration.TotalSeconds < 300 ? AppCenterHelper.IsTrue : AppCenterHelper.IsFalse;
			properties["durationUnder_10m"] = scanDuration.TotalSeconds < 600 ? AppCenterHelper.IsTrue : AppCenterHelper.IsFalse;
			properties["durationUnder_20m"] = scanDuration.TotalSeconds < 1200 ? AppCenterHelper.IsTrue : AppCenterHelper.IsFalse;
			properties["durationUnder_30m"] = scanDuration.TotalSeconds < 1800 ? AppCenterHelper.IsTrue : AppCenterHelper.IsFalse;
			properties["durationUnder_1h"] = scanDuration.TotalSeconds < 3600 ? AppCenterHelper.IsTrue : AppCenterHelper.IsFalse;
			properties["durationUnder_2h"] = scanDuration.TotalSeconds < 7200 ? AppCenterHelper.IsTrue : AppCenterHelper.IsFalse;
			properties["durationUnder_3h"] = scanDuration.TotalSeconds < 10800 ? AppCenterHelper.IsTrue : AppCenterHelper.IsFalse;
		}

		/// <summary>
		/// Supported Scanner types for scan time tracking, where 0 corresponds to Smart Scan all the way to 9 which is Application Uninstaller.
		/// </summary>
		internal enum Scanner
		{
			SmartAggregate = 0,
			QuickMalware = 1,
			SystemMalware = 2,
			CustomMalware = 3,
			StartupPrograms = 4,
			BrowserCleanup = 5,
			JunkCleanup = 6,
			DuplicateFinder = 7,
			DuplicateFinderCustom = 8,
			ApplicationUninstaller = 9,
			MalwareCookie = 10,
			Startup = StartupPrograms,
			PrivacyAdvisor = BrowserCleanup,
			JunkCleaner = JunkCleanup,
			DuplicateFileFinder = DuplicateFinder
		}

	}
}

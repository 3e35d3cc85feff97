/*
 * Carries one user's Windows profile details and a worker-thread count as a serializable settings
 * object for disk cleaning. It is marked for both classic and data-contract serialization, and
 * each value is set once through the constructor and never changed afterwards.
 */
using System;
using System.Runtime.Serialization;

namespace SystemToolsWindows.DiskCleaner
{
	[Serializable]
	[DataContract]
	public class DiskCleanerInfo
	{
		[DataMember]
		public string UserWindirPath { get; private set; }
		[DataMember]
		public string UserTempPath { get; private set; }
		[DataMember]
		public string UserLocalAppDataPath { get; private set; }
		[DataMember]
		public string UserHomeProfilePath { get; private set; }
		[DataMember]
		public string UserSID { get; private set; }
		[DataMember]
		public string UserHomeDrive { get; private set; }
		/// <summary>
		/// Defaults to 1 when the caller omits it; the constructor does no range check, so zero or
		/// negative values are stored as given.
		/// </summary>
		[DataMember]
		public int ThreadCount { get; private set; }

		/// <summary>
		/// The SID comes first here even though its property is declared fifth, so positional
		/// callers must follow this parameter order.
		/// </summary>
		public DiskCleanerInfo(string userSID, string userWindirPath, string userTempPath, string userLocalAppDataPath, string userHomeProfilePath, string userHomeDrive, int threadCount = 1)
		{
			UserWindirPath = userWindirPath;
			UserTempPath = userTempPath;
			UserLocalAppDataPath = userLocalAppDataPath;
			UserSID = userSID;
			UserHomeProfilePath = userHomeProfilePath;
			UserHomeDrive = userHomeDrive;
			ThreadCount = threadCount;
		}
	}
}

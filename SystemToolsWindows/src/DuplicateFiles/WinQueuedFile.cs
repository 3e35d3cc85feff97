/*
 * Wraps one file path for the duplicate-file scan and captures its size, UTC creation and write
 * times, and attributes in a single FileSystem query at construction. These values are a snapshot,
 * so later changes to the file on disk are not reflected.
 */
using System;
using System.IO;
using Utilizr.FileSystem;

namespace SystemToolsWindows.DuplicateFiles
{
	public class WinQueuedFile : IQueuedFile
	{
		public string Name { get; }
		public string FullName { get; }
		public string Extension { get; }
		public long Length { get; private set; }
		public FileAttributes Attributes { get; private set; }
		public DateTime CreationTimeUtc { get; private set; }
		public DateTime ModifiedTimeUtc { get; private set; }


		public WinQueuedFile(string file)
		{
			FullName = file;
			Name = Path.GetFileName(file);
			// Includes the leading dot, so "report.txt" gives ".txt", and gives an empty string
			// when there is no extension.
			Extension = Path.GetExtension(file);

			// Starts as -1 so the finally block always has a handle value to release, even if
			// OpenPath throws.
			var handle = new IntPtr(-1);
			try
			{
				var data = FileSystem.OpenPath(file, out handle);
				Length = FileSystem.GetSize(data);
				CreationTimeUtc = FileSystem.ToDateTime(data.ftCreationTime, DateTimeKind.Utc);
				ModifiedTimeUtc = FileSystem.ToDateTime(data.ftLastWriteTime, DateTimeKind.Utc);
				Attributes = FileSystem.ToFileAttributes(data.dwFileAttributes);
			}
			finally
			{
				FileSystem.OpenPathFinished(handle);
			}
		}
	}
}

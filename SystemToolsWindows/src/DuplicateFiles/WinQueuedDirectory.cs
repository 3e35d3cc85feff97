/*
 * Wraps a directory path for the duplicate-file scan, reading its attributes once through
 * FileSystem when constructed and releasing the opened handle whether or not that read succeeds.
 * Child folders and files are listed through FileSystem again on each call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Utilizr.FileSystem;

namespace SystemToolsWindows.DuplicateFiles
{
	public class WinQueuedDirectory : IQueuedDirectory
	{
		public string Name { get; }
		public string FullName { get; }
		public FileAttributes Attributes { get; }

		public WinQueuedDirectory(string directory)
		{
			// Trimming a trailing separator first makes "C:\Temp\Logs\" yield "Logs" rather than
			// an empty name.
			Name = Path.GetFileName(directory.TrimEnd(Path.DirectorySeparatorChar));
			FullName = directory;

			// Starts as -1 so the finally block has a defined handle to pass even if OpenPath
			// throws before assigning one.
			var handle = new IntPtr(-1);
			try
			{
				var data = FileSystem.OpenPath(directory, out handle);
				Attributes = FileSystem.ToFileAttributes(data.dwFileAttributes);
			}
			finally
			{
				FileSystem.OpenPathFinished(handle);
			}
		}

		public IEnumerable<string> GetDirectories()
		{
			return FileSystem.GetChildFolders(FullName, false);
		}

		public IEnumerable<string> GetFiles()
		{
			return FileSystem.GetChildFiles(FullName, false);
		}
	}
}

/*
 * Supplies the Windows-specific parts of AbstractFileDuplicatesManagement. Its factory overrides
 * create the Win* group, item, queued-file and queued-directory types. It also tests whether a
 * file is a cloud placeholder and reads file contents through raw Win32 calls. ReadFileBytes
 * returns either the whole file or only the first BytesThreshold bytes, and reports which one
 * through isPartialBytes.
 */
using Utilizr;
using System;
using System.IO;
using Utilizr.FileSystem;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Utilizr.Windows;
using static Utilizr.Windows.Win32;
using Microsoft.Win32.SafeHandles;

namespace SystemToolsWindows.DuplicateFiles
{
    public class WinFileDuplicatesManagement : AbstractFileDuplicatesManagement, IManagement
    {
        public WinFileDuplicatesManagement(bool addDefaultWhitelistExtensions, int workerCount)
            : base(addDefaultWhitelistExtensions, workerCount)
        {
            
        }

        /// <summary>
        /// Each factory override only constructs the matching Windows type from its arguments.
        /// </summary>
        protected override IFileDuplicateGroup CreateFileDuplicateGroup(IFileDuplicateItem fileDuplicateItem, string fileHash)
        {
            return new WinFileDuplicateGroup(fileDuplicateItem, fileHash);
        }

        protected override IFileDuplicateItem CreateFileDuplicateItem(string filePath, long size, DateTime creationTimeUtc, DateTime modifiedTimeUtc)
        {
            return new WinFileDuplicateItem(filePath, size, creationTimeUtc, modifiedTimeUtc);
        }

        protected override IQueuedFile CreateQueuedFile(string file)
        {
            return new WinQueuedFile(file);
        }
        protected override IQueuedDirectory CreateQueuedDirectory(string directory)
        {
            return new WinQueuedDirectory(directory);
        }

        internal override bool IsCloudPlaceholderItem(FileAttributes attributes)
        {
            // Each flag is tested on its own, so a file carrying either one counts as a
            // placeholder.
            var fileAttributes = (uint)attributes;

            // if offline or recall open then we will skip, these items initiate
            // a download if we try and process them
            return (fileAttributes & FILE_ATTRIBUTE_RECALL_ON_DATA_ACCESS) ==
                (FILE_ATTRIBUTE_RECALL_ON_DATA_ACCESS) ||
                (fileAttributes & FILE_ATTRIBUTE_RECALL_ON_OPEN) == (FILE_ATTRIBUTE_RECALL_ON_OPEN);
        }
        protected override byte[] ReadFileBytes(string file, long fileLength, bool forceFullBytes, out bool isPartialBytes)
        {
            // Opened read-only with read sharing, so other readers are not blocked. On failure the
            // handle value is negative and a Win32Exception is thrown before any buffer is
            // allocated.
            var hFile = Win32.CreateFileW(file.UncFullPath(), GENERIC_READ, FILE_SHARE_READ, IntPtr.Zero, OPEN_EXISTING, FILE_ATTRIBUTE_NORMAL, IntPtr.Zero);
            if ((int)hFile < 0)
                throw new Win32Exception(Marshal.GetLastWin32Error());

            // A partial read happens only when it is not forced and the file is larger than
            // BytesThreshold; a file exactly at the threshold is read in full.
            isPartialBytes = !forceFullBytes && fileLength > BytesThreshold;
            var bytesCount = isPartialBytes ? BytesThreshold : (uint)fileLength;
            var bytesRead = 0U;
            var buffer = new byte[bytesCount];
            var gcHandle = new GCHandle();

            try
            {
                // Pinning keeps the buffer from moving so ReadFile can write into it through a raw
                // pointer.
                gcHandle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
                var bufferPtr = gcHandle.AddrOfPinnedObject();

                var readSuccess = Win32.ReadFile(hFile, bufferPtr, bytesCount, ref bytesRead, IntPtr.Zero);
                if (readSuccess < 1)
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }
            }
            finally
            {
                // Runs even when ReadFile fails, so the handle is closed and the pin released
                // before the exception propagates.
                Win32.CloseHandle(hFile);
                if (gcHandle.IsAllocated)
                    gcHandle.Free();
            }

            return buffer;
        }
    }
}

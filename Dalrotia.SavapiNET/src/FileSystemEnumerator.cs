using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Dalrotia.SavapiNET
{
    ///<summary>
    /// Enumerator that executes an action for each encountered path.
    ///</summary>
    internal class FileSystemEnumerator
    {
        /// <summary>
        /// Checked before each file and each directory, so an abort stops the walk at the next
        /// file.
        /// </summary>
        private bool scanWasAborted;
        private Action<string> actionToBeTaken;
        private Action<Exception> onErrorAction;

        ///<summary>
        /// Aborts the enumeration operation.
        ///</summary>
        public void AbortEnumerating()
        {
            scanWasAborted = true;
        }

        ///<summary>
        /// Enumerates all files within the specified directory and executes the specified
        /// action for each encountered path.
        ///</summary>
        ///<param name="directory">The top-level directory to enumerate.</param>
        ///<param name="action">The action to be taken for each encountered path.</param>
        ///<param name="errorAction">The action to be taken when an error occurrs.</param>
        public void Enumerate(string directory, Action<string> action, Action<Exception> errorAction)
        {
            // Callbacks are stored in fields, so two overlapping Enumerate calls on one instance
            // would overwrite each other.
            actionToBeTaken = action;
            onErrorAction = errorAction;
            // Reset so that an earlier abort does not stop a new enumeration.
            scanWasAborted = false;

            EnumerateDirectoryWithAbort(directory);
        }

        private void EnumerateDirectoryWithAbort(string directoryPath)
        {
            if (scanWasAborted)
            {
                return;
            }

            // Process all files within the current directory.
            foreach (var filePath in TryGetFiles(directoryPath).Where(filePath => !scanWasAborted))
            {
                actionToBeTaken(filePath);
            }

            // Traverse subdirectories.
            foreach (var dir in TryGetDirectories(directoryPath))
            {
                EnumerateDirectoryWithAbort(dir);
            }
        }

        private IEnumerable<string> TryGetFiles(string directory)
        {
            try
            {
                // Enumeration is lazy, so errors raised while iterating, rather than when
                // starting, are not caught here.
                return Directory.EnumerateFiles(directory);
            }
            catch (Exception e)
            {
                onErrorAction(e);
            }
            // After an error the directory is treated as empty and the walk goes on.
            return Enumerable.Empty<string>();
        }

        private IEnumerable<string> TryGetDirectories(string directory)
        {
            try
            {
                return Directory.EnumerateDirectories(directory);
            }
            catch (Exception e)
            {
                onErrorAction(e);
            }
            return Enumerable.Empty<string>();
        }
    }
}

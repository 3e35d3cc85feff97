using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using Utilizr.Logging;

namespace Dalrotia.SavapiNET
{
    /// <summary>
    /// Allows moving and moving back engine files when engine update
    /// is performed.
    /// </summary>
    public sealed class EngineReloadHelper : IDisposable
    {
        /// <summary>
        /// Engine version and engine files listed in an engine dat file.
        /// </summary>
        internal class EngineFileSet
        {
            /// <summary>
            /// Stays null when no line in the dat file matches the version pattern.
            /// </summary>
            public string Version;
            /// <summary>
            /// Starts empty, so a missing dat file yields an empty set and moves nothing.
            /// </summary>
            public List<string> Files = new List<string>();
        }

        private readonly string engineDirectory;
        private string movedEngineDirectory;

        /// <summary>
        /// Number of extra attempts after the first failed move; with 5, a file is tried 6 times in
        /// total.
        /// </summary>
        private int retryTimes;
        /// <summary>
        /// Milliseconds waited between move attempts; 5 retries at 1000 ms can block for about 5
        /// seconds per file.
        /// </summary>
        private int delayOnRetry;

        /// <summary>
        /// Engine Reload Helper allows moving engine files to a directory in
        /// the same location used by the instance for later use if engine update
        /// has failed.
        /// </summary>
        /// <param name="engineDirectory">The directory in which the engine directory is</param>
        public EngineReloadHelper(string engineDirectory)
        {
            this.engineDirectory = engineDirectory;
            this.retryTimes = 5;
            this.delayOnRetry = 1000;
        }

        /// <summary>
        /// Directory to which the engine files were moved.
        /// </summary>
        public string MovedDirectory
        {
            get { return movedEngineDirectory; }
        }

        /// <summary>
        /// Moves engine files reported by the engine dat files to a temporary directory so
        /// when engine reload is performed these files are invalid.
        /// </summary>
        public void MoveEngineFiles()
        {
            // Create the temporary directory with a time tick value.
            movedEngineDirectory = Path.Combine(engineDirectory, Environment.TickCount.ToString());
            // The tick count makes the name depend on when the move happens; an existing folder of
            // that name is reused rather than replaced.
            if (!Directory.Exists(movedEngineDirectory))
            {
                Directory.CreateDirectory(movedEngineDirectory);
            }

            // Both dat files are parsed before they are moved, since the listed file names come
            // from them.
            var engine = ParseEngineDatFile(Path.Combine(engineDirectory, Strings.avscanusle_dat));
            var vdf = ParseEngineDatFile(Path.Combine(engineDirectory, Strings.avscanvdf_dat));

            // Listed files are moved before the dat files themselves, so the dat files stay behind
            // if a file move throws.
            engine.Files.ForEach(f => MoveWithRetry(Path.Combine(engineDirectory, f), Path.Combine(movedEngineDirectory, f)));
            vdf.Files.ForEach(f => MoveWithRetry(Path.Combine(engineDirectory, f), Path.Combine(movedEngineDirectory, f)));

            // The dat files are moved last so that UndoMoveEngineFiles can parse them from the
            // moved directory.
            MoveIfAvailable(Strings.avscanusle_dat, engineDirectory, movedEngineDirectory);
            MoveIfAvailable(Strings.avscanvdf_dat, engineDirectory, movedEngineDirectory);

            // Any *.vdf left in the top folder is also moved, including files not listed in either
            // dat file.
            MoveLocalVdfIfAvailable(engineDirectory, movedEngineDirectory);
        }

        /// <summary>
        /// Only the top directory is searched; subfolders, including the moved directory, are not
        /// touched.
        /// </summary>
        private void MoveLocalVdfIfAvailable(string sourceDirectory, string destinationDirectory)
        {
            var vdfFiles = Directory.GetFiles(sourceDirectory, Strings._Wildcard__vdf, SearchOption.TopDirectoryOnly);

            for (int i = 0; i < vdfFiles.Length; i++)
            {
                var sourceFile = Path.Combine(sourceDirectory, Path.GetFileName(vdfFiles[i]));
                var destFile = Path.Combine(destinationDirectory, Path.GetFileName(vdfFiles[i]));
                MoveWithRetry(sourceFile, destFile);
            }
        }

        /// <summary>
        /// A missing file is skipped rather than reported, so a partial engine folder can still be
        /// moved.
        /// </summary>
        private void MoveIfAvailable(string fileName, string sourceDirectory, string destinationDirectory)
        {
            var path = Path.Combine(sourceDirectory, fileName);

            if (!File.Exists(path))
            {
                return; // path doesn't exist (to move)
            }
            MoveWithRetry(path, Path.Combine(destinationDirectory, fileName));
        }

        /// <summary>
        ///  Moves engine files from the temporary directory created with
        ///  <see cref="EngineReloadHelper.MoveEngineFiles"/> method back to their
        ///  original location
        /// </summary>
        public void UndoMoveEngineFiles()
        {
            // Undo needs a prior MoveEngineFiles call; after a successful undo the field is empty,
            // so a second undo or Dispose throws.
            if (string.IsNullOrEmpty(movedEngineDirectory))
            {
                throw new Exception("Move operation of the engine files was not performed.");
            }

            // The dat files are read from the moved directory, which is why MoveEngineFiles moves
            // them last.
            var engine = ParseEngineDatFile(Path.Combine(movedEngineDirectory, Strings.avscanusle_dat));
            var vdf = ParseEngineDatFile(Path.Combine(movedEngineDirectory, Strings.avscanvdf_dat));

            engine.Files.ForEach(f => MoveWithRetry(Path.Combine(movedEngineDirectory, f), Path.Combine(engineDirectory, f)));
            vdf.Files.ForEach(f => MoveWithRetry(Path.Combine(movedEngineDirectory, f), Path.Combine(engineDirectory, f)));

            MoveIfAvailable(Strings.avscanusle_dat, movedEngineDirectory, engineDirectory);
            MoveIfAvailable(Strings.avscanvdf_dat, movedEngineDirectory, engineDirectory);

            MoveLocalVdfIfAvailable(movedEngineDirectory, engineDirectory);

            // The non-recursive delete throws if anything is left in the moved directory.
            Directory.Delete(movedEngineDirectory);
            // Cleared so that a repeated undo is rejected instead of reusing a deleted directory.
            movedEngineDirectory = string.Empty;
        }

        private void MoveWithRetry(string sourceFile, string destFile)
        {
            // A missing source is skipped, which lets dat entries for absent files pass silently.
            if (!File.Exists(sourceFile))
            {
                return;
            }

            // The bound uses <=, so the loop makes retryTimes + 1 attempts.
            for (int i = 0; i <= retryTimes; ++i)
            {
                try
                {
                    File.Move(sourceFile, destFile);
                }
                catch (IOException ex)
                {
                    // Only IOException is retried; on the final attempt it is logged and rethrown.
                    if (i == retryTimes)
                    {
                        Log.Exception(ex, $"Error moving file from {sourceFile} to {destFile}");
                        throw;
                    }

                    System.Threading.Thread.Sleep(delayOnRetry);
                    continue;
                }
                catch (Exception ex)
                {
                    Log.Exception(ex, $"Error moving file from {sourceFile} to {destFile}");
                    throw;
                }

                break;
            }
        }

        /// <summary>
        /// A missing file returns an empty set rather than throwing.
        /// </summary>
        internal static EngineFileSet ParseEngineDatFile(string vdfDat)
        {
            var result = new EngineFileSet();

            if (!File.Exists(vdfDat))
            {
                return result;
            }

            var configurationLines = File.ReadAllLines(vdfDat);

            var reEngineVersion = new Regex(Strings.Engine_version_________________________s__);
            var reEngineFile = new Regex(Strings.Engine_file_____________________________s__);

            foreach (var line in configurationLines)
            {
                // Only the first version match is kept; later version lines are ignored.
                if (string.IsNullOrEmpty(result.Version))
                {
                    var matchVer = reEngineVersion.Match(line);
                    if (matchVer.Success && matchVer.Groups.Count >= 2)
                    {
                        result.Version = matchVer.Groups[1].Value;
                    }
                }

                var matchFile = reEngineFile.Match(line);
                // Group 1 holds the file name; it is trimmed because the pattern may capture
                // surrounding spaces.
                if (matchFile.Success && matchFile.Groups.Count >= 2)
                {
                    result.Files.Add(matchFile.Groups[1].Value.Trim());
                }
            }

            return result;
        }

        /// <summary>
        /// Undo engine files move.
        /// </summary>
        public void Dispose()
        {
            // Dispose throws if no move happened, since UndoMoveEngineFiles rejects an empty moved
            // directory.
            UndoMoveEngineFiles();
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Utilizr.Logging;

namespace Dalrotia.SavapiNET
{
    ///<summary>
    ///<para>
    /// Module's naming scheme is introduced in order to guarantee independence from multiple SAVAPI_init() .. SAVAPI_deinit() instances.
    /// The module name is randomized so it can't be guessed, thus allowing for an independent system.
    /// Names are derived from the native module stuffed betweet a leading and a trailing string. Thus allowing to remove this temporary instance in which the modules are stored without doubt
    /// about deleting something else or not deleteing something that belongs to a module.
    ///</para>
    /// </summary>
    public class Module
    {
        /// <summary>
        /// A Mutex used only in-process guards the instance count; a lock would give the same
        /// protection.
        /// </summary>
        readonly Mutex mutex = new Mutex();
        private const int retries = 5;
        private const int delayOnRetry = 100;
        private const bool ignoreCopyException = false;
        private const bool ignoreUnregisterException = false;

        private EngineModuleType type;
        private string dirPath;
        private List<string> filesPath;
        /// <summary>
        /// Reference count of instances; the files are removed when it drops back to zero.
        /// </summary>
        private int totalInstances = 0;

        /// <summary>
        /// Module type.
        /// </summary>
        public EngineModuleType Type
        {
            get { return type; }
        }

        /// <summary>
        /// Directory path where this module files are registered.
        /// </summary>
        public string DirPath
        {
            get { return dirPath; }
        }

        /// <summary>
        /// Declares that this module is used by an instance.
        /// </summary>
        public void SetInstance()
        {
            mutex.WaitOne();
            totalInstances++;
            mutex.ReleaseMutex();
        }

        /// <summary>
        /// Declares that this module isn't used by an instance.
        /// The instance has a module <b>destruction ownership</b> in the sense that when an instance is unregistered, all module files are removed.
        /// </summary>
        public void UnsetInstance()
        {
            mutex.WaitOne();
            try
            {
                // The count goes down and is checked under the mutex, so only one caller sees zero
                // and destroys the module.
                totalInstances--;

                if (totalInstances != 0)
                {
                    return;
                }
            }
            finally
            {
                mutex.ReleaseMutex();
            }

            try
            {
                // Deletion runs outside the mutex, so other callers are not blocked while the
                // files are removed.
                DestroyModule();
            }
            catch (Exception ex)
            {
                // Rethrowing with throw ex resets the stack trace to this line.
                throw ex;
            }
        }

        /// <summary>
        /// Create a new Module.
        /// </summary>
        /// <param name="type">Module type.</param>
        /// <param name="filesPath">List with module file paths.</param>
        public Module(EngineModuleType type, List<string> filesPath)
        {
            this.type = type;
            this.filesPath = filesPath;

            // The directory name is chosen only after checking that the path is not already in
            // use.
            dirPath = GenerateUniquePath(ModulesManager.Manager.RootDirPath);
            Directory.CreateDirectory(dirPath);

            // Files are copied in the constructor, so a copy failure leaves the new directory in
            // place and throws.
            RegisterFiles();
        }

        /// <summary>
        /// Create a new random path where module should be stored.
        /// </summary>
        /// <param name="dirPath"></param>
        /// <returns></returns>
        private string GetRandomPath(string dirPath)
        {
            string randomFileName = Path.GetRandomFileName();

            // The random name is cut to the template length; a shorter name is kept as it is.
            if (randomFileName.Length > ModulesManager.Manager.DirTemplateLength)
            {
                randomFileName = randomFileName.Substring(0, ModulesManager.Manager.DirTemplateLength);
            }

            return Path.Combine(dirPath, ModulesManager.Manager.DirTemplateName + randomFileName);
        }

        /// <summary>
        /// Generate an unused random path.
        /// </summary>
        /// <param name="dirPath"></param>
        /// <returns></returns>
        private string GenerateUniquePath(string dirPath)
        {
            string currentPath = GetRandomPath(dirPath);

            // Retries while the name exists as a file or a directory; there is no upper bound on
            // attempts.
            while (Directory.Exists(currentPath) || File.Exists(currentPath))
            {
                currentPath = GetRandomPath(dirPath);
            }

            return currentPath;
        }

        private void CopyFileWithRetry(string source, string dest)
        {
            // Unlike EngineReloadHelper, retries counts total attempts: 5 tries, with 100 ms
            // between them.
            for (int i = 0; i < retries; ++i)
            {
                try
                {
                    // Overwrite is true, so an existing destination file is replaced.
                    File.Copy(source, dest, true);
                }
                catch (Exception)
                {
                    if (i == retries - 1)
                    {
                        throw;
                    }

                    Thread.Sleep(delayOnRetry);
                    continue;
                }
                break;
            }
        }

        /// <summary>
        /// Physically register the module by copying the module files.
        /// </summary>
        private void RegisterFiles()
        {
            foreach (var filePath in filesPath)
            {
                // Module file names are relative to the SDK bin path and keep the same relative
                // name in the module directory.
                var source = Path.Combine(Savapi.SavapiSdkBinPath, filePath);
                var dest = Path.Combine(dirPath, filePath);
                CopyFileWithRetry(source, dest);
            }
        }

        /// <summary>
        /// Destroy the module by removing the module files and module directory.
        /// </summary>
        private void DestroyModule()
        {
            // The recursive delete is retried for locked files; after 5 failed attempts the last
            // exception is rethrown.
            for (int i = 0; i < retries; ++i)
            {
                try
                {
                    if (Directory.Exists(dirPath))
                    {
                        Directory.Delete(dirPath, true);
                    }
                }
                catch (Exception ex)
                {
                    if (i == retries - 1)
                    {
                        throw ex;
                    }

                    Thread.Sleep(delayOnRetry);
                    continue;
                }
                break;
            }
        }

        /// <summary>
        /// Force module destruction.
        /// This should be called to destroy modules created by SAVAPI_engine_modules_get or when ignoreCopyException is true.
        /// </summary>
        public void DestroyIfUnused()
        {
            bool destroy = false;

            // The count is read under the mutex, but deletion happens after release, so an
            // instance registered in between can lose its files.
            mutex.WaitOne();

            if (totalInstances == 0)
            {
                destroy = true;
            }

            mutex.ReleaseMutex();

            if (destroy)
            {
                DestroyModule();
            }
        }
    }
}

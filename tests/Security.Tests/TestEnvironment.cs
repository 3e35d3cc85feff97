using System;
using System.IO;
using Xunit;

// Tests share the program's singletons (settings, engine, servers), so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Security.Tests
{
    /// <summary>
    /// The test host runs with HOME, XDG_DATA_HOME and MONO_REGISTRY_PATH under bin/home (see the csproj); folders
    /// a test lays out go under a fresh temporary folder of its own.
    /// </summary>
    public static class TestEnvironment
    {
        public static string NewFolder(string name)
        {
            var path = Path.Combine(Path.GetTempPath(), "security-tests", name + "-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(path);
            return path;
        }
    }
}

using System;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

// The program keeps its state in statics (settings, the signed-in user, the P2P connection), so
// the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Branevan.Tests
{
    /// <summary>
    /// Points the home, settings, data and index folders at a temporary folder before any test
    /// runs, so no test reads or writes the real user's files.
    /// </summary>
    internal static class TestEnvironment
    {
        public static string Root { get; private set; }

        [ModuleInitializer]
        internal static void Initialize()
        {
            Root = Path.Combine(Path.GetTempPath(), "branevan-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Root);
            Environment.SetEnvironmentVariable("HOME", Root);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root, "config"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Root, "data"));
            Environment.SetEnvironmentVariable("SP2P_INDEX_DIR", Path.Combine(Root, "index"));
        }

        /// <summary>
        /// A new empty folder under the temporary root.
        /// </summary>
        public static string NewFolder()
        {
            string folder = Path.Combine(Root, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }
    }
}

using System;
using System.IO;
using Quavilor.Foundation.Diagnostics;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Points the app data folder of the stand-ins at a temporary folder, once for the test run.
    /// </summary>
    internal static class TestData
    {
        internal const string Channel = "Tests";

        static TestData()
        {
            Folder = Path.Combine(Path.GetTempPath(), "program-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            Environment.SetEnvironmentVariable("PROGRAM_DATA_DIR", Folder);
            LogManager.Instance.Start(Channel);
        }

        internal static string Folder { get; }

        internal static string LogFile => Path.Combine(Folder, Channel + ".log");
    }
}

// Stand-in: the folder that stands for the package's app data. The environment variable
// PROGRAM_DATA_DIR names it; without it, .program-data in the user's home folder is used.
using System;
using System.IO;

namespace Windows.Storage
{
    internal static class AppDataFolder
    {
        internal const string Variable = "PROGRAM_DATA_DIR";

        internal static string Get()
        {
            var path = Environment.GetEnvironmentVariable(Variable);
            if (string.IsNullOrEmpty(path))
            {
                path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".program-data");
            }

            Directory.CreateDirectory(path);
            return path;
        }
    }
}

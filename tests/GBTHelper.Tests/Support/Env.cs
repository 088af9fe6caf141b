/*
 * Before any test runs, points the add-in's data, config and update-feed settings at a fresh
 * folder under the system temp path. Temp creates a new subfolder on each call.
 */
using System;
using System.IO;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace GBTHelper.Tests
{
    /// <summary>Every test run keeps the add-in's and the installer's data folders in a temporary home.</summary>
    internal static class Env
    {
        /// <summary>
        /// Eight hex characters of a new GUID keep concurrent test runs apart.
        /// </summary>
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "gbth-tests-" + Guid.NewGuid().ToString("N").Substring(0, 8));

        static Env()
        {
            Directory.CreateDirectory(Root);
            // These variables are set in this static constructor, so they are in place as soon as
            // Env is first used.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Root, "data"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root, "config"));
            // Reading Feed.Url runs Feed's static constructor, which starts the local server.
            Environment.SetEnvironmentVariable("GBTHELPER_UPDATE_FEED", Feed.Url + "update.json");
        }

        /// <summary>
        /// Calling Init forces the static constructor to run. Ui calls it first.
        /// </summary>
        public static void Init() { }

        public static string Temp(string name)
        {
            string dir = Path.Combine(Root, name + "-" + Guid.NewGuid().ToString("N").Substring(0, 6));
            Directory.CreateDirectory(dir);
            return dir;
        }
    }
}

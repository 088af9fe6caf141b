/*
 * Declares the plain data passed around setup: step states and progress events, the environment
 * detection report, the user's install options and the final result. The only logic is the two
 * derived properties on the report.
 */
using System;

namespace GBTHelper.Setup
{
    internal enum StepState
    {
        Pending,
        Running,
        Done,
        Failed,
        Skipped
    }

    internal sealed class StepEvent
    {
        public int Index;
        public string Title;
        public StepState State;
        public string Message;
        public int Percent;
    }

    internal sealed class EnvReport
    {
        public int OsMajor;
        public int OsMinor;
        public int OsBuild;
        public string OsText;
        public bool OsSupported;
        public string OsProblem;

        public bool NetFxOk;
        public int NetFxRelease;
        public string NetFxText;

        public string NewerDotnet;
        public bool VstoOk;

        public string OfficeText;         // 安装了 Word/Office 时不为空
        public bool WpsOk;

        public bool WordRunning;
        public string InstalledVersion;
        public string InstallDir;
        public bool TargetWritable;

        /// <summary>
        /// A host counts as present when Office was found or WPS was detected.
        /// </summary>
        public bool AnyHost { get { return OfficeText != null || WpsOk; } }
        /// <summary>
        /// Only the OS and .NET checks gate installation, so a missing Word or WPS does not block
        /// it.
        /// </summary>
        public bool CanInstall { get { return OsSupported && NetFxOk; } }
    }

    internal sealed class InstallOptions
    {
        public string InstallDir;
        public bool PerUser;
        /// <summary>
        /// Every option flag defaults to on until the caller changes it.
        /// </summary>
        public bool AutoDownloadRuntime = true;
        public bool AutoStartWord = true;
        public bool ClearTemplates = true;
        public bool RegisterUninstallEntry = true;
    }

    internal sealed class InstallResult
    {
        public bool Success;
        public int Problems;
        /// <summary>
        /// Starts as an empty string rather than null, so it can be appended to or shown directly.
        /// </summary>
        public string Summary = "";
    }
}

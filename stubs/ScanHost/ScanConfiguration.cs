// Stand-in of the scanner host's API (the host itself is not included): the scan configuration
// that the extension checks and writes.
using System.Collections.Generic;
using Watchfire.AppScan.Configuration;

namespace Watchfire.AppScan.Scan.ScanExpert
{
    public enum ScanPolicy
    {
        Complete,
        Sweep
    }

    public interface IScanConfiguration
    {
        IList<string> CustomErrorPages { get; }

        PathLimit PathLimit { get; }

        bool JavaScriptLinksExecution { get; set; }

        ScanPolicy ScanPolicy { get; set; }

        int NumberOfThreads { get; set; }

        PlatformAuthentication PlatformAuthentication { get; }

        SessionManagement SessionManagement { get; }
    }

    // The configuration of a fresh scan, with plain defaults.
    public class ScanConfiguration : IScanConfiguration
    {
        public IList<string> CustomErrorPages { get; } = new List<string>();

        public PathLimit PathLimit { get; } = new PathLimit { Enabled = true };

        public bool JavaScriptLinksExecution { get; set; }

        public ScanPolicy ScanPolicy { get; set; } = ScanPolicy.Complete;

        public int NumberOfThreads { get; set; } = 10;

        public PlatformAuthentication PlatformAuthentication { get; } = new PlatformAuthentication();

        public SessionManagement SessionManagement { get; } = new SessionManagement();
    }
}

namespace Watchfire.AppScan.Configuration
{
    public enum SessionManagementMode
    {
        None,
        ValidateSession
    }

    public class PathLimit
    {
        public bool Enabled { get; set; }
    }

    public class PlatformAuthentication
    {
        public bool Enabled { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }
    }

    public class SessionManagement
    {
        public SessionManagementMode Mode { get; set; }
    }
}

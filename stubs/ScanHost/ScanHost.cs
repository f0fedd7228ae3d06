// Stand-in of the scanner host's API (the host itself is not included): the host object that
// hands an extension its scan, and the scan data that the extension looks at.
using System.Collections.Generic;
using Watchfire.AppScan.Scan.Data;
using Watchfire.AppScan.Scan.ScanExpert;

namespace Watchfire.AppScan
{
    public interface IAppScan
    {
        IScanManager.IScanManager Scan { get; }
    }

    // The host with one scan, which starts with no visited pages and a fresh configuration.
    public class ScanHost : IAppScan, IScanManager.IScanManager
    {
        public IScanManager.IScanManager Scan => this;

        public ScanExpertService ScanExpert { get; } = new ScanExpertService();

        public ScanData ScanData { get; } = new ScanData();
    }
}

namespace Watchfire.AppScan.IScanManager
{
    public interface IScanManager
    {
        ScanExpertService ScanExpert { get; }

        ScanData ScanData { get; }
    }
}

namespace Watchfire.AppScan.Scan.Data
{
    public class ScanData
    {
        public AppTreeNode AppTreeRoot { get; } = new AppTreeNode();

        public IScanConfiguration Config { get; } = new ScanConfiguration();
    }

    public class AppTreeNode
    {
        private ApplicationData applicationData = new ApplicationData();

        public ApplicationData GetApplicationData()
        {
            return applicationData;
        }
    }

    public class ApplicationData
    {
        // The pages the scan visited.
        public ICollection<IBaseUrl> VisitedUrls { get; } = new List<IBaseUrl>();
    }

    public interface IBaseUrl
    {
        UrlRequest Request { get; }
    }

    // One visited page, known here by the body of its response.
    public class BaseUrl : IBaseUrl
    {
        public BaseUrl(string responseBody)
        {
            Request = new UrlRequest { ResponseBody = responseBody };
        }

        public UrlRequest Request { get; }
    }

    public class UrlRequest
    {
        public string ResponseBody { get; set; }
    }
}

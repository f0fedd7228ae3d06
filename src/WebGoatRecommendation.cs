using Watchfire.AppScan.Configuration;
using Watchfire.AppScan.Configuration.ScanExpert;
using Watchfire.AppScan.Scan.ScanExpert;

namespace SEWebGoatAnalysisExt
{
    #region Recommendations
    /* This methodology consists of two classes:
     * 
     * 1. WebGoatRecommendation
     * Defines what to do when the "Apply" button is clicked.
     * 
     * 2. WebGoatAnalysis
     * Examines the current scan and determines what recommendations to present.
     */
    internal class WebGoatRecommendation : IScanExpertRecommendationLogic
    {
        /// <summary>
        /// Held from construction so Apply writes into the same configuration object the analysis
        /// inspected.
        /// </summary>
        private IScanConfiguration scanConfig;

        public WebGoatRecommendation(IScanConfiguration scan_config)
        {
            this.scanConfig = scan_config;
        }

        /// <summary>
        /// Applies the six settings that Evaluate counts, plus session validation, which Evaluate
        /// does not check, so that afterwards the recommendation is no longer offered.
        /// </summary>
        public void Apply()
        {
            // Empty error-page list is one of the six conditions Evaluate checks.
            this.scanConfig.CustomErrorPages.Clear();

            this.scanConfig.PathLimit.Enabled = false;
            this.scanConfig.JavaScriptLinksExecution = true;

            this.scanConfig.ScanPolicy = ScanPolicy.Sweep;
            this.scanConfig.NumberOfThreads = 1;

            this.scanConfig.PlatformAuthentication.Enabled = true;
            this.scanConfig.PlatformAuthentication.UserName = "guest";
            this.scanConfig.PlatformAuthentication.Password = "guest";

            this.scanConfig.SessionManagement.Mode = SessionManagementMode.ValidateSession;
        }

        /// <summary>
        /// Returning false means the recommendation cannot be edited before it is applied.
        /// </summary>
        public bool Edit()
        {
            // Editing is not supported.
            return false;
        }
    }

    #endregion
}

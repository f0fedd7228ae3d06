using System.IO;
using System.Text.RegularExpressions;
using System.Xml;
using Watchfire.AppScan.IScanManager;
using Watchfire.AppScan.Scan.Data;
using Watchfire.AppScan.Scan.ScanExpert;

namespace SEWebGoatAnalysisExt
{
    #region ScanExpertExtension

    /// <summary>
    /// The purpose of the analysis is to indicate if the site is similar to the WebGoat application.
    /// The logic checks that the application data (i.e HTML of the server responsed to the request)
    /// contains the words "Welcome to WebGoat" (or some variation based on the regular expression).
    /// If so, recommendation are presented to the user to create a suitable scan configuration.
    /// </summary>
    public class SEWebGoatAnalysisExt : ScanExpertExtension
    {
        public SEWebGoatAnalysisExt() : base()
        {
        }

        // Creates an analysis
        public override IScanExpertAnalysis CreateAnalysis(Watchfire.AppScan.IAppScan appScan,
                                                           string extensionDir,
                                                           string locale)
        {
            // The file is expected next to the extension; Load throws if it is missing or
            // malformed, and nothing here catches that.
            string configFilename = Path.Combine(extensionDir, "webgoat_config.xml"); // Provide the config file path.

            // "Analysis" nodes in "webgoat_config.xml" contain locale-sensitive content.
            XmlNode nodeEn;
            XmlNode node;

            // Load the Scan Expert configuration file.
            XmlDocument configDoc = new XmlDocument();
            configDoc.Load(configFilename);

            // Get the root "ScanExpert" node.
            XmlNode scanExpertNode = configDoc.SelectSingleNode("ScanExpert");

            // If the node is missing, there is a configuration error.
            if (null == scanExpertNode)
            {
                return null;
            }

            // The default node always has locale="en-US" so it should always be present.
            nodeEn = scanExpertNode.SelectSingleNode("Analysis[@name=\"WebGoat\" and @locale=\"en-US\"]");
            // Starts as the en-US node so every path below falls back to it; nodeEn may still be
            // null if the file has no en-US entry.
            node = nodeEn;

            // If locale is not "en-US", look for settings for the specific locale.
            if (locale != string.Empty && locale != "en-US")
            {
                // Any exception here leaves node at the en-US value assigned above.
                try
                {
                    // Look for the locale specifically; only well-formed locale names are queried.
                    node = Regex.IsMatch(locale, "^[A-Za-z0-9-]+$")
                        ? scanExpertNode.SelectSingleNode("Analysis[@name=\"WebGoat\" and @locale=\"" + locale + "\"]")
                        : null;
                    // Also covers a locale rejected by the pattern, since that yields null too.
                    // Only letters, digits and hyphens reach the XPath, so a quote cannot break
                    // out of the attribute string.
                    if (node == null) // If not found, select the default node.
                    {
                        node = nodeEn;
                    }
                }
                catch (System.Exception) // If the locale is malformed, select the default node.
                {
                    // Continue
                }
            }

            // Both the default and the chosen localized node are passed, which may be the same
            // node.
            return appScan.Scan.ScanExpert.CreateAnalysis(new WebGoatAnalysis(appScan.Scan),
                                                          "WebGoat", nodeEn, node);
        }
    }

    #endregion

    #region ScanExpertAnalysisLogic

    internal class WebGoatAnalysis : IScanExpertAnalysisLogic
    {
        private IScanManager scanManager;

        #region Constructor

        public WebGoatAnalysis(IScanManager scanManager) // This constructor is called from the SEWebGoatAnalysisExt object
        {
            this.scanManager = scanManager;
        }
        #endregion

        // Determines from the visited URLs whether this site is a WebGoat application
        // and creates the recommendations.
        // This function returns a list of recommendations.
        public System.Collections.Generic.IList<IScanExpertRecommendation>
                Evaluate(IScanExpertAnalysisConfiguration configuration,
                         bool automatic,
                         System.Collections.Generic.IDictionary<string, ScanExpertRecommendationDescription> possibleSuggestions)
        {
            System.Collections.Generic.List<IScanExpertRecommendation> suggestionList = new System.Collections.Generic.List<IScanExpertRecommendation>();

            bool isWebgoatApplication = false;

            // VisitedUrls from the Application Data (IBaseUrl). These are the urls found by the scan.
            System.Collections.Generic.ICollection<IBaseUrl> docs = scanManager.ScanData.AppTreeRoot.GetApplicationData().VisitedUrls;

            // Debug mode: always recommend the template.
            if (possibleSuggestions.Keys.Contains("DEBUG_SCAN_EXPERT"))
            {
                // In debug mode the crawl data is ignored and the "UseTemplate" entry must exist,
                // otherwise the indexer throws KeyNotFoundException.
                string description = possibleSuggestions["UseTemplate"].DescriptionFormatString;

                XmlDocument recommendationDoc = new XmlDocument();

                // Get and load the template from the push templates.
                recommendationDoc.LoadXml(possibleSuggestions["UseTemplate"].ExtendedInfoXmlFormatString);

                // A 1.0 declaration with no encoding and no standalone value is prepended to the
                // template's root element.
                XmlDeclaration dec = recommendationDoc.CreateXmlDeclaration("1.0", null, null);
                recommendationDoc.InsertBefore(dec, recommendationDoc.DocumentElement);

                IScanExpertRecommendation recommendation = scanManager.ScanExpert.CreateRecommendation(
                    new WebGoatRecommendation(scanManager.ScanData.Config), // recommendation logic
                    "WebGoat-UseTemplate", // recommendation_id
                    possibleSuggestions["UseTemplate"].ShortDescriptionString, // short_description
                    description, // description
                    recommendationDoc, // resolution
                    null, // analysis
                    true, // quick_fix
                    false, // has_preferences
                    possibleSuggestions["UseTemplate"].ConfigurationItem); // configuration_item

                suggestionList.Add(recommendation);
                // Returns early, so the site check and the settings comparison are skipped.
                return suggestionList;
            }

            // Determine the indicator regular expression in the scan expert configuration file.
            if (docs.Count > 0)
            {
                // The "Indicator" value is used as a regular expression pattern; a null or invalid
                // pattern makes IsMatch throw.
                string indicator = (string)configuration.ExtendedConfiguration["Indicator"].Value;

                foreach (IBaseUrl doc in docs) // For each visited URL
                {
                    // Stops at the first matching response body, so at most one recommendation
                    // results however many pages match.
                    if (Regex.IsMatch(doc.Request.ResponseBody, indicator)) // A match indicates a WebGoat application
                    {
                        isWebgoatApplication = true;
                        break;
                    }
                }
            }

            // check the settings in the scan config, if they are all recommended settings
            // then we don't want to recommend to apply it.
            if (isWebgoatApplication)
            {
                IScanConfiguration config = scanManager.ScanData.Config;
                // One point per recommended setting; each one already in place subtracts one. For
                // example, with only the thread count and the policy already right, count ends at
                // 4 and the recommendation is still offered.
                int count = 6;
                if (config.CustomErrorPages.Count == 0)
                {
                    count--;
                }
                if (!config.PathLimit.Enabled)
                {
                    count--;
                }
                if (config.JavaScriptLinksExecution)
                {
                    count--;
                }
                if (config.ScanPolicy == ScanPolicy.Sweep)
                {
                    count--;
                }
                if (config.NumberOfThreads == 1)
                {
                    count--;
                }
                // All three must hold for this setting to count as applied, matching what Apply
                // writes.
                if (config.PlatformAuthentication.Enabled && config.PlatformAuthentication.Password == "guest" && config.PlatformAuthentication.UserName == "guest")
                {
                    count--;
                }

                // Zero means every checked setting already matches, so nothing is recommended.
                // Session management is not counted, so it can differ and still reach zero.
                if (count == 0)
                {
                    isWebgoatApplication = false;
                }
            }

            // Recommend the configuration as appropriate.
            if (isWebgoatApplication)
            {
                // Same construction as the debug branch; "UseTemplate" must be present in
                // possibleSuggestions.
                string description = possibleSuggestions["UseTemplate"].DescriptionFormatString;

                XmlDocument recommendationDoc = new XmlDocument();

                // Get and load the template from the push templates.
                recommendationDoc.LoadXml(possibleSuggestions["UseTemplate"].ExtendedInfoXmlFormatString);

                XmlDeclaration dec = recommendationDoc.CreateXmlDeclaration("1.0", null, null);
                recommendationDoc.InsertBefore(dec, recommendationDoc.DocumentElement);

                // Arguments in the same order as in the debug branch: quick fix true, no
                // preferences, no analysis.
                IScanExpertRecommendation recommendation = scanManager.ScanExpert.CreateRecommendation(
                    new WebGoatRecommendation(scanManager.ScanData.Config),
                    "WebGoat-UseTemplate",
                    possibleSuggestions["UseTemplate"].ShortDescriptionString,
                    description,
                    recommendationDoc,
                    null,
                    true,
                    false,
                    possibleSuggestions["UseTemplate"].ConfigurationItem);

                suggestionList.Add(recommendation);
            }
            // An empty list means no recommendation, whether the site did not match or the
            // settings are already in place.
            return suggestionList;
        }

        public void Reset()
        {
        }
    }

    #endregion
}

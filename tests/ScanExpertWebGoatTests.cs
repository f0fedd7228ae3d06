/*
 * xUnit tests that drive SEWebGoatAnalysisExt the way the host does. Each test builds a new
 * ScanHost, adds response bodies as visited pages, creates the analysis from a folder holding
 * webgoat_config.xml, and checks what Evaluate offers or what Apply writes. Two tests use the
 * shipped config beside the built DLL. The others write a small config into a new temp folder to
 * pin down debug mode, locale fallback and a missing root.
 */
using System.IO;
using Watchfire.AppScan;
using Watchfire.AppScan.Configuration;
using Watchfire.AppScan.Scan.Data;
using Watchfire.AppScan.Scan.ScanExpert;
using Xunit;

namespace SEWebGoatAnalysisExt.Tests
{
    public class ScanExpertWebGoatTests
    {
        // Where the extension DLL is built, with the shipped webgoat_config.xml beside it.
        private static readonly string ShippedDir = Path.GetDirectoryName(typeof(SEWebGoatAnalysisExt).Assembly.Location);

        /// <summary>
        /// The format's {0} is the short description. The Template holds only an empty T element,
        /// so these tests check which recommendation is offered, not its content.
        /// </summary>
        private const string UseTemplate = "<Recommendation name=\"UseTemplate\"><ShortDescription>{0}</ShortDescription><Template><T /></Template></Recommendation>";

        // Adds the pages to the host's visited URLs and creates the analysis as the host does.
        private static IScanExpertAnalysis Analysis(ScanHost host, string dir, string locale, params string[] pages)
        {
            // The pages must be added before CreateAnalysis, just as the example program adds
            // them.
            foreach (string page in pages)
            {
                host.ScanData.AppTreeRoot.GetApplicationData().VisitedUrls.Add(new BaseUrl(page));
            }
            return new SEWebGoatAnalysisExt().CreateAnalysis(host, dir, locale);
        }

        private static string ConfigDir(string xml)
        {
            // Each call gets its own new folder, so configs written by different tests never
            // overwrite each other.
            string dir = Directory.CreateTempSubdirectory().FullName;
            File.WriteAllText(Path.Combine(dir, "webgoat_config.xml"), xml);
            return dir;
        }

        [Fact]
        public void Evaluate_OffersTheTemplateOnlyWhenAPageIsWebGoat()
        {
            IScanExpertRecommendation recommendation = Assert.Single(
                Analysis(new ScanHost(), ShippedDir, "en-US", "<p>Login</p>", "<h1>welcome  TO\nWebGoat</h1>").Evaluate(false));
            Assert.Equal("WebGoat-UseTemplate", recommendation.Id);
            Assert.StartsWith("<?xml version=\"1.0\"?><ScanTemplate", recommendation.Resolution.OuterXml);

            // A config is expected to offer nothing when no page matches and when there are no
            // pages at all.
            Assert.Empty(Analysis(new ScanHost(), ShippedDir, "en-US", "<p>Login</p>").Evaluate(false));
            Assert.Empty(Analysis(new ScanHost(), ShippedDir, "en-US").Evaluate(false));
        }

        [Fact]
        public void Apply_WritesTheSettingsAndIsOfferedUntilAllSixHold()
        {
            ScanHost host = new ScanHost();
            IScanConfiguration config = host.ScanData.Config;
            // Five values are preset to what Apply must leave them as. The password stays null and
            // the session mode stays None, as a fresh configuration has them, so Apply has to
            // write those for the last Evaluate to come back empty.
            config.PathLimit.Enabled = false;
            config.JavaScriptLinksExecution = true;
            config.ScanPolicy = ScanPolicy.Sweep;
            config.NumberOfThreads = 1;
            config.PlatformAuthentication.Enabled = true;
            config.PlatformAuthentication.UserName = "guest";
            IScanExpertAnalysis analysis = Analysis(host, ShippedDir, "en-US", "Welcome to WebGoat");

            // Assert.Single both checks that exactly one recommendation is offered and returns it
            // to apply.
            Assert.Single(analysis.Evaluate(false)).Apply();

            Assert.Equal((0, false, true, ScanPolicy.Sweep, 1), (config.CustomErrorPages.Count, config.PathLimit.Enabled,
                config.JavaScriptLinksExecution, config.ScanPolicy, config.NumberOfThreads));
            Assert.Equal((true, "guest", "guest", SessionManagementMode.ValidateSession), (config.PlatformAuthentication.Enabled,
                config.PlatformAuthentication.UserName, config.PlatformAuthentication.Password, config.SessionManagement.Mode));
            Assert.Empty(analysis.Evaluate(false));
        }

        [Fact]
        public void Evaluate_InDebugModeOffersTheTemplateWithoutVisitedPages()
        {
            // This config has no Indicator setting and the host has no pages. The
            // DEBUG_SCAN_EXPERT entry is expected to make the template offered anyway.
            string dir = ConfigDir("<ScanExpert><Analysis name=\"WebGoat\" locale=\"en-US\">" + string.Format(UseTemplate, "Use")
                + "<Recommendation name=\"DEBUG_SCAN_EXPERT\" /></Analysis></ScanExpert>");

            Assert.Equal("WebGoat-UseTemplate", Assert.Single(Analysis(new ScanHost(), dir, "en-US").Evaluate(false)).Id);
        }

        [Fact]
        public void CreateAnalysis_TakesTheLocaleTextsOrFallsBackToEnUs()
        {
            // The fr-FR node carries no Setting, so the test expects the Indicator to come from
            // the en-US node. The localized node replaces only the UseTemplate texts.
            string dir = ConfigDir("<ScanExpert><Analysis name=\"WebGoat\" locale=\"en-US\"><Setting name=\"Indicator\">WebGoat</Setting>"
                + string.Format(UseTemplate, "Use") + "</Analysis><Analysis name=\"WebGoat\" locale=\"fr-FR\">"
                + string.Format(UseTemplate, "Utiliser") + "</Analysis></ScanExpert>");

            // de-DE has no node and falls back to en-US. "fr'FR" contains a quote and is also
            // expected to fall back to en-US rather than fail.
            foreach ((string locale, string text) in new[] { ("fr-FR", "Utiliser"), ("de-DE", "Use"), ("fr'FR", "Use") })
            {
                Assert.Equal(text, Assert.Single(Analysis(new ScanHost(), dir, locale, "WebGoat").Evaluate(false)).ShortDescription);
            }
            // A config whose root is not ScanExpert makes CreateAnalysis return null.
            Assert.Null(Analysis(new ScanHost(), ConfigDir("<Other />"), "en-US"));
        }
    }
}

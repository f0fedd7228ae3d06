/*
 * Runs the WebGoat analysis once from the command line. The arguments pick a locale and whether to
 * apply, and each remaining argument is a file whose text becomes one visited page of a new
 * ScanHost. The pages are added before the analysis is created and evaluated, in the same order
 * the tests' helper uses. The program prints every recommendation from the first Evaluate. With
 * --apply, it applies the first recommendation, prints the configuration that Apply wrote into the
 * same host, and then evaluates again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Watchfire.AppScan;
using Watchfire.AppScan.Scan.Data;
using Watchfire.AppScan.Scan.ScanExpert;

namespace SEWebGoatAnalysisExt.Example
{
    /// <summary>
    /// Does the scanner host's part with the stand-in from stubs/:
    /// dotnet run --project example -- [--locale=NAME] [--apply] PAGE...
    /// where each PAGE is a file holding the response body of one page the scan visited.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            // Arguments are read in order, so a later --locale overrides an earlier one, and en-US
            // holds when none is given.
            string locale = "en-US";
            bool apply = false;
            ScanHost host = new ScanHost();
            foreach (string arg in args)
            {
                // The prefix is matched case-sensitively, so "--Locale=fr-FR" falls through and is
                // read as a file path.
                if (arg.StartsWith("--locale="))
                {
                    locale = arg.Substring("--locale=".Length);
                }
                else if (arg == "--apply")
                {
                    apply = true;
                }
                else
                {
                    // The whole file becomes one page's response body. A missing file makes
                    // File.ReadAllText throw, which ends the program before any analysis is
                    // created.
                    host.ScanData.AppTreeRoot.GetApplicationData().VisitedUrls.Add(new BaseUrl(File.ReadAllText(arg)));
                }
            }

            // The extension reads webgoat_config.xml from its own folder.
            string extensionDir = Path.GetDirectoryName(typeof(SEWebGoatAnalysisExt).Assembly.Location);
            // A null analysis is the only case that exits with code 1; an analysis that offers
            // nothing still exits with 0.
            IScanExpertAnalysis analysis = new SEWebGoatAnalysisExt().CreateAnalysis(host, extensionDir, locale);
            if (analysis == null)
            {
                Console.Error.WriteLine("The configuration in " + Path.Combine(extensionDir, "webgoat_config.xml") + " is in error: it has no ScanExpert root.");
                return 1;
            }

            // The tests make the same call with automatic set to false.
            IList<IScanExpertRecommendation> recommendations = analysis.Evaluate(false);
            Console.WriteLine(recommendations.Count + " recommendation(s) offered");
            foreach (IScanExpertRecommendation recommendation in recommendations)
            {
                Console.WriteLine("Id: " + recommendation.Id);
                Console.WriteLine("Short description: " + recommendation.ShortDescription);
                Console.WriteLine("Description: " + recommendation.Description);
                Console.WriteLine("Resolution: " + recommendation.Resolution.OuterXml);
            }

            // Only the first recommendation is applied, even when several are offered.
            if (apply && recommendations.Count > 0)
            {
                recommendations[0].Apply();
                // This is the same object that the analysis reads through host, so the lines below
                // show what Apply changed.
                IScanConfiguration config = host.ScanData.Config;
                Console.WriteLine("Applied " + recommendations[0].Id + ":");
                Console.WriteLine("  Custom error pages: " + config.CustomErrorPages.Count);
                Console.WriteLine("  Path limit enabled: " + config.PathLimit.Enabled);
                Console.WriteLine("  JavaScript links execution: " + config.JavaScriptLinksExecution);
                Console.WriteLine("  Scan policy: " + config.ScanPolicy);
                Console.WriteLine("  Number of threads: " + config.NumberOfThreads);
                Console.WriteLine("  Platform authentication: " + config.PlatformAuthentication.Enabled + ", "
                    + config.PlatformAuthentication.UserName + "/" + config.PlatformAuthentication.Password);
                Console.WriteLine("  Session management: " + config.SessionManagement.Mode);
                // The tests expect 0 here once Apply has written every setting the template needs.
                Console.WriteLine(analysis.Evaluate(false).Count + " recommendation(s) offered now");
            }
            else if (apply)
            {
                Console.WriteLine("Nothing to apply.");
            }
            return 0;
        }
    }
}

// Stand-in of the scanner host's API (the host itself is not included): the Scan Expert service,
// which builds an extension's analysis from its config nodes, and the types it hands around.
using System.Collections.Generic;
using System.Xml;
using Watchfire.AppScan.Configuration.ScanExpert;

namespace Watchfire.AppScan.Scan.ScanExpert
{
    // Base of the extensions that the host loads.
    public abstract class ScanExpertExtension
    {
        public abstract IScanExpertAnalysis CreateAnalysis(IAppScan appScan, string extensionDir, string locale);
    }

    public interface IScanExpertAnalysis
    {
        IList<IScanExpertRecommendation> Evaluate(bool automatic);
    }

    public interface IScanExpertAnalysisLogic
    {
        IList<IScanExpertRecommendation> Evaluate(IScanExpertAnalysisConfiguration configuration,
                                                  bool automatic,
                                                  IDictionary<string, ScanExpertRecommendationDescription> possibleSuggestions);

        void Reset();
    }

    public interface IScanExpertAnalysisConfiguration
    {
        IDictionary<string, ScanExpertSetting> ExtendedConfiguration { get; }
    }

    public interface IScanExpertRecommendation
    {
        string Id { get; }

        string ShortDescription { get; }

        string Description { get; }

        XmlDocument Resolution { get; }

        void Apply();
    }

    public class ScanExpertSetting
    {
        public object Value { get; set; }
    }

    public class ScanExpertRecommendationDescription
    {
        public string ShortDescriptionString { get; set; }

        public string DescriptionFormatString { get; set; }

        public string ExtendedInfoXmlFormatString { get; set; }

        public string ConfigurationItem { get; set; }
    }

    public class ScanExpertService
    {
        // Reads the "Setting" and "Recommendation" entries of nodeEn, then of node, so that the
        // localized node overrides en-US name by name; a null node adds nothing.
        public IScanExpertAnalysis CreateAnalysis(IScanExpertAnalysisLogic logic, string name, XmlNode nodeEn, XmlNode node)
        {
            ScanExpertAnalysis analysis = new ScanExpertAnalysis(logic);
            foreach (XmlNode source in new[] { nodeEn, node })
            {
                if (source == null)
                {
                    continue;
                }
                foreach (XmlElement setting in source.SelectNodes("Setting"))
                {
                    analysis.ExtendedConfiguration[setting.GetAttribute("name")] = new ScanExpertSetting { Value = setting.InnerText };
                }
                foreach (XmlElement recommendation in source.SelectNodes("Recommendation"))
                {
                    analysis.Descriptions[recommendation.GetAttribute("name")] = new ScanExpertRecommendationDescription
                    {
                        ShortDescriptionString = recommendation["ShortDescription"]?.InnerText,
                        DescriptionFormatString = recommendation["Description"]?.InnerText,
                        ExtendedInfoXmlFormatString = recommendation["Template"]?.InnerXml,
                        ConfigurationItem = recommendation["ConfigurationItem"]?.InnerText
                    };
                }
            }
            return analysis;
        }

        public IScanExpertRecommendation CreateRecommendation(IScanExpertRecommendationLogic logic,
                                                              string id,
                                                              string shortDescription,
                                                              string description,
                                                              XmlDocument resolution,
                                                              IScanExpertAnalysis analysis,
                                                              bool quickFix,
                                                              bool hasPreferences,
                                                              string configurationItem)
        {
            return new ScanExpertRecommendation(logic, id, shortDescription, description, resolution);
        }
    }

    internal class ScanExpertAnalysis : IScanExpertAnalysis, IScanExpertAnalysisConfiguration
    {
        private IScanExpertAnalysisLogic logic;

        public ScanExpertAnalysis(IScanExpertAnalysisLogic logic)
        {
            this.logic = logic;
        }

        public IDictionary<string, ScanExpertSetting> ExtendedConfiguration { get; } = new Dictionary<string, ScanExpertSetting>();

        public IDictionary<string, ScanExpertRecommendationDescription> Descriptions { get; } = new Dictionary<string, ScanExpertRecommendationDescription>();

        public IList<IScanExpertRecommendation> Evaluate(bool automatic)
        {
            return logic.Evaluate(this, automatic, Descriptions);
        }
    }

    internal class ScanExpertRecommendation : IScanExpertRecommendation
    {
        private IScanExpertRecommendationLogic logic;

        public ScanExpertRecommendation(IScanExpertRecommendationLogic logic, string id, string shortDescription, string description, XmlDocument resolution)
        {
            this.logic = logic;
            Id = id;
            ShortDescription = shortDescription;
            Description = description;
            Resolution = resolution;
        }

        public string Id { get; }

        public string ShortDescription { get; }

        public string Description { get; }

        public XmlDocument Resolution { get; }

        public void Apply()
        {
            logic.Apply();
        }
    }
}

namespace Watchfire.AppScan.Configuration.ScanExpert
{
    public interface IScanExpertRecommendationLogic
    {
        void Apply();

        bool Edit();
    }
}

/*
 * Nests build summaries three levels deep. The root data object holds a list of builds, and each
 * build has an id, a name and a list of per-region configurations. Each region configuration
 * records a standby server count.
 */
using System.Collections.Generic;

namespace ObreRel.ApiModels
{
    public class BuildSummaryModel
    {
        public BuildSummaryData data { get; set; }

    }

    public class BuildSummaryData
    {
        public List<BuildSummaryDetails> BuildSummaries { get; set; }

    }

    public class BuildSummaryDetails
    {
        public string BuildId { get; set; }
        public string BuildName { get; set; }
        public List<BuildSummaryRegionConfiguration> RegionConfigurations { get; set; }

    }

    public class BuildSummaryRegionConfiguration
    {
        public string Region { get; set; }
        public int StandbyServers { get; set; }

    }
}

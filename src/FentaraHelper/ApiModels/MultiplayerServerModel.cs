/*
 * Nests a list of server summaries under data, and each summary holds only a server id. A
 * SkipToken string sits alongside the list.
 */
using System.Collections.Generic;

namespace ObreRel.ApiModels
{
    public class MultiplayerServerModel
    {
        public MultiplayerServerDataModel data { get; set; }

    }

    public class MultiplayerServerDataModel
    {
        public List<MultiplayerServerSummaryModel> MultiplayerServerSummaries { get; set; }
        public string SkipToken { get; set; }
    }

    public class MultiplayerServerSummaryModel
    {
        public string ServerId { get; set; }

    }
}

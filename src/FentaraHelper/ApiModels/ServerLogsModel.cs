/*
 * Nests a single log download URL under a data object.
 */
namespace ObreRel.ApiModels
{
    public class ServerLogsModel
    {
        public ServerLogsDataModel data { get; set; }

    }
    public class ServerLogsDataModel
    {
        public string LogDownloadUrl { get; set; }

    }
}

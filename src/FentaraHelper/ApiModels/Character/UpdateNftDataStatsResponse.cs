/*
 * Pairs an IsOk flag and a Message with an UpdateNftDataResponseModel payload.
 */
namespace ObreRel.ApiModels.Character
{
    public class UpdateNftDataStatsResponse
    {
        public bool IsOk { get; set; }
        public string Message { get; set; }
        public UpdateNftDataResponseModel DynamicData { get; set; }
    }
}

/*
 * PlayFabTokenProvider serializes this to JSON as the id and type body of its entity token
 * request.
 */
namespace ObreRel.ApiModels
{
    public class PlayFabCredentialsModel
    {
        public string id { get; set; }
        public string type { get; set; }
    }
}

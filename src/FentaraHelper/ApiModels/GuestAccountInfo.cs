/*
 * Carries id and refresh tokens with integer expiry fields, or else an error code with string
 * message parameters.
 */
namespace ObreRel.ApiModels
{
    public class GuestAccountInfo
    {
        public string id_token { get; set; }
        public string refresh_token { get; set; }
        public int expires_in { get; set; }
        public int expiration_time_utc { get; set; }

        public string errorCode { get; set; }
        public string[] messageParameters { get; set; }
    }
}

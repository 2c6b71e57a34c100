/*
 * Holds the result of a token exchange: id, access and refresh tokens, token type, scope and two
 * long expiry values. It also carries a success flag and error text for failures.
 */
namespace ObreRel.IdentityRedirect
{
    public class ConnectTokenOutputParams
    {
        //id token
        public string id_token { get; set; }
        //int
        public long expires_in { get; set; }
        //int
        public long expiration_time_utc { get; set; }
        //string
        public string access_token { get; set; }
        //string
        public string refresh_token { get; set; }
        //Bearer
        public string token_type { get; set; }

        public string scope { get; set; }
        public bool success { get; set; }
        public string error { get; set; }

    }
}

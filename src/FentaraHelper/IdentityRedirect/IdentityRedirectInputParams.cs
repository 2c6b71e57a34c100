/*
 * Holds the form fields of a code exchange: the code, the client id and secret, the grant type and
 * the redirect uri.
 */
namespace ObreRel.IdentityRedirect
{
    public class IdentityRedirectInputParams
    {
        //code
        public string code { get; set; }
        //client_id
        public string client_id { get; set; }
        //grant_type
        public string grant_type { get; set; }
        //client_secret
        public string client_secret { get; set; }
        //redirect_uri
        public string redirect_uri { get; set; }
    }
}

/*
 * Holds an error string, a token and a UserInfo object together.
 */
namespace ObreRel.ApiModels
{
    public class LoginResult
    {
        public string error { get; set; }
        public string token { get; set; }
        public UserInfo userInfo { get; set; }
    }
}

/*
 * Holds userId, userName and email as three plain strings.
 */
namespace ObreRel.ApiModels
{
    public class UserInfo
    {
        public string userId { get; set; }
        public string userName { get; set; }
        public string email { get; set; }
    }
}

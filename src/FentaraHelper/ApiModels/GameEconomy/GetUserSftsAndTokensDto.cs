/*
 * Wraps a single userId string as its only member.
 */
namespace ObreRel.ApiModels.GameEconomy
{
    public class GetUserSftsAndTokensDto
    {
        public string userId { get; set; }
    }
}

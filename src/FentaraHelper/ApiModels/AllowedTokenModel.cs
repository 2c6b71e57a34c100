/*
 * Pairs a token string with a whole-number minimum balance stored as a long.
 */
namespace ObreRel.ApiModels
{
    public class AllowedTokenModel
    {
        public string token { get; set; }
        public long minBalance { get; set; }

    }
}

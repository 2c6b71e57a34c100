/*
 * Pairs a token name with its decimal balance.
 */
namespace ObreRel.ApiModels
{
    public class TokensBalanceModel
    {
        public string token { get; set; }
        public decimal balance { get; set; }
    }
}

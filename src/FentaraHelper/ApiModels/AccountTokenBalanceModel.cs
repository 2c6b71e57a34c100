/*
 * Pairs a token name with two decimal amounts: its token balance and its rewards balance.
 */
namespace ObreRel.ApiModels
{
    public class AccountTokenBalanceModel
    {
        public string Token { get; set; }
        public decimal TokenBalance { get; set; }
        public decimal RewardsBalance { get; set; }
    }
}

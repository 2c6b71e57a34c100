/*
 * Holds identifier and type strings, a 64-bit nonce and a decimal balance.
 */
namespace ObreRel.ApiModels.GameEconomy
{
    public class PlayerItemResult
    {
        public string identifier { get; set; }
        public string type { get; set; }
        public long nonce { get; set; }
        public decimal balance { get; set; }
    }
}

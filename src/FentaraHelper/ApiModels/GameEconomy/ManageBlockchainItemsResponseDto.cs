/*
 * Holds a user_id and an item_name with a decimal balance, so fractional amounts are kept exactly.
 */
namespace ObreRel.ApiModels.GameEconomy
{
    public class ManageBlockchainItemsResponseDto
    {
        public string user_id { get; set; }
        public string item_name { get; set; }
        public decimal balance { get; set; }
    }
}

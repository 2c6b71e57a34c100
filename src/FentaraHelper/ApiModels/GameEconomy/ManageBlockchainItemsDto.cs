/*
 * Adds a user_id string to the fields of GameItemNameAmountDto.
 */
namespace ObreRel.ApiModels.GameEconomy
{
    public class ManageBlockchainItemsDto : GameItemNameAmountDto
    {
        public string user_id { get; set; }
    }
}

/*
 * Extends the nested FentaraClient.GetLendingInfoModel with nftId and status strings.
 */
namespace ObreRel.ApiModels.GameEconomy
{
    public class LendingOfferDto : FentaraClient.GetLendingInfoModel
    {
        public string nftId { get; set; }
        public string status { get; set; }
    }
}

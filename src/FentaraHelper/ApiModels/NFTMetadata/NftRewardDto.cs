/*
 * Links one user_id and nft_id to a list of CurrencyAmountModel entries.
 */
using System.Collections.Generic;

namespace ObreRel.ApiModels.NFTMetadata
{
    public class NftRewardDto
    {
        public string user_id { get; set; }
        public string nft_id { get; set; }
        public List<CurrencyAmountModel> rewards { get; set; }
    }
}

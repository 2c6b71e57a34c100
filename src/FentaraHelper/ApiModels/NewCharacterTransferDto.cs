/*
 * Holds the fields for one new character: uuid, user id, collection, rarity and the parent NFT id,
 * all as strings.
 */
namespace ObreRel.ApiModels
{
    public class NewCharacterTransferDto
    {
        public string uuid { get; set; }
        public string user_id { get; set; }
        public string collection { get; set; }
        public string rarity { get; set; }
        public string parent_nft_id { get; set; }
    }
}

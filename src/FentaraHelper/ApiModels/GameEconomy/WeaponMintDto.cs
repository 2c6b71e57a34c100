/*
 * Carries four plain strings, uuid, user_id, collection and rarity, with no validation.
 */
namespace ObreRel.ApiModels.GameEconomy
{
    public class WeaponMintDto
    {
        public string uuid { get; set; }
        public string user_id { get; set; }
        public string collection { get; set; }
        public string rarity { get; set; }
    }
}

/*
 * Extends NftData with identifier, name and url strings plus a MetaData object.
 */
namespace ObreRel.ApiModels.NFTMetadata
{
    public class CharacterFromNftDataDto : NftData
    {
        public string identifier { get; set; }
        public string name { get; set; }
        public string url { get; set; }
        public MetaData metadata { get; set; }
    }
}

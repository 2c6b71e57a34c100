/*
 * Ties one NftDynamicData record to the name of a game.
 */
namespace ObreRel.ApiModels
{
    public class NftGameData
    {
        public NftDynamicData dynamicData { get; set; }
        public string gameName { get; set; }
    }
}

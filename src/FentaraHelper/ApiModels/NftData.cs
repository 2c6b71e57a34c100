/*
 * Wraps a list of per-game data entries, each tying dynamic data to a game name.
 */
using System.Collections.Generic;

namespace ObreRel.ApiModels
{
    public class NftData
    {
        public List<NftGameData> gameData { get; set; }
    }
}

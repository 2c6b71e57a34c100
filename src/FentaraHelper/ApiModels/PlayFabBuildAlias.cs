/*
 * Nests an alias under data: the alias name plus a list of selection criteria. Each criterion is a
 * dictionary from string keys to integer build weights.
 */
using System.Collections.Generic;

namespace ObreRel.ApiModels
{
    public class PlayFabBuildAlias
    {
        public PlayFabBuildAliasData data { get; set; }
    }

    public class PlayFabBuildAliasData
    {
        public string AliasName { get; set; }

        public List<PlayFabBuildSelectionCriteria> BuildSelectionCriteria { get; set; }
    }

    public class PlayFabBuildSelectionCriteria
    {
        public Dictionary<string, int> BuildWeightDistribution { get; set; }
    }
}

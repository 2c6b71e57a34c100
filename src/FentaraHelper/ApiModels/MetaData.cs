/*
 * Holds descriptive NFT data: dna, a genesis flag, an image url, a name, an id, a description and
 * a list of attributes. The stats are kept as a single string rather than as structured values.
 */
using System.Collections.Generic;

namespace ObreRel.ApiModels
{
    public class MetaData
    {
        public string dna { get; set; }
        public bool genesis { get; set; }
        public string imageURL { get; set; }
        public List<FentaraClient.NFTAttribute> attributes { get; set; }
        public string description { get; set; }
        public string id { get; set; }
        public string name { get; set; }
        public string stats { get; set; }
    }
}

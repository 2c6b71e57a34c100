/*
 * Describes an NFT by identifier, collection, nonce, name, rarity and level. It also holds a list
 * of media entries, and each nested MediaDto carries only the original url string.
 */
using System.Collections.Generic;

namespace ObreRel.ApiModels
{
    public class NftDto
    {
        public class MediaDto
        {
            public string OriginalUrl { get; set; }
        }
        public string Identifier { get; set; }
        public string Collection { get; set; }
        public int Nonce { get; set; }
        public string Name { get; set; }
        public List<MediaDto> Media { get; set; }
        public string Rarity { get; set; }
        public int Level { get; set; }
    }
}

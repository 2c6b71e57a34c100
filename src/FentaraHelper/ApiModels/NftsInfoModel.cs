/*
 * Wraps a list of NFT id strings.
 */
using System.Collections.Generic;

namespace ObreRel.ApiModels
{
    public class NftsInfoModel
    {
        public List<string> NftIds { get; set; }
    }
}

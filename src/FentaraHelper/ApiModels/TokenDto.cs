/*
 * Describes a token definition: id, description, decimals, contract address, type, nonce count,
 * and whether the token is burnable or mintable.
 */
using System;

namespace ObreRel.ApiModels
{
    public class TokenDto
    {
        public string Id { get; set; }
        public string Description { get; set; }
        public int Decimals { get; set; }
        public string ContractAddress { get; set; }
        public string Type { get; set; }
        public int Nonces { get; set; }
        public bool IsBurnable { get; set; }
        public bool IsMintable { get; set; }
    }
}

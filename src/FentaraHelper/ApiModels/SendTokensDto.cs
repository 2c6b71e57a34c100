/*
 * Describes a transfer of several tokens to one receiver. Each token has a type, a token id and an
 * optional amount and nonce. The JsonProperty attributes fix the lowercase JSON names whatever the
 * C# property names are.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ObreRel.ApiModels
{
    public class SendTokensDto
    {
        public class TokenDto
        {
            [JsonProperty("type")] public string Type { get; set; }
            [JsonProperty("token")] public string Token { get; set; }
            [JsonProperty("amount")] public int? Amount { get; set; }
            [JsonProperty("nonce")] public long? Nonce { get; set; }

        }

        [JsonProperty("tokens")] public List<TokenDto> Tokens { get; set; }

        [JsonProperty("receiver")] public string Receiver { get; set; }
    }
}

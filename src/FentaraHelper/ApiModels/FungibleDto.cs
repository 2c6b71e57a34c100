/*
 * Describes a fungible holding by identifier and type, with the balance kept as text.
 */
using System;

namespace ObreRel.ApiModels
{
    public class FungibleDto
    {
        public string Identifier { get; set; }
        public string Balance { get; set; }
        public string Type { get; set; }
    }
}

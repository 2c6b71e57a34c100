/*
 * Holds an int offerId, string borrowerId and nftId, an int endTime and a createdAt that may be
 * null.
 */
using System;

namespace ObreRel.ApiModels.GameEconomy
{
    public class BorrowEntityDto
    {
        public int offerId { get; set; }
        public string borrowerId { get; set; }
        public string nftId { get; set; }
        public int endTime { get; set; }
        public DateTime? createdAt { get; set; }
    }
}

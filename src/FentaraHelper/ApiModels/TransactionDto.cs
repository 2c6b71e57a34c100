/*
 * Holds an int Id and Nonce, string ids, a hash and a string Amount, and a CreatedAt that reads
 * DateTime.MinValue when unset.
 */
using System;

namespace ObreRel.ApiModels
{
    public class TransactionDto
    {
        public int Id { get; set; }
        public string UserId { get; set; }
        public string Token_Id { get; set; }
        public int Nonce { get; set; }
        public string Amount { get; set; }
        public string TxHash { get; set; }
        public DateTime CreatedAt { get; set; }
    }
}

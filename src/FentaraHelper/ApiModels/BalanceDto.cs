/*
 * Describes one stored balance record: the amount kept as a string, the owning user id, the update
 * time, a message, a token id and a nonce.
 */
using System;

namespace ObreRel.ApiModels
{
    public class BalanceDto
    {
        public int Id { get; set; }
        public string Amount { get; set; }
        public string UserId { get; set; }
        public DateTime UpdatedAt { get; set; }
        public string Message { get; set; }

        public string Token_Id { get; set; }
        public int Nonce { get; set; }
    }
}

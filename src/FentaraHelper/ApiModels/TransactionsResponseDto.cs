/*
 * Pairs a TransactionDto list with a Count that is set separately from the list's length.
 */
using System.Collections.Generic;

namespace ObreRel.ApiModels
{
    public class TransactionsResponseDto
    {
        public List<TransactionDto> Transactions { get; set; }
        public int Count { get; set; }
    }
}

/*
 * Wraps a list of BalanceDto records together with a separate integer count.
 */
using System.Collections.Generic;

namespace ObreRel.ApiModels
{
    public class BalancesResponseDto
    {
        public List<BalanceDto> Balances { get; set; }
        public int Count { get; set; }
    }
}

/*
 * Pairs a currency code string with a decimal amount.
 */
namespace ObreRel.ApiModels
{
    public class CurrencyAmountModel
    {
        public string currency { get; set; }
        public decimal amount { get; set; }
    }
}

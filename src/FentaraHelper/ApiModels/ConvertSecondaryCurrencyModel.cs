/*
 * Holds a source currency, a target currency, a decimal amount and a user id.
 */
namespace ObreRel.ApiModels
{
    public class ConvertSecondaryCurrencyModel
    {
        public string from_currency { get; set; }
        public string to_currency { get; set; }
        public decimal amount { get; set; }
        public string user_id { get; set; }
    }
}

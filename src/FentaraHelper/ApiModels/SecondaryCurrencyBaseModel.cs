/*
 * Base for currency models: currency, decimal amount, user id and a free-text description. The
 * gifting model adds a receiver.
 */
namespace ObreRel.ApiModels
{
    public class SecondaryCurrencyBaseModel
    {
        public string currency { get; set; }
        public decimal amount { get; set; }
        public string user_id { get; set; }
        public string description { get; set; }
    }
}

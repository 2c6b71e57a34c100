/*
 * Names a currency and a user id, with no amount attached.
 */
namespace ObreRel.ApiModels
{
    public class CurrencyBalanceInfoModel
    {
        public string currency { get; set; }
        public string user_id { get; set; }
    }
}

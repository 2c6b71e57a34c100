/*
 * Extends the base currency model with the user id of the receiver.
 */
namespace ObreRel.ApiModels
{
    public class GiftingSecondaryCurrencyModel : SecondaryCurrencyBaseModel
    {
        public string receiver_user_id { get; set; }
    }
}

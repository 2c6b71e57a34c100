/*
 * Reports a reward for a user: the decimal amount, its currency and an EnumSessionRewardType
 * value.
 */
using ObreRel.Enums;

namespace ObreRel.ApiModels
{
    public class RewardsResponseModel
    {
        public string user_id { get; set; }
        public decimal amount { get; set; }
        public EnumSessionRewardType type { get; set; }
        public string currency { get; set; }
    }
}

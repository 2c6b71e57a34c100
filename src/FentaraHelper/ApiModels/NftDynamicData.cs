/*
 * Every numeric field is nullable, so an unset value stays null instead of reading as zero.
 * Talents are a list of name and integer value pairs.
 */
using System.Collections.Generic;

namespace ObreRel.ApiModels
{
    public class NftDynamicData
    {
        public int? level { get; set; }
        public int? health { get; set; }
        public int? shield { get; set; }
        public int? talent_points_available { get; set; }
        public int? talent_points_total { get; set; }
        public decimal? earn_rate { get; set; }
        public int? character_tokens { get; set; }
        public List<Talent> talents { get; set; }
    }
}

/*
 * Holds one report row of five crowns_burnt_on_* figures plus a date, all kept as strings rather
 * than numbers, so callers must parse them.
 */
using System;

namespace ObreRel.ApiModels
{
    public class CrtReportDto
    {
        public String crowns_burnt_on_char_upgrades { get; set; }
        public String crowns_burnt_on_weapon_upgrades { get; set; }
        public String crowns_burnt_on_iaps { get; set; }
        public String crowns_burnt_on_premium_bp { get; set; }
        public String crowns_burnt_on_borrow_char { get; set; }
        public String date { get; set; }
    }
}

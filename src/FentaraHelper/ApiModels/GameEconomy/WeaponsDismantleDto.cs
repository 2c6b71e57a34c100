/*
 * Pairs one user_id with a list of identifier strings.
 */
using System.Collections.Generic;

namespace ObreRel.ApiModels.GameEconomy
{
    public class WeaponsDismantleDto
    {
        public string user_id { get; set; }
        public List<string> identifiers { get; set; }
    }
}

/*
 * Holds progression values (XP, a decimal wear, level and star level) and a list of named stats.
 * Stat values are untyped objects, so each value's type must be checked before it is used.
 */
using System;
using System.Collections.Generic;

namespace ObreRel.ApiModels
{
    public class DynamicDataResponseDto
    {
        public int XP { get; set; }
        public decimal Wear { get; set; }
        public int Level { get; set; }
        public int StarLevel { get; set; }

        public List<DynamicDataStatsResponseDto> Stats { get; set; }
    }


    public class DynamicDataStatsResponseDto
    {
        public string Name { get; set; }
        public Object Value { get; set; }
    }
}

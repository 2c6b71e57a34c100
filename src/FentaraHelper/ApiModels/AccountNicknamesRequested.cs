/*
 * Holds two string lists, one of account ids and one of nicknames.
 */
using System.Collections.Generic;

namespace ObreRel.ApiModels
{
    public class AccountNicknamesRequested
    {
        public List<string> AccountIds { get; set; }
        public List<string> Nicknames { get; set; }
    }
}

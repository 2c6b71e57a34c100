/*
 * Describes one character offer by offer id, identifier, name, collection and url, with nested
 * metadata and dynamic data. It also holds lending state: the borrowed and lended flags, the
 * creator and borrower ids, optional start and due dates, and the lending type.
 */
using System;

namespace ObreRel.ApiModels
{
    public class CharacterDto
    {
        public int offerId { get; set; }
        public string identifier { get; set; }
        public string name { get; set; }
        public string collection { get; set; }
        public string url { get; set; }
        public MetaData metadata { get; set; }
        public NftDynamicData dynamicData { get; set; }

        //IsBorrowed information
        public bool isBorrowed { get; set; }

        public string creatorId { get; set; }

        //Lendings
        public bool isLended { get; set; }
        public string borrowerId { get; set; }

        public DateTime? startDate { get; set; }
        public DateTime? dueDate { get; set; }
        public GameEconomy.eEnumLendingType offerType { get; set; }

    }
}

/*
 * Holds listing filters for lending offers: sort, order, page, size, status, borrower id and type.
 * All of them are strings, page and size included.
 */
namespace ObreRel.ApiModels
{
    public class GetLendingOffersModel
    {
        public string sort { get; set; }
        public string size { get; set; }
        public string status { get; set; }
        public string page { get; set; }
        public string order { get; set; }
        public string borrowerId { get; set; }
        public string type { get; set; }
    }
}

namespace ObreRel.ApiModels
{
    public class AccountDeletedInfo
    {
        //accountId by the API.
        public string accountId { get; set; }
        //userName by the API.
        public string userName { get; set; }
        //isDeleted by the API.
        public bool isDeleted { get; set; }
    }

}

using System.Collections.Generic;

namespace ObreRel.ApiModels
{
    public class AccountDeletedResponse
    {
        //Success flag from the API.
        public bool Success { get; set; }

        //Success message from the API.
        public string Message { get; set; }

        //Data from the API.
        public List<AccountDeletedInfo> Data { get; set; }
    }

}

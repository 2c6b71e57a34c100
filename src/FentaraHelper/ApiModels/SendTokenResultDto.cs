/*
 * Holds a single hash string from a send-tokens result.
 */
namespace ObreRel.ApiModels
{
    public class SendTokenResultDto
    {
        public string hash { get; set; }
    }

}

/*
 * Pairs a success flag with an error string.
 */
namespace ObreRel.ApiModels
{
    public class UpdateUsernameResult
    {
        public bool success { get; set; }
        public string error { get; set; }
    }
}

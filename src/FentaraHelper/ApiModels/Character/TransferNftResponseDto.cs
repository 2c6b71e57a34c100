/*
 * Plain data holder pairing a uuid string with an identifier string.
 */
namespace ObreRel.ApiModels.Character
{
    public class TransferNftResponseDto
    {
        public string uuid { get; set; }
        public string identifier { get; set; }
    }
}

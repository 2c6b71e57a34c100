/*
 * Holds an identifier string and a 32-bit int nonce.
 */
namespace ObreRel.ApiModels.GameEconomy
{
    public class WeaponMintResponseDto
    {
        public string identifier { get; set; }
        public int nonce { get; set; }
    }
}

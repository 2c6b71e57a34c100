/*
 * Has three values, Token, SecondaryCurrency and Nft, implicitly numbered 0 to 2.
 */
namespace ObreRel.Enums
{
    public enum EnumSessionRewardType
    {
        Token,
        SecondaryCurrency,
        Nft
    }
}

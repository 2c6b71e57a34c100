/*
 * Has two values, Public then Direct, numbered 0 and 1 by default.
 */
namespace ObreRel.ApiModels.GameEconomy
{
    public enum eEnumLendingType
    {
        Public,
        Direct
    }
}

/*
 * Three ways to rewrite a symbol name; StayAsIs is 0 and the default value.
 */
namespace SelveRel.OneClickTrading.NET.Core
{
    public enum TransformSymbolNameEnum
    {
        StayAsIs,
        RemoveSlash,
        AddSlash
    }
}

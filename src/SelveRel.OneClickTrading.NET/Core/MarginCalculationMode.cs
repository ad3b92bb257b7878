/*
 * Five margin calculation modes; Forex is 0 and the default value.
 */
namespace SelveRel.OneClickTrading.NET.Core
{
    public enum MarginCalculationMode
    {
        Forex,
        CFD,
        Futures,
        CFD_Index,
        CFD_Leverage
    }
}

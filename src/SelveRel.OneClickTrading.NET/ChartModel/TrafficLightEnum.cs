/*
 * Four states; Red is 0 and the default value, Empty is 3.
 */
namespace SelveRel.OneClickTrading.NET.ChartModel
{
    internal enum TrafficLightEnum
    {
        Red,
        Yellow,
        Green,
        Empty
    }
}

// Stand-in for SelveRel.Extended's trade record kinds.
namespace SelveRel.Extended
{
    public enum TradeRecordType
    {
        Market,
        Limit,
        Stop
    }

    public enum TradeRecordSide
    {
        Buy,
        Sell
    }
}

/*
 * Outcome codes returned by IChainChunkBuilder.Append for each appended tick.
 */
namespace ZalraVo.Server.QuoteHistory.Engine
{
    public enum AppendResult
    {
        Success,
        NewPart,
        NewPeriod
    }
}

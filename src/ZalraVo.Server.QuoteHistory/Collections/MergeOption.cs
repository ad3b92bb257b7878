/*
 * Tells a keyed merge which side wins or how both combine.
 */
namespace ZalraVo.Server.QuoteHistory.Collections
{
    public enum MergeOption
    {
        UseSource,
        UseTarget,
        UseBothSourceFirst,
        UseBothTargetFirst
    }
}

/*
 * Lookup contract that returns a symbol's settings, its current rate, and conversion data for a
 * from/to pair.
 */
using ZalraVo.Common.Business;

namespace ZalraVo.BusinessObjects
{
    public interface IMarketDataProvider
    {
        SymbolInfo GetSymbolInfo(string symbol);
        FeedTick GetCurrentRate(string symbol);
        ConversionInfo GetConversionInfo(string from, string to);        
    }
}

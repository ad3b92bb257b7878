/*
 * Precomputes, from one quote, a series of ticks holding the book cut to growing depths. A caller
 * can then ask for a given depth and compare two quotes level by level. Cache entry 0 is the full
 * book, and entry k holds the k best asks and the k best bids, or all of a side when it has fewer.
 * CalculateAffectedDepth walks two such caches from depth 1 and stops at the first depth whose
 * prices or volumes differ.
 */
using System;
using System.Collections.Generic;
using ZalraVo.BusinessObjects;

namespace ZalraVo.Common.Business
{
    /// <summary>
    /// formatted feed tick depending on depth
    /// </summary>
    public class FeedTickFormated
    {
        public string Symbol { get; set; }
        private readonly List<FeedTick> cache = new List<FeedTick>();


        public FeedTickFormated(FeedTick tick)
        {
            Symbol = tick.Symbol;
            BuildCache(tick);
        }

        /// <summary>
        /// Example: 3 asks and 2 bids give count 3. After the full entry at 0, the cache gets depth
        /// 1 (1 ask, 1 bid), depth 2 (2 asks, 2 bids) and depth 3 (3 asks, 2 bids). The source tick
        /// has at least one ask and one bid, so every prefix holds both sides, as the FeedTick
        /// constructor requires.
        /// </summary>
        private void BuildCache(FeedTick srcTick)
        {
            cache.Add(FinalFormat(srcTick.Symbol, srcTick.Time, srcTick.Level2));
            var sell = new List<FeedLevel2Record>();
            var buy = new List<FeedLevel2Record>();
            foreach (var record in srcTick.Level2)
            {
                if (record.Type == FxPriceType.Ask)
                    sell.Add(record);
                else
                    buy.Add(record);
            }
            sell.Sort((a, b) => a.Price.CompareTo(b.Price));
            buy.Sort((a, b) => b.Price.CompareTo(a.Price));

            var count = Math.Max(sell.Count, buy.Count);

            var records = new List<FeedLevel2Record>();
            for (var idx = 0; idx < count; idx++)
            {
                if (idx < sell.Count)
                    records.Add(sell[idx]);
                if (idx < buy.Count)
                    records.Add(buy[idx]);
                // FinalFormat copies the records, so levels added on the next pass leave earlier
                // entries unchanged.
                cache.Add(FinalFormat(srcTick.Symbol, srcTick.Time, records));
            }
        }

        private FeedTick FinalFormat(string symbol, DateTime time, IEnumerable<FeedLevel2Record> records)
        {
            var recList = new List<FeedLevel2Record>(records);
            recList.Sort((a, b) => a.Price.CompareTo(b.Price));
            // Only the time is passed on, so cached ticks get a new id with index 0 instead of the
            // source id's index.
            return new FeedTick(symbol, time, recList);
        }

        public FeedTick GetTick(int depth)
        {
            // Depth 0 and depths past the deepest entry return the full book; a negative depth
            // throws from the list indexer.
            if (depth >= cache.Count)
                return cache[0];
            return cache[depth];
        }

        /// <summary>
        /// Returns 1 plus the number of consecutive depths, starting at 1, that match between this
        /// cache and the new one. For example, matches at depths 1 and 2 with a difference at 3
        /// give 3. Entry 0 is never compared.
        /// </summary>
        public int CalculateAffectedDepth(FeedTickFormated newQuote)
        {
            var result = 1; // best price always  affected
            for (var idx = 1; idx < newQuote.cache.Count; idx++)
            {
                if (idx >= cache.Count || !CompareByValues(cache[idx], newQuote.cache[idx]))
                    break;
                result++;
            }
            return result;
        }

        /// <summary>
        /// Compares levels position by position on price and volume only; side, symbol and time are
        /// ignored.
        /// </summary>
        private bool CompareByValues(FeedTick tick1, FeedTick tick2)
        {
            var tick1Records = new List<FeedLevel2Record>(tick1.Level2);
            var tick2Records = new List<FeedLevel2Record>(tick2.Level2);

            if (tick1Records.Count != tick2Records.Count)
                return false;
            for(var idx=0; idx< tick1Records.Count; idx++)
            {
                if (!CompareByValues(tick1Records[idx], tick2Records[idx]))
                    return false;
            }
            return true;
        }

        private bool CompareByValues(FeedLevel2Record rec1, FeedLevel2Record rec2)
        {
            // Uses == on the double volume, so NaN volumes never match here.
            return ( rec1.Price == rec2.Price && rec1.Volume == rec2.Volume );
        }
 
    }
}

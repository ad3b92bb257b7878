/*
 * Holds one order-book snapshot: bid and ask price/volume arrays plus two times in MT4 form. Init
 * fills it from a tick, and TypesSerializer sends it.
 */
using System;

namespace SelveRel.OneClickTrading.NET.Core
{    
    internal class Level2Storage
    {
        private PriceVolume[] _arBid;
        private PriceVolume[] _arAsk;

        internal PriceVolume[] ArBid
        {
            get { return _arBid; }
            set { _arBid = value; }
        }

        internal PriceVolume[] ArAsk
        {
            get { return _arAsk; }
            set { _arAsk = value; }
        }

        internal int CreationTime { get; set; }

        internal int ReceivingTime { get; set; }

        internal int[] ArDepth { get; set; }

        /// <summary>
        /// A null event leaves every field as it was. CreationTime comes from the tick, and
        /// ReceivingTime is the current UTC time at this call.
        /// </summary>
        internal void Init(SelveRel.Extended.Events.TickEventArgs e)
        {
            if (e != null)
            {
                InitPriceVolumeArray(e.Tick.Bids, out _arBid);
                InitPriceVolumeArray(e.Tick.Asks, out _arAsk);

                CreationTime = OneClickTrader.MT4DateTimeFromDotNetDateTime(e.Tick.CreatingTime);
                ReceivingTime = OneClickTrader.MT4DateTimeFromDotNetDateTime(DateTime.UtcNow);
            }
        }

        /// <summary>
        /// Creates one PriceVolume per entry, in the same order; an empty input gives an empty
        /// array.
        /// </summary>
        private void InitPriceVolumeArray(SelveRel.Extended.QuoteEntry[] arInput, out PriceVolume[] arOutput)
        {
            arOutput = new PriceVolume[arInput.Length];
            for (int i = 0; i < arInput.Length; i++)
            {
                arOutput[i] = new PriceVolume() { Price = arInput[i].Price, Volume = arInput[i].Volume };
            }
        }
    }
}

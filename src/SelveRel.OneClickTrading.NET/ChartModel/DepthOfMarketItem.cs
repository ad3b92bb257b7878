/*
 * Represents one depth-of-market row: a bid and an ask price, each split into display digit groups
 * by PriceToStr, plus their volumes formatted as text. The constructor stores the raw values and
 * then formats the volumes, either as K/M abbreviations when IsMio is set or as a count of lots.
 * It then compares each price with the previous row's price to set the growing flags. All display
 * text is computed once, at construction. Equals compares the stored raw values with new ones
 * within a fixed absolute tolerance.
 */
using System;
using System.Globalization;

namespace SelveRel.OneClickTrading.NET.ChartModel {
    public class DepthOfMarketItem {
        private PriceToStr _bidPrice;
        private PriceToStr _askPrice;
        private double _bidVolume;
        private double _askVolume;
        private double _lotSize;

        /// <summary>
        /// Each flag holds 1 or 0 and is set once by SetAskBidIsGrowing; it is also 0 when there is
        /// no previous row or a price is NaN.
        /// </summary>
        int _askIsGrowing;
        int _bidIsGrowing;

        /// <summary>
        /// Filled by SetStrings only when IsMio is true; otherwise they stay null.
        /// </summary>
        string _bidVolumeVal;
        string _bidVolumeChar;
        string _askVolumeVal;
        string _askVolumeChar;

        /// <summary>
        /// Filled by SetStrings only when IsMio is false; otherwise they stay null.
        /// </summary>
        string _bidVolumeInLots;
        string _askVolumeInLots;

        public bool IsMio { get; set; }

        public string BidPrice {
            get {
                return _bidPrice.OriginalValToStr;
            }
        }

        public string AskPrice {
            get {
                return _askPrice.OriginalValToStr;
            }
        }

        // 0 - is NOT Growing
        // 1 - is Growing
        public int AskIsGrowing {
            get {
                return _askIsGrowing;
            }
        }

        // 0 - is NOT Growing
        // 1 - is Growing
        public int BidIsGrowing {
            get {
                return _bidIsGrowing;
            }
        }

        /// <summary>
        /// The digit-group getters return an empty string when no price object exists, instead of
        /// dereferencing null.
        /// </summary>
        public string BidLeftMiddleDigits {
            get {
                if (_bidPrice != null) {
                    return _bidPrice.LeftMiddlePart;
                }
                return string.Empty;
            }
        }

        public string BidMiddleDigits {
            get {
                if (_bidPrice != null) {
                    return _bidPrice.MiddlePart;
                }
                return string.Empty;
            }
        }

        public string BidRightDigits {
            get {
                if (_bidPrice != null) {
                    return _bidPrice.RightPart;
                }
                return string.Empty;
            }
        }

        public string AskLeftMiddleDigits {
            get {
                if (_askPrice != null) {
                    return _askPrice.LeftMiddlePart;
                }
                return string.Empty;
            }
        }

        public string AskMiddleDigits {
            get {
                if (_askPrice != null) {
                    return _askPrice.MiddlePart;
                }
                return string.Empty;
            }
        }

        public string AskRightDigits {
            get {
                if (_askPrice != null) {
                    return _askPrice.RightPart;
                }
                return string.Empty;
            }
        }

        public string BidVolumeVal {
            get {
                return _bidVolumeVal;
            }
        }
        public string BidVolumeChar {
            get {
                return _bidVolumeChar;
            }
        }

        public string AskVolumeVal {
            get {
                return _askVolumeVal;
            }
        }
        public string AskVolumeChar {
            get {
                return _askVolumeChar;
            }
        }

        public string BidVolumeInLots {
            get {
                return _bidVolumeInLots;
            }
        }

        public string AskVolumeInLots {
            get {
                return _askVolumeInLots;
            }
        }

        // Constructor
        public DepthOfMarketItem(double bidPrice, double bidVolume, double askPrice, double askVolume, string priceFormat, double lotSize, bool isMio, DepthOfMarketItem prevItem, int digits) {
            // Order matters here. SetStrings reads IsMio, the volumes and _lotSize, and
            // SetAskBidIsGrowing reads both PriceToStr objects, so every field must be assigned
            // before those two calls.
            IsMio = isMio;
            _bidPrice = new PriceToStr(priceFormat, bidPrice);
            _askPrice = new PriceToStr(priceFormat, askPrice);
            _bidVolume = bidVolume;
            _askVolume = askVolume;
            _lotSize = lotSize;
            SetStrings();
            SetAskBidIsGrowing(prevItem, digits);
        }

        void SetAskBidIsGrowing(DepthOfMarketItem prevItem, int digits) {
            // Both flags are reset first, so a row with no previous row reports not growing on
            // both sides.
            _bidIsGrowing = 0;
            _askIsGrowing = 0;

            if (prevItem == null) {
                return;
            }

            // The bid flag becomes 1 when the bid price falls, and the ask flag when the ask price
            // rises, each compared with the previous row at the precision chosen by digits.
            _bidIsGrowing = ComparePrices(_bidPrice.OriginalVal, prevItem._bidPrice.OriginalVal, digits, false);
            _askIsGrowing = ComparePrices(_askPrice.OriginalVal, prevItem._askPrice.OriginalVal, digits, true);
        }

        void SetStrings() {
            if (IsMio) {
                VolumeToStr(_bidVolume, out _bidVolumeVal);
                VolumeToStr(_askVolume, out _askVolumeVal);
            } else {
                _bidVolumeInLots = VolumeInLotsToStr(_bidVolume, _lotSize);
                _askVolumeInLots = VolumeInLotsToStr(_askVolume, _lotSize);
            }
        }

        /// <summary>
        /// NaN gives an empty string, and a zero lot size gives "0" instead of dividing by zero.
        /// For example, 250000 with lot size 100000 gives 2.5, shown as "2.5".
        /// </summary>
        static internal string VolumeInLotsToStr(double volume, double lotSize) {
            if (double.IsNaN(volume)) {
                return string.Empty;
            }

            if (lotSize == 0) {
                return (0).ToString();
            }

            return SpecialCutVolume(volume / lotSize);
        }

        /// <summary>
        /// Rounds to fewer decimals as the value grows. For example, 12345.6 uses F0 and gives
        /// "12346", 1234.56 gives "1234.6", 12.3456 gives "12.35", and 3.14159 gives "3.142".
        /// Negative values take the last branch. The invariant culture keeps '.' as the separator.
        /// </summary>
        static internal string SpecialCutVolume(double d1) {
            int digits;
            string formatStr;

            if (d1 >= 10000) {
                formatStr = "F0";
                digits = 0;
            } else if (d1 >= 1000) {
                formatStr = "G5";
                digits = 1;
            } else if (d1 >= 100) {
                formatStr = "G5";
                digits = 2;
            } else if( d1 >= 10) {
                formatStr = "G4";
                digits = 2;
            } else {
                formatStr = "G4";
                digits = 3;
            }

            return Math.Round(d1, digits).ToString(formatStr, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// From 100,000,000 up the result is whole millions ("150M"). From 10,000,000 it has one
        /// decimal ("15.0M"), from 1,000,000 two decimals ("2.50M"), and from 1000 it is whole
        /// thousands ("5K"). Smaller values go through SpecialCutVolume, and NaN gives an empty
        /// string.
        /// </summary>
        void VolumeToStr(double vol, out string volVal) {
            if (double.IsNaN(vol)) {
                volVal = string.Empty;
            } else if (vol >= 100000000) {
                volVal = string.Format("{0}M", (vol / 1000000.0f).ToString("F0", CultureInfo.InvariantCulture));
            } else if (vol >= 10000000) {
                volVal = string.Format("{0}M", (vol / 1000000.0f).ToString("F1", CultureInfo.InvariantCulture));
            } else if (vol >= 1000000) {
                volVal = string.Format("{0}M", (vol / 1000000.0f).ToString("F2", CultureInfo.InvariantCulture));
            } else if (vol >= 1000) {
                volVal = string.Format("{0}K", (vol / 1000.0f).ToString("F0", CultureInfo.InvariantCulture));
            } else {
                volVal = SpecialCutVolume(vol);
            }
        }

        public bool Equals(double bidPrice, double bidVolume, double askPrice, double askVolume) {
            // Empty values are always not equal to the otheres.
            if (_bidPrice == null || _askPrice == null) {
                return false;
            }

            // All four values must match within an absolute 1e-7. A NaN on either side never
            // matches, because every comparison with NaN is false.
            return Equals7DigitPrecision(_bidPrice.OriginalVal, bidPrice)
                && Equals7DigitPrecision(_bidVolume, bidVolume)
                && Equals7DigitPrecision(_askPrice.OriginalVal, askPrice)
                && Equals7DigitPrecision(_askVolume, askVolume);
        }

        static int ComparePrices(double newPrice, double oldPrice, int digits, bool isPriceIncreasing) {
            if (double.IsNaN(newPrice) || double.IsNaN(oldPrice)) {
                return 0;
            }

            // Both prices are floored to digits - 4 decimal places before comparing, so smaller
            // changes are ignored. For example, digits 5 gives mult 10, so 1.23456 becomes 1.2 and
            // 1.19999 becomes 1.1, which counts as a rise. With digits 3, mult is 0.1, so prices
            // floor to multiples of 10.
            int digitSubst = digits - 4;
            double mult = Math.Pow(10.0, digitSubst);
            newPrice = Math.Floor(newPrice * mult) / mult;
            oldPrice = Math.Floor(oldPrice * mult) / mult;

            int res = 0;
            // isPriceIncreasing selects which direction yields 1: a rise on the ask side, a fall
            // on the bid side. Equal truncated prices give 0.
            if (isPriceIncreasing && newPrice > oldPrice)
                res = 1;
            if (!isPriceIncreasing && newPrice < oldPrice)
                res = 1;

            return res;
        }

        /// <summary>
        /// The tolerance is absolute, not relative, so it does not scale with the size of the
        /// values.
        /// </summary>
        public static bool Equals7DigitPrecision(double left, double right) {
            return Math.Abs(left - right) < 0.0000001;
        }
    }
}

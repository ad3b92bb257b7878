/*
 * Formats a price with an invariant-culture format string and splits the text into display digit
 * groups, recomputing everything whenever OriginalVal is set.
 */
using System.Globalization;
using System.Text.RegularExpressions;

namespace SelveRel.OneClickTrading.NET.ChartModel {
    internal class PriceToStr {
        private static readonly Regex r;

        static PriceToStr() {
            // Matching runs right to left. Group 4 is the last digit, group 3 the two digits
            // before it, group 2 the digit before those, and group 1 the rest; each digit may
            // carry a following non-digit such as '.'. For example, "1.23456" splits into "1.2",
            // "3", "45", "6", and "12.345" into "1", "2.", "34", "5".
            r = new Regex(@"(.*)(\d\D?)(\d\D?\d\D?)(\d)", RegexOptions.Compiled | RegexOptions.RightToLeft);
        }

        internal string _priceFormat = "F5";
        private double _originalVal;

        internal double OriginalVal {
            get {
                return _originalVal;
            }
            set {
                _originalVal = value;
                OriginalValToStr = _originalVal.ToString(_priceFormat, CultureInfo.InvariantCulture);
                
                // With fewer than four digits the match fails, and every part becomes an empty
                // string.
                var ms = r.Match(OriginalValToStr);
                LeftPart = ms.Groups[1].Value + ms.Groups[2].Value;
                LeftMiddlePart = ms.Groups[2].Value;
                MiddlePart = ms.Groups[3].Value;
                RightPart = ms.Groups[4].Value;
            }
        }

        internal string LeftPart { get; private set; }
        internal string MiddlePart { get; private set; }
        internal string LeftMiddlePart { get; private set; }
        internal string RightPart { get; private set; }
        internal string OriginalValToStr { get; private set; }

        /// <summary>
        /// OriginalValToStr stays null here.
        /// </summary>
        internal PriceToStr() {
            _originalVal = 0;
            LeftPart = string.Empty;
            LeftMiddlePart = string.Empty;
            MiddlePart = string.Empty;
            RightPart = string.Empty;
        }

        internal PriceToStr(string priceFormat, double originalVal) {
            // The format must be stored before OriginalVal is assigned, because the setter formats
            // with it.
            _priceFormat = priceFormat;
            OriginalVal = originalVal;
        }
    }
}

/*
 * Turns the single '|'-separated Key=Value string handed to the DLL entry point into typed,
 * read-only settings. The constructor has ParseString build a key-to-value dictionary, then reads
 * each required key and converts it: integers and doubles with the invariant culture, and flags as
 * false for 0 and true for any other integer. A missing key throws KeyNotFoundException, a
 * malformed pair ArgumentException and an unparsable number FormatException, so no partly filled
 * instance is returned.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using SelveRel.Lrp;

namespace SelveRel.OneClickTrading.NET.Core
{
    internal class Parameters
    {
        #region Constructor

        /// <summary>
        /// Create parameters from a string, which has been passed to DLL entry point
        /// </summary>
        /// <param name="st">String "Handle=12843916|DllPath=D:\Programs|IsServerAllowed=1|Symbol=EURUSD"</param>
        /// <exception cref="ArgumentException">Can't create parameters from this string</exception>
        internal Parameters(string st)
        {
            Dictionary<string, string> dict = ParseString(st);

            // Handle and Hwnd go through Convert.ToInt32, which uses the current culture, unlike
            // the invariant-culture parses below.
            Handle = new LPtr(Convert.ToInt32(dict[cHandle]));
            DllPath = dict[cDllPath];

            var isServerAllowed = Int32.Parse(dict[cIsServerAllowed], CultureInfo.InvariantCulture);
            IsServerAllowed = (isServerAllowed == 0) ? false : true;

            Symbol = dict[cSymbol];
            AccountNumber = Int32.Parse(dict[cAccountNumber], CultureInfo.InvariantCulture);
            TimeFrame = Int32.Parse(dict[cTimeFrame], CultureInfo.InvariantCulture);
            Digits = Int32.Parse(dict[cDigits], CultureInfo.InvariantCulture);
            AccountServer = dict[cAccountServer];

            TerminalCompany = dict[cTerminalCompany];
            AccountCompany = dict[cAccountCompany];

            var isCrypto = Int32.Parse(dict[cIsCrypto], CultureInfo.InvariantCulture);
            IsCrypto = !(isCrypto == 0);

            var isDemo = Int32.Parse(dict[cIsDemo], CultureInfo.InvariantCulture);
            IsDemo = !(isDemo == 0);

            MarginCalcMode = Int32.Parse(dict[cMarginCalcMode], CultureInfo.InvariantCulture);
            LotSize = Double.Parse(dict[cLotSize], CultureInfo.InvariantCulture);
            TickSize = Double.Parse(dict[cTickSize], CultureInfo.InvariantCulture);
            Precision = Int32.Parse(dict[cPrecision], CultureInfo.InvariantCulture);
            Hwnd = Convert.ToInt32(dict[cHwnd]);
        }
 
        #endregion

        #region Private implementation

        private const string cDllPath = "DllPath"; 
        private const string cHandle = "Handle";
        private const string cIsServerAllowed = "IsServerAllowed";
        private const string cSymbol = "Symbol";
        private const string cAccountNumber = "AccountNumber";
        private const string cTimeFrame = "TimeFrame";
        private const string cDigits = "Digits";
        private const string cAccountServer = "AccountServer";
        private const string cTerminalCompany = "TerminalCompany";
        private const string cAccountCompany = "AccountCompany";
        private const string cIsCrypto = "IsCrypto";
        private const string cIsDemo = "IsDemo";
        private const string cMarginCalcMode = "MarginCalcMode";
        private const string cLotSize = "LotSize";
        private const string cTickSize = "TickSize";
        private const string cPrecision = "Precision";
        private const string cHwnd = "Hwnd";        

        /// <summary>
        /// Empty segments from doubled or trailing bars are dropped. The key is the word characters
        /// before the first '=' and the value everything after it, so values may contain '=' but
        /// never '|'. A segment not of that shape throws ArgumentException carrying the whole
        /// input; a repeated key keeps its last value, and keys the constructor doesn't read are
        /// kept but ignored.
        /// </summary>
        private static Dictionary<string, string> ParseString(string st)
        {
            char[] semicolon = { '|' };
            string[] substrings = st.Split(semicolon, StringSplitOptions.RemoveEmptyEntries);
            Regex regex = new Regex(@"^(\w+)=(.*)$");

            Dictionary<string, string> dict = new Dictionary<string, string>();

            foreach (string s in substrings)
            {
                Match m = regex.Match(s);
                if (!m.Success)
                {
                    throw new ArgumentException(st, "st");
                }

                string key = m.Groups[1].Value;
                string value = m.Groups[2].Value;

                dict[key] = value;
            }

            return dict;
        }

        #endregion
                
        #region Internal properties

        internal string DllPath { get; private set; }

        internal LPtr Handle { get; private set; }

        internal bool IsServerAllowed { get; private set; }

        internal string Symbol { get; private set; }

        internal int AccountNumber { get; private set; }
       
        internal int TimeFrame { get; private set; }

        internal int Digits { get; private set; }

        internal string AccountServer { get; private set; }

        internal string TerminalCompany { get; private set; }

        internal string AccountCompany { get; private set; }

        internal bool IsCrypto { get; private set; }

        internal bool IsDemo { get; private set; }

        internal int Hwnd { get; private set; }
        
        internal int MarginCalcMode { get; private set; }

        internal double LotSize { get; private set; }

        internal double TickSize { get; private set; }

        internal int Precision { get; private set; }

        #endregion
    }
}

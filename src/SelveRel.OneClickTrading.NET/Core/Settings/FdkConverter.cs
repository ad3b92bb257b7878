/*
 * Extension methods that translate values between the plugin's own types and those of the
 * SelveRel.Extended library and the OCTL2 service. They convert FIX connection builders in both
 * directions, turn library symbol info into the plugin's Symbol with a renamed MetaSymbolName, map
 * margin calculation modes both ways, and turn integer order type codes into a trade record type
 * and side. A separate helper shortens a full symbol name with a regular expression. The methods
 * keep no state apart from the public SplashSeparator, which symbol renaming reads.
 */
using System;
using System.Text.RegularExpressions;
using SelveRel.Extended;
using SelveRel.Extended.Extensions;

namespace SelveRel.OneClickTrading.NET.Core.Settings
{
    /// <summary>
    /// Содержит расширения для трансформации конфигурационных объектов между FDK и плагином.
    /// </summary>
    public static class FdkConverter
    {
        #region Transform FIX connection between library types.

        /// <summary>
        /// A null input gives null. Every string is null-coalesced to an empty string, so the
        /// library builder never receives null text. TradingPlatformAddress and TradingPlatformPort
        /// map to Address and Port, and the booleans are copied directly.
        /// </summary>
        public static FixConnectionStringBuilder ToFdkFixConnectionSB(this ClientFixConnectionStringBuilder sb)
        {
            if (sb == null)
            {
                return null;
            }

            FixConnectionStringBuilder fixSb = new FixConnectionStringBuilder()
            {
                FixVersion = sb.FixVersion ?? string.Empty,
                Address = sb.TradingPlatformAddress ?? string.Empty,
                Port = sb.TradingPlatformPort,
                SenderCompId = sb.SenderCompId ?? string.Empty,
                TargetCompId = sb.TargetCompId ?? string.Empty,
                Username = sb.Username ?? string.Empty,
                Password = sb.Password ?? string.Empty,
                SecureConnection = sb.SecureConnection,
                FixLogDirectory = sb.FixLogDirectory ?? string.Empty,
                DecodeLogFixMessages = sb.DecodeLogFixMessages,
                ProtocolVersion = sb.ProtocolVersion ?? string.Empty,
                ExcludeMessagesFromLogs = sb.ExcludeMessagesFromLogs ?? string.Empty,
            };
            return fixSb;
        }

        /// <summary>
        /// Mirrors ToFdkFixConnectionSB in the opposite direction, with the same null handling: a
        /// null builder gives null, and null strings become empty.
        /// </summary>
        public static ClientFixConnectionStringBuilder ToClientFixConnectionSB(this FixConnectionStringBuilder sb)
        {
            if (sb == null)
            {
                return null;
            }

            ClientFixConnectionStringBuilder fixSb = new ClientFixConnectionStringBuilder()
            {
                FixVersion = sb.FixVersion ?? string.Empty,
                TradingPlatformAddress = sb.Address ?? string.Empty,
                TradingPlatformPort = sb.Port,
                SenderCompId = sb.SenderCompId ?? string.Empty,
                TargetCompId = sb.TargetCompId ?? string.Empty,
                Username = sb.Username ?? string.Empty,
                Password = sb.Password ?? string.Empty,
                SecureConnection = sb.SecureConnection,
                FixLogDirectory = sb.FixLogDirectory ?? string.Empty,
                DecodeLogFixMessages = sb.DecodeLogFixMessages,
                ProtocolVersion = sb.ProtocolVersion ?? string.Empty,
                ExcludeMessagesFromLogs = sb.ExcludeMessagesFromLogs ?? string.Empty,
            };
            return fixSb;
        }
		
        /// <summary>
        /// Unlike the two conversions above, this one copies fields from the service container as
        /// they are, so null strings stay null.
        /// </summary>
        public static ClientFixConnectionStringBuilder ToClientFixConnectionSB(this OCTL2.BusinessObjects.FixConnectionStringBuilderContainer sb)
        {
            if (sb == null)
            {
                return null;
            }
            
            ClientFixConnectionStringBuilder fixSb = new ClientFixConnectionStringBuilder()
            {
				FixVersion = sb.FixVersion,
				TradingPlatformAddress = sb.TradingPlatformAddress,
				TradingPlatformPort = sb.TradingPlatformPort,
				SenderCompId = sb.SenderCompId,
				TargetCompId = sb.TargetCompId,
				Username = sb.Username,
				Password = sb.Password,
				SecureConnection = sb.SecureConnection,
				FixLogDirectory = sb.FixLogDirectory,
				DecodeLogFixMessages = sb.DecodeLogFixMessages,
				ProtocolVersion = sb.ProtocolVersion,
				ExcludeMessagesFromLogs = sb.ExcludeMessagesFromLogs,
            };
            return fixSb;
        }

        /// <summary>
        /// The alternatives are tried in order at each position, and the leftmost match wins:
        /// "gold", "silver", or three characters, an optional backslash, an optional slash and
        /// three more characters. For example, "EURUSD.m" gives "EURUSD", "EUR/USD_x" gives
        /// "EUR/USD", and "GOLDm" gives "GOLD", because case is ignored and the original casing is
        /// kept.
        /// </summary>
        private const string _SymbPattern = @"(gold)|(silver)|(...\\?\/?...)";
        /// <summary>
        /// Separator between the margin currency and the profit currency in a symbol name.
        /// </summary>
        public static string SplashSeparator = "/";

        /// <summary>
        /// Преобразует экземпляр класса <see cref="SelveRel.Extended.SymbolInfo"/> в экземпляр класса <see cref="Symbol"/> выбранного <see cref="TransformSymbolNameEnum"/>.
        /// </summary>
        /// <param name="si">Экземпляр класса <see cref="SelveRel.Extended.SymbolInfo"/></param>
        /// <param name="transformNameMode">Режим трансформации названия символа.</param>
        /// <returns>Экземпляр класса <see cref="Symbol"/> с измененным названием символа согласно выбранному режиму.</returns>
        public static Symbol ToClientSymbol(this SelveRel.Extended.SymbolInfo si, TransformSymbolNameEnum transformNameMode)
        {
            if (si == null)
            {
                return null;
            }

            Symbol clientSymb = new Symbol()
            {
                DataFeedSymbolName = si.Name,
                MetaSymbolName = SetMetaSymbolName(si.Name, transformNameMode),
                MarginCurrency = si.Currency,
                ProfitCurrency = si.SettlementCurrency,
                ContractSize = (int)si.RoundLot,
                MarginHedge = si.MarginHedge,
                MarginCalcMode = si.MarginCalcMode.ToClientMarginMode(),
                MarginFactor = si.GetMarginFactor(),
            };
            return clientSymb;
        }

        /// <summary>
        /// Метод для трансформации названия символа для последующего использования его для 
        /// матч данных с другим источником данных в зависимости от выбранного режима.
        /// </summary>
        /// <param name="dataFeedSymbolName">Название пары с источника данных.</param>
        /// <param name="transformNameMode">Выбранный режим трансформации</param>
        /// <returns>Измененное название символа (при выборе, например,режима <see cref="TransformSymbolNameEnum.RemoveSlash"/> возвращается название символа в этом режиме. </returns>
        private static string SetMetaSymbolName(string dataFeedSymbolName, TransformSymbolNameEnum transformNameMode)
        {
            switch (transformNameMode)
            {
                case TransformSymbolNameEnum.StayAsIs:
                    return dataFeedSymbolName;

                case TransformSymbolNameEnum.RemoveSlash:
                    {
                        return dataFeedSymbolName.Replace(SplashSeparator, string.Empty);
                    }
                case TransformSymbolNameEnum.AddSlash:
                    {
                        if (dataFeedSymbolName.Contains(SplashSeparator))
                            return dataFeedSymbolName;
                        else
                        {
                            // Assumes the first currency takes three characters, so "XAUUSD"
                            // becomes "XAU/USD". A name shorter than three characters makes Insert
                            // throw ArgumentOutOfRangeException.
                            return dataFeedSymbolName.Insert(3, SplashSeparator);
                        }
                    }
            }
            return dataFeedSymbolName;
        }
       	
		/// <summary>
		/// Codes 2 and 3 map to Limit and codes 4 and 5 map to Stop; every other value, including
		/// negative ones, maps to Market.
		/// </summary>
		public static TradeRecordType OrderTypeToTradeRecordType(this int orderType)
        {
            switch (orderType)
            {
                case 2:
                case 3:
                    return TradeRecordType.Limit;
                case 4:
                case 5:
                    return TradeRecordType.Stop;
                default:
                    return TradeRecordType.Market;

            }
        }

        /// <summary>
        /// Codes 0, 2 and 4 map to Buy; every other value maps to Sell.
        /// </summary>
        internal static TradeRecordSide OrderTypeToTradeRecordSide(this int orderType)
        {
            switch (orderType)
            {
                case 0:
                case 2:
                case 4:
                    return TradeRecordSide.Buy;
                default:
                    return TradeRecordSide.Sell;       
            }
        }
		
        /// <summary>
        /// Maps each listed library mode to the client mode of the same name; any value not listed
        /// becomes Forex.
        /// </summary>
        public static MarginCalculationMode ToClientMarginMode(this SelveRel.Extended.MarginCalcMode mode)
        {
            MarginCalculationMode result = MarginCalculationMode.Forex;
            switch (mode)
            {
                case SelveRel.Extended.MarginCalcMode.CFD:
                    result = MarginCalculationMode.CFD;
                    break;
                case SelveRel.Extended.MarginCalcMode.Forex:
                    result = MarginCalculationMode.Forex;
                    break;
                case SelveRel.Extended.MarginCalcMode.Futures:
                    result = MarginCalculationMode.Futures;
                    break;
                case SelveRel.Extended.MarginCalcMode.CFD_Index:
                    result = MarginCalculationMode.CFD_Index;
                    break;
                case SelveRel.Extended.MarginCalcMode.CFD_Leverage:
                    result = MarginCalculationMode.CFD_Leverage;
                    break;
                default:
                    result = MarginCalculationMode.Forex;
                    break;
            }
            return result;
        }

        /// <summary>
        /// Inverse of ToClientMarginMode, with the same fallback to Forex for values not listed.
        /// </summary>
        public static SelveRel.Extended.MarginCalcMode ToFdkMarginMode(this MarginCalculationMode mode)
        {
            SelveRel.Extended.MarginCalcMode result = SelveRel.Extended.MarginCalcMode.Forex;
            switch (mode)
            {
                case MarginCalculationMode.CFD:
                    result = SelveRel.Extended.MarginCalcMode.CFD;
                    break;
                case MarginCalculationMode.Forex:
                    result = SelveRel.Extended.MarginCalcMode.Forex;
                    break;
                case MarginCalculationMode.Futures:
                    result = SelveRel.Extended.MarginCalcMode.Futures;
                    break;
                case MarginCalculationMode.CFD_Index:
                    result = SelveRel.Extended.MarginCalcMode.CFD_Index;
                    break;
                case MarginCalculationMode.CFD_Leverage:
                    result = SelveRel.Extended.MarginCalcMode.CFD_Leverage;
                    break;
                default:
                    result = SelveRel.Extended.MarginCalcMode.Forex;
                    break;
            }
            return result;
        }

        #endregion Transform FIX connection between library types.

        /// <summary>
        /// Преобразует полное имя символа в сокращенный вариант( е.г EURUSD)
        /// </summary>
        /// <param name="metaSymbolName">Полное имя символа .</param>
        /// <param name="marginCalcMode">Режим расчета маржи</param>
        /// <returns>Сокращенное имя символа.</returns>
        public static string GetCutSymbolNameByMetaSymbolName(this string metaSymbolName, int marginCalcMode)
        {
            if (marginCalcMode == 1 || marginCalcMode == 3)
            {
                return metaSymbolName;
            }
            Match match = Regex.Match(metaSymbolName, _SymbPattern, RegexOptions.IgnoreCase);
            if (!match.Success)
            {
                return metaSymbolName;
            }

            return match.Value;
        }
    }
}

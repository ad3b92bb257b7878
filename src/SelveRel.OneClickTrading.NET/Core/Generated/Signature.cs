/*
 * Holds a single constant string made of semicolon-terminated entries. Entries starting with "$"
 * start a group, and each entry after one pairs a member name with a 32-character hexadecimal
 * token after "@". The string has three groups.
 */
using System;
using System.Runtime.CompilerServices;

namespace SelveRel.OneClickTrading.NET.Core.Generated
{
    #region Signature

    internal static class Signature
    {
        /// <summary>
        /// Every entry, the last one included, ends with ";", so splitting on it gives an empty
        /// final element.
        /// </summary>
        public const string Value = "$Exceptions;MT4Exception@52A1D20BFDC244EEABA87A4C46EAFB2E;$OneClickTrader;GetMessage@15756CE49C16F95EB2FDC0F041808FE4;DispatchMessage@D0610DDD9538BC94D00D0EA597A2227E;OrderSend@884856217799F6D4B09EAF357AF98ADD;CloseAll@EFE0E9EB4935F046D09F4C0CE5237590;CloseProfit@F9E29CB62DE612376E75B621051CB503;CloseLoss@21385CD87C4DDD96BED2CA3BB02232F6;ClosePending@42DD5D0939EDACCCEBFFAFE92306EADF;CloseByVolumePercentage@FC213E28732393F38EE00BAE8A19CFBD;PushLevel2@14EB0406635E08C04F95116ADF4FCE8B;PushMargin@9E8B2F5455DC31C2B7CB4132580B5900;CloseAllBuy@9C1BB514989856C70722A75D9ADB3A64;CloseAllSell@6FC850EBAE3964D26D63C4D0BBA50D0D;$Converter;MetaSymbolInfoFromHandle@88646E7DBD99F23C1915B09C48204A13;MetaOrdersInfoFromHandle@D24970728845822ECF445BE1BB774461;MetaSubscribeOnSymbolFromHandle@24A9960DF5E00375EE6C2490C14DC804;MetaUnsubscribeOnSymbolFromHandle@E95910AD3C6DDF6BB7CBE35C936D7299;";
    }

    #endregion
}

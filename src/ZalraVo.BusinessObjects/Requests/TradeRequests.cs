/*
 * Trade reject reasons and combinable request option bits, e.g. SkipDealing | DoNotCheckMargin is
 * 0x3.
 */
using System;

namespace ZalraVo.BusinessObjects.Requests
{
    public enum TradeRejectReasons
    {
        RejectedByDealer = 1,
    }

    [Flags]
    public enum TradeRequestOptions
    {
        SkipDealing = 0x1,
        DoNotCheckMargin = 0x2,
        ModifyAccountTag = 0x4,
        ModifyOrderTag = 0x8
    }
}

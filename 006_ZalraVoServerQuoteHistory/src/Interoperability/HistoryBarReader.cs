using ZalraVo.BusinessObjects;
using ZalraVo.Common.Business;

namespace ZalraVo.Server.QuoteHistory.Interoperability
{
    public partial class HistoryBarReader
    {
    }
}

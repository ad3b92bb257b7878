using System;
using System.Linq;
using ZalraVo.Common.Business;
using ZalraVo.Common;

namespace ZalraVo.BusinessObjects.Requests
{
    public class MarketHistoryMetadataInfo
    {
        public string Symbol { get; set; }
        public FxPriceType PriceType { get; set; }
        public string Periodicity { get; set; }
        public MarketHistoryGraphTypes GraphType { get; set; }
    }

    /// <summary>
    /// Asks for metadata of one history series; the reply carries a FileId for downloading the data
    /// in chunks.
    /// </summary>
    public class MarketHistoryMetadataRequest : Request
    {
        public MarketHistoryMetadataInfo MetadataInfo { get; set; }

        public override string ToString()
        {
            var b = new BriefToStringBuilder(this);
            // MetadataInfo may be null, in which case only the base description is logged.
            if (MetadataInfo != null)
            {
                b.Append("Symbol", MetadataInfo.Symbol);
                b.Append("PriceType", MetadataInfo.PriceType);
                b.Append("Periodicity", MetadataInfo.Periodicity);
                b.Append("GraphType", MetadataInfo.GraphType);
            }
            return b.GetResult();
        }
    }
    
    /// <summary>
    /// FileId is what a following FileChunkRequest uses to fetch the data.
    /// </summary>
    public class MarketHistoryMetadataReport : Report
    {
        public MarketHistoryMetadataInfo MetadataInfo { get; set; }
        public string FileId { get; set; }
    }

    /// <summary>
    /// Базовый запрос на историю котировок
    /// </summary>
    public class MarketHistoryRequest : Request
    {
        /// <summary>
        /// Код инструмента
        /// </summary>
        public string Symbol { get; set; }
        /// <summary>
        /// Конец временного отрезка для получения истории
        /// </summary>
        public DateTime To { get; set; }
        /// <summary>
        /// Запрашиваемый тип отчета
        /// </summary>
        public HistoryReportType RequstedReportType { get; set; }
    }

    /// <summary>
    /// Запрос и котировкам графика
    /// </summary>
    public class BarGraphRequest : MarketHistoryRequest
    {
        /// <summary>
        /// Тип цены BID/ASK
        /// </summary>
        public FxPriceType PriceType { get; set; }
        /// <summary>
        /// Id типа строк истории в клиентском интерфейсе
        /// </summary>
        public string HistoryPeriodId { get; set; }
        /// <summary>
        /// Количество строк истории, которые надо скачать
        /// </summary>
        public int BarsNo { get; set; }

        /// <summary>
        /// Logs every field, including the inherited Symbol, To and RequstedReportType.
        /// </summary>
        public override string ToString()
        {
            var b = new BriefToStringBuilder(this);
            b.Append("Symbol", Symbol);
            b.Append("To", To);
            b.Append("ReqType", RequstedReportType);
            b.Append("PriceType", PriceType);
            b.Append("Period", HistoryPeriodId);
            b.Append("BarsNo", BarsNo);
            return b.GetResult();
        }
    }

    /// <summary>
    /// Запрос и котировкам графика
    /// </summary>
    public class TickGraphRequest : MarketHistoryRequest
    {
        /// <summary>
        /// Нужно ли передавать полную историю
        /// </summary>
        public bool IncludeLevel2 { get; set; }

        public override string ToString()
        {
            var b = new BriefToStringBuilder(this);
            b.Append("Symbol", Symbol);
            b.Append("To", To);
            b.Append("ReqType", RequstedReportType);
            b.Append("IncludeLevel2", IncludeLevel2);
            return b.GetResult();
        }
    }
}

/*
 * Describes one configured quote feed source as a data contract: id, kind, name, enabled flag and
 * a configuration string. Two static helpers translate between a FeedSourceType kind and an
 * assembly-qualified type name string, one in each direction. Clone produces a separate instance
 * with the same contract values. Members the serializer does not recognise are kept in an
 * ExtensionDataObject so they can be written back out.
 */
using System;
using System.Runtime.Serialization;

namespace ZalraVo.BusinessObjects
{
    [DataContract]
    public class FeedSource : IExtensibleDataObject
    {
        [DataMember]
        public string Id { get; set; }
        [DataMember]
        public FeedSourceType Type { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public bool IsEnabled { get; set; }
        [DataMember]
        public string Configuration { get; set; }

        /// <summary>
        /// Holds unrecognised serialized members for round-tripping; it is not itself a data
        /// member.
        /// </summary>
        [NonSerialized]
        private ExtensionDataObject _theData;

        /// <summary>
        /// Returns the assembly-qualified implementation type name for a kind. A kind outside the
        /// four cases yields the text "&lt;unknown&gt;" rather than an exception.
        /// </summary>
        public static string GetImplementaton(FeedSourceType type)
        {
            switch (type)
            {
                case FeedSourceType.Aggregator:
                    return "ZalraVo.Server.FeedServer.FeedSources.Aggregator.QuotesSource, ZalraVo.Server.FeedServer";
                case FeedSourceType.TradingPlatform:
                    return "ZalraVo.Server.FeedServer.FeedSources.TPFeeder.TPFeederSource, ZalraVo.Server.FeedServer";
                case FeedSourceType.MetaQuotes:
                    return "ZalraVo.Server.FeedServer.FeedSources.MetaQuotesInProc.MetaQuotesSource, ZalraVo.Server.FeedServer";
                case FeedSourceType.Generator:
                    return "ZalraVo.Server.FeedServer.FeedSources.Generator.GeneratorQuotesSource, ZalraVo.Server.FeedServer";
            }
            return "<unknown>";
        }

        /// <summary>
        /// Reverse of GetImplementaton. The string must match one of the four names exactly, case
        /// and spacing included. Anything else throws ArgumentException, including null and the
        /// "&lt;unknown&gt;" text.
        /// </summary>
        public static FeedSourceType GetType(string type)
        {
            switch (type)
            {
                case "ZalraVo.Server.FeedServer.FeedSources.Aggregator.QuotesSource, ZalraVo.Server.FeedServer":
                    return FeedSourceType.Aggregator;
                case "ZalraVo.Server.FeedServer.FeedSources.TPFeeder.TPFeederSource, ZalraVo.Server.FeedServer":
                    return FeedSourceType.TradingPlatform;
                case "ZalraVo.Server.FeedServer.FeedSources.MetaQuotesInProc.MetaQuotesSource, ZalraVo.Server.FeedServer":
                    return FeedSourceType.MetaQuotes;
                case "ZalraVo.Server.FeedServer.FeedSources.Generator.GeneratorQuotesSource, ZalraVo.Server.FeedServer":
                    return FeedSourceType.Generator;
            }
            throw new ArgumentException("Unknown feed source type");
        }

        /// <summary>
        /// Copies the five contract values into a new instance. ExtensionData is not copied, so
        /// unrecognised members kept by the original are absent from the clone.
        /// </summary>
        public FeedSource Clone()
        {
            return new FeedSource
            {
                Id = Id, 
                Type = Type, 
                Name = Name, 
                IsEnabled = IsEnabled,
                Configuration = Configuration
            };
        }

        #region IExtensibleDataObject Members

        public virtual ExtensionDataObject ExtensionData
        {
            get
            {
                return _theData;
            }
            set
            {
                _theData = value;
            }
        }

        #endregion
    }
}

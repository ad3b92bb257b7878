/*
 * Holds the streaming and date filters for fetching ServiceSoft records, and the report type that
 * returns them in chunks. The streaming position starts non-null. Report is the shared base for
 * reports: it carries a task id, a time and a Level, and keeps unknown data members through
 * IExtensibleDataObject.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ZalraVo.BusinessObjects.Requests
{
    [DataContract]
    public class ServiceSoftGetRequest : ManagerRequest
    {
        [DataMember]
        public StreamingInfo Streaming { get; set; }

        [DataMember]
        public DateTime? fromDate { get; set; }

        [DataMember]
        public DateTime? toDate { get; set; }

        /// <summary>
        /// Streaming is created here, so a new request never carries a null streaming position.
        /// </summary>
        public ServiceSoftGetRequest()
        {
            this.Streaming = new StreamingInfo();
        }
    }

    /// <summary>
    /// A base shared by every report. It repeats Request's Level field and its extension-data
    /// handling, but does not inherit from Request.
    /// </summary>
    [DataContract]
    public abstract class Report : IExtensibleDataObject
    {
        [DataMember]
        public string ExecutionTaskId
        {
            get;
            set;
        }

        [DataMember]
        public DateTime ExeutionTime
        {
            get;
            set;
        }

        [DataMember]
        public ZalraVo.BusinessObjects.Messaging.TradeMessageLevels Level
        {
            get;
            set;
        }

        #region IExtensibleDataObject Members

        /// <summary>
        /// Excluded from serialization. The serializer fills and reads this value through
        /// ExtensionData instead.
        /// </summary>
        [NonSerialized]
        private ExtensionDataObject theData;

        public virtual ExtensionDataObject ExtensionData
        {
            get { return theData; }
            set { theData = value; }
        }

        #endregion
    }

    /// <summary>
    /// One chunk of ServiceSoft records. IsEndOfStream marks the last chunk of the stream.
    /// </summary>
    [DataContract]
    public class ServiceSoftGetReport : Report
    {
        [DataMember]
        public List<ServiceSoft> Reports { get; set; }

        [DataMember]
        public bool IsEndOfStream { get; set; }
    }
}

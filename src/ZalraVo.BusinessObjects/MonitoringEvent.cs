/*
 * Defines two data contracts for monitoring. MonitoringEvent holds one event: its id, source
 * machine and module, component, timestamp, a free-text severity and a description.
 * MonitoringState holds the XML content reported for a machine and module, with two timestamps.
 * Both keep unknown incoming members in ExtensionData so they survive a round trip.
 */
using System;
using System.Runtime.Serialization;

namespace ZalraVo.BusinessObjects
{
    [DataContract]
    public class MonitoringEvent : IExtensibleDataObject
    {
        #region IExtensibleDataObject

        [NonSerialized]
        private ExtensionDataObject theData;

        public virtual ExtensionDataObject ExtensionData
        {
          get{return theData;}
          set{ theData = value; }
        }

        #endregion

        [DataMember]
        public Int64 Id { get; set; }

        [DataMember]
        public String MachineName { get; set; }
        
        [DataMember]
        public String ModuleName { get; set; }

        [DataMember]
        public DateTime Timestamp { get; set; }

        [DataMember]
        public String ComponentName { get; set; }

        [DataMember]
        public String Severity { get; set; }

        [DataMember]
        public String Description { get; set; }

        /// <summary>
        /// Not a DataMember, so it never travels in a message. DataContractSerializer does not run
        /// constructors or initialisers, so this reads false on a deserialized event.
        /// </summary>
        public bool IsNew { get; set; }
    }

    [DataContract]
    public class MonitoringState : IExtensibleDataObject
    {
        #region IExtensibleDataObject

        [NonSerialized]
        private ExtensionDataObject theData;

        public virtual ExtensionDataObject ExtensionData
        {
          get{return theData;}
          set{ theData = value; }
        }

        #endregion

        [DataMember]
        public String MachineName { get; set; }

        [DataMember]
        public String ModuleName { get; set; }

        [DataMember]
        public DateTime TimestampNow { get; set; }

        [DataMember]
        public DateTime TimestampUpdated { get; set; }

        [DataMember]
        public String XmlContent { get; set; }
    }
}

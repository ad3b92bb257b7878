/*
 * Carries the search criteria for journal requests: account, manager, order id, search text, date
 * range and streaming position. It also builds a short text form for logging. ToString calls the
 * virtual ToStringInternal, so a subclass can add its own fields by calling the base builder and
 * appending to it.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using ZalraVo.Common;

namespace ZalraVo.BusinessObjects.Requests
{
    [DataContract]
    public class JournalRequestBase : AccountScopeRequest
    {
        /// <summary>
        /// Streaming starts non-null, so ToStringInternal includes the streaming fields unless a
        /// caller sets Streaming to null.
        /// </summary>
        public JournalRequestBase()
        {
            this.Streaming = new StreamingInfo();
        }

        [DataMember]
        public int? Account { get; set; }

        [DataMember]
        public int? Manager { get; set; }

        [DataMember]
        public long? OrderId { get; set; }

        [DataMember]
        public string TextToSearch { get; set; }

        [DataMember]
        public DateTime? fromDate { get; set; }

        [DataMember]
        public DateTime? toDate { get; set; }

        [DataMember]
        public StreamingInfo Streaming { get; set; }

        /// <summary>
        /// Values that are null are skipped through AppendNotNull. Direction is appended
        /// unconditionally because it goes through Append. Streaming itself is checked first
        /// because it can be set to null after construction.
        /// </summary>
        protected virtual BriefToStringBuilder ToStringInternal()
        {
            var body = new BriefToStringBuilder(this);
            body.AppendNotNull("Account", Account);
            body.AppendNotNull("Manager", Manager);
            body.AppendNotNull("OrderId", OrderId);
            body.AppendNotNull("TextToSearch", TextToSearch);
            body.AppendNotNull("fromDate", fromDate);
            body.AppendNotNull("toDate", toDate);
            if (Streaming != null)
            {
                body.AppendNotNull("Streaming.BufSize", Streaming.BufSize);
                body.Append("Streaming.Direction", Streaming.Direction);
                body.AppendNotNull("Streaming.PosId", Streaming.PosId);
            }

            return body;
        }

        public override string ToString()
        {
            return this.ToStringInternal().GetResult();
        }
    }
}

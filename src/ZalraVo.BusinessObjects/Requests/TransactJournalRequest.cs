/*
 * Adds type and state filter lists to the journal request. It extends the base text form with
 * those lists when they are present.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using ZalraVo.Common;

namespace ZalraVo.BusinessObjects.Requests
{
    [DataContract]
    public class TransactJournalRequest : JournalRequestBase
    {
        [DataMember]
        public List<JournalTransactionTypes> TransactionTypeFilter { get; set; }

        [DataMember]
        public List<JournalTransactionStates> TransactionStateFilter { get; set; }

        /// <summary>
        /// Calls the base builder first, so the filter lists are added after the shared fields. A
        /// null list is skipped, while an empty list is still appended.
        /// </summary>
        protected override BriefToStringBuilder ToStringInternal()
        {
            BriefToStringBuilder body = base.ToStringInternal();
            if (TransactionTypeFilter != null)
                body.Append("TransactionTypeFilter", TransactionTypeFilter.Select(t => t.ToString()));
            if (TransactionStateFilter != null)
                body.Append("TransactionStateFilter", TransactionStateFilter.Select(t => t.ToString()));

            return body;
        }
    }
}

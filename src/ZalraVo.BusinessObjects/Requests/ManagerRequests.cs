/*
 * Holds the request and report contracts a manager uses to create and change groups,
 * group-security settings and manager security rights, to read the journal, and to list orders and
 * symbols. Each create or modify request carries a ConfigVersion with its payload and offers a
 * static Create factory that fills the object from parameters in one call. Modify requests use
 * nullable fields where new requests use plain values, so only a modify request can leave a
 * setting unset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using ZalraVo.Common;

namespace ZalraVo.BusinessObjects.Requests
{
    #region Manager/Group
    [DataContract]
    public class GroupModifyRequest : ManagerRequest
    {
        /// <summary>
        /// The same field appears on each create and modify request in this file.
        /// </summary>
        [DataMember]
        public int ConfigVersion { get; set; }
        [DataMember]
        public string GroupName { get; set; }

        [DataMember]
        public string NewGroupName { get; set; }

        /// <summary>
        /// The three level fields are nullable here, unlike in GroupNewRequest, so null is a value
        /// distinct from every number and a caller can leave any of them unset.
        /// </summary>
        [DataMember]
        public int? MarginCallLevel { get; set; }

        [DataMember]
        public int? StopOutLevel { get; set; }

        [DataMember]
        public int? MarginLevelType { get; set; }

        /// <summary>
        /// Parameters share the property names. Inside the object initializer, the left side of
        /// each assignment binds to the new object's property and the right side binds to the
        /// parameter, so ConfigVersion = ConfigVersion copies the argument into the request. Nulls
        /// pass through unchanged.
        /// </summary>
        public static GroupModifyRequest Create(int ConfigVersion, string GroupName, string NewGroupName, int? MarginCallLevel, int? StopOutLevel, int? MarginLevelType)
        {
            return new GroupModifyRequest
            {
                ConfigVersion = ConfigVersion,
                GroupName = GroupName,
                NewGroupName = NewGroupName,
                MarginCallLevel = MarginCallLevel,
                StopOutLevel = StopOutLevel,
                MarginLevelType = MarginLevelType
            };
        }
    }

    [DataContract]
    public class GroupNewRequest : ManagerRequest
    {
        [DataMember]
        public int ConfigVersion { get; set; }
        
        [DataMember]
        public string GroupName { get; set; }

        /// <summary>
        /// These are plain ints, so a new group always carries a value for each level, and that
        /// value is 0 when the caller never sets it.
        /// </summary>
        [DataMember]
        public int MarginCallLevel { get; set; }

        [DataMember]
        public int StopOutLevel { get; set; }

        [DataMember]
        public int MarginLevelType { get; set; }

        /// <summary>
        /// Fills each of the five fields declared on this class from its parameter, with nothing
        /// defaulted.
        /// </summary>
        public static GroupNewRequest Create(int ConfigVersion, string GroupName, int MarginCallLevel, int StopOutLevel, int MarginLevelType)
        {
            return new GroupNewRequest()
            {
                ConfigVersion = ConfigVersion,
                GroupName = GroupName,
                MarginCallLevel = MarginCallLevel,
                StopOutLevel = StopOutLevel,
                MarginLevelType = MarginLevelType
            };
        }
    }
    #endregion

    #region Manager/GroupSecurity
    [DataContract]
    public class GroupSecurityModifyRequest : ManagerRequest
    {
        [DataMember]
        public int ConfigVersion { get; set; }
        
        /// <summary>
        /// The entry is identified by a string id, whereas GroupSecurityNewRequest names its group
        /// and security directly.
        /// </summary>
        [DataMember]
        public string GroupSecurityId { get; set; }

        [DataMember]
        public string NewGroup { get; set; }

        [DataMember]
        public string NewSecurity { get; set; }

        [DataMember]
        public ExecutionModes? Execution { get; set; }

        [DataMember]
        public bool? Enabled { get; set; }

        [DataMember]
        public bool? AllowTrade { get; set; }

        [DataMember]
        public decimal? MinTradeAmount { get; set; }

        [DataMember]
        public decimal? MaxTradeAmount { get; set; }

        [DataMember]
        public decimal? TradeAmountStep { get; set; }

        [DataMember]
        public float? CommissionValue { get; set; }

        [DataMember]
        public CommissionValueType? CommissionValueType { get; set; }
        

        [DataMember]
        public CommissionChargeType? CommissionChargeType { get; set; }

        [DataMember]
        public float? AgentCommissionValue { get; set; }

        [DataMember]
        public CommissionValueType? AgentCommissionValueType { get; set; }


        [DataMember]
        public CommissionChargeType? AgentCommissionChargeType { get; set; }

        [DataMember]
        public bool? NormalizeSymbolNames { get; set; }


        /// <summary>
        /// Sets only the listed fields. The six commission and agent-commission fields are not
        /// parameters and remain null on the returned object, so a caller has to assign them
        /// afterwards if they should travel with the request.
        /// </summary>
        public static GroupSecurityModifyRequest Create(int ConfigVersion, string GroupSecurityId, string NewGroup, string NewSecurity, ExecutionModes? Execution, bool? Enabled, bool? AllowTrade, decimal? MinTradeAmount, decimal? MaxTradeAmount, decimal? TradeAmountStep, bool? NormalizeSymbolNames)
        {
            return new GroupSecurityModifyRequest()
            {
                ConfigVersion = ConfigVersion,
                GroupSecurityId = GroupSecurityId,
                NewGroup = NewGroup,
                NewSecurity = NewSecurity,
                Execution = Execution,
                Enabled = Enabled,
                AllowTrade = AllowTrade,
                MinTradeAmount = MinTradeAmount,
                MaxTradeAmount = MaxTradeAmount,
                TradeAmountStep = TradeAmountStep,
                NormalizeSymbolNames = NormalizeSymbolNames
            };
        }
    }

    [DataContract]
    public class GroupSecurityNewRequest : ManagerRequest
    {
        [DataMember]
        public int ConfigVersion { get; set; }
        
        [DataMember]
        public string Group { get; set; }

        [DataMember]
        public string Security { get; set; }

        [DataMember]
        public ExecutionModes Execution { get; set; }

        [DataMember]
        public bool Enabled { get; set; }

        [DataMember]
        public bool AllowTrade { get; set; }

        [DataMember]
        public decimal MinTradeAmount { get; set; }

        [DataMember]
        public decimal MaxTradeAmount { get; set; }

        [DataMember]
        public decimal TradeAmountStep { get; set; }

        [DataMember]
        public float CommissionValue { get; set; }

        [DataMember]
        public CommissionValueType CommissionValueType { get; set; }

        [DataMember]
        public CommissionChargeType CommissionChargeType { get; set; }

        [DataMember]
        public float AgentCommissionValue { get; set; }

        [DataMember]
        public CommissionValueType AgentCommissionValueType { get; set; }

        [DataMember]
        public CommissionChargeType AgentCommissionChargeType { get; set; }

        [DataMember]
        public bool NormalizeSymbolNames { get; set; }


        /// <summary>
        /// As with the modify factory, the commission fields are not parameters. Here they are
        /// non-nullable, so the numeric values stay at 0 and the type fields stay at enum value 0
        /// unless they are set afterwards.
        /// </summary>
        public static GroupSecurityNewRequest Create(int ConfigVersion, string Group, string Security, ExecutionModes Execution, bool Enabled, bool AllowTrade, decimal MinTradeAmount, decimal MaxTradeAmount, decimal TradeAmountStep, bool NormalizeSymbolNames)
        {
            return new GroupSecurityNewRequest()
            {
                ConfigVersion = ConfigVersion,
                Group = Group,
                Security = Security,
                Execution = Execution,
                Enabled = Enabled,
                AllowTrade = AllowTrade,
                MinTradeAmount = MinTradeAmount,
                MaxTradeAmount = MaxTradeAmount,
                TradeAmountStep = TradeAmountStep,
                NormalizeSymbolNames = NormalizeSymbolNames
            };
        }
    }
    #endregion

    #region Manager/Journal
    [DataContract]
    public class JournalRequest : JournalRequestBase
    {

        [DataMember]
        public List<JournalEntrySeverities> SeverityFilter { get; set; }

        [DataMember]
        public List<ModuleTypes> ModuleTypeFilter { get; set; }

        [DataMember]
        public string ModuleNameSearch { get; set; }

        /// <summary>
        /// Builds on the builder returned by the base class rather than starting a new one, so
        /// whatever JournalRequestBase appends stays in the text and this override only adds to it.
        /// Each severity is printed by its enum name. ModuleTypeFilter and ModuleNameSearch are not
        /// added.
        /// </summary>
        protected override ZalraVo.Common.BriefToStringBuilder ToStringInternal()
        {
            var b = base.ToStringInternal();
            // SeverityFilter is optional, so it is only appended when set.
            if (SeverityFilter != null)
                b.Append("SeverityFilter", SeverityFilter.Select(s => s.ToString()));
            return b;
        }
    }

    [DataContract]
    public class JournalRequestByTransaction : AccountScopeRequest
    {
        /// <summary>
        /// Asks for the journal of one transaction by its Guid, within the account scope of the
        /// base request.
        /// </summary>
        [DataMember]
        public Guid TransactionId { get; set; }
    }

    [DataContract]
    public class JournalReport : AccountSnapshotReport
    {
        /// <summary>
        /// The report holds both a list of entries and a single Transaction as separate data
        /// members, and each can be set independently of the other.
        /// </summary>
        [DataMember]
        public List<JournalEntry> JournalEntries { get; set; }

        [DataMember]
        public bool IsEndOfStream { get; set; }

        [DataMember]
        public TransactJournalEntry Transaction { get; set; }
    }
    #endregion

    #region Manager/ListOrders

    [DataContract]
    public class ListOrdersRequest : AccountScopeRequest
    {
        [DataMember]
        public string RequestClientId { get; set; }


        /// <summary>
        /// The header text is fixed and does not depend on the request's contents, unlike
        /// OpenOrderRequest, which builds its header from the order.
        /// </summary>
        public override string JournalTrHeader
        {
            get { return "ListOrdersRequest"; }
        }

        public override JournalTransactionTypes JournalTrType
        {
            get { return JournalTransactionTypes.ListOrders; }
        }

        /// <summary>
        /// Only RequestClientId appears in the text, under the short label ClReqId; the account
        /// scope fields of the base class are not appended here.
        /// </summary>
        public override string ToString()
        {
            var b = new BriefToStringBuilder(this);
            b.Append("ClReqId", RequestClientId);
            return b.GetResult();
        }
    }

    [DataContract]
    public class OrdersListReport : Report
    {
        [DataMember]
        public List<Order> Orders { get; set; }
    }
    #endregion

    #region Manager/ListSymbols
    [DataContract]
    public class ListSymbolsRequest : Request
    {

        [DataMember]
        public string RequestClientId { get; set; }

        /// <summary>
        /// Uses the same ClReqId format as ListOrdersRequest.
        /// </summary>
        public override string ToString()
        {
            var b = new BriefToStringBuilder(this);
            b.Append("ClReqId", RequestClientId);
            return b.GetResult();
        }

    }

    [DataContract]
    public class SymbolListReport : Report
    {
        [DataMember]
        public List<GroupSymbolInfo> Symbols { get; set; }
        

        /// <summary>
        /// This field has the same name as the one ListSymbolsRequest sends, but here it is a field
        /// of the report.
        /// </summary>
        [DataMember]
        public string RequestClientId { get; set; }
    }
    #endregion

    #region Manager/Securities

    [DataContract]
    public class ManagerSecuritiesModifyRequest : ManagerRequest
    {
        [DataMember]
        public int ConfigVersion { get; set; }

        /// <summary>
        /// The modify request addresses an existing entry by string id, while
        /// ManagerSecuritiesNewRequest names the owning manager by a short ManagerId instead.
        /// </summary>
        [DataMember]
        public string ManagerSecuritiesId { get; set; }

        /// <summary>
        /// All securities for this entry travel as one string, not as a list.
        /// </summary>
        [DataMember]
        public string Securities { get; set; }

        [DataMember]
        public ManagerRightsSecurity Rights { get; set; }


        /// <summary>
        /// Copies its four parameters straight onto the new request with no checks, so a null
        /// Rights or Securities passes through as null.
        /// </summary>
        public static ManagerSecuritiesModifyRequest Create(int ConfigVersion, string ManagerSecuritiesId, string Securities, ManagerRightsSecurity Rights)
        {
            return new ManagerSecuritiesModifyRequest()
            {
                ConfigVersion = ConfigVersion,
                ManagerSecuritiesId = ManagerSecuritiesId,
                Securities = Securities,
                Rights = Rights
            };
        }
    }

    [DataContract]
    public class ManagerSecuritiesNewRequest : ManagerRequest
    {
        [DataMember]
        public int ConfigVersion { get; set; }

        [DataMember]
        public short ManagerId { get; set; }

        [DataMember]
        public string Securities { get; set; }

        [DataMember]
        public ManagerRightsSecurity Rights { get; set; }


        /// <summary>
        /// Has the same shape as the modify factory, with ManagerId in place of the entry id.
        /// </summary>
        public static ManagerSecuritiesNewRequest Create(int ConfigVersion, short ManagerId, string Securities, ManagerRightsSecurity Rights)
        {
            return new ManagerSecuritiesNewRequest()
            {
                ConfigVersion = ConfigVersion,
                ManagerId = ManagerId,
                Securities = Securities,
                Rights = Rights
            };
        }
    }


    #endregion
}

/*
 * Settings for one security within a group. They cover the execution mode, whether the security is
 * enabled and tradable, the limits and step for trade amounts, and two sets of commission value,
 * value type and charge type: one plain set and one for agents. Clone copies every data member
 * into a new instance. All of these members are value types or strings, so the copy shares nothing
 * mutable with its source. ExtensionData is left out of the copy.
 */
using System;
using System.Runtime.Serialization;

namespace ZalraVo.BusinessObjects
{
    [DataContract]
    public class GroupSecurity : IExtensibleDataObject
    {
        /// <summary>
        /// Filled by the data contract serializer through ExtensionData, so unknown incoming
        /// members survive a round trip.
        /// </summary>
        [NonSerialized]
        private ExtensionDataObject theData;

        [DataMember]
        public System.Guid Id { get; set; }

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

        /// <summary>
        /// The amount limits and the step are decimal, while the commission values below are float.
        /// </summary>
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

        /// <summary>
        /// The three Agent members mirror the three commission members above and use the same
        /// types.
        /// </summary>
        [DataMember]
        public float AgentCommissionValue { get; set; }

        [DataMember]
        public CommissionValueType AgentCommissionValueType { get; set; }

        [DataMember]
        public CommissionChargeType AgentCommissionChargeType { get; set; }

        [DataMember]
        public bool NormalizeSymbolNames { get; set; }

        /// <summary>
        /// Any data member added to this class must also be added here, or clones will carry its
        /// default value.
        /// </summary>
        public GroupSecurity Clone()
        {
            return new GroupSecurity()
            {
                Id = this.Id,
                Group = this.Group,
                Security = this.Security,
                Execution = this.Execution,
                Enabled = this.Enabled,
                AllowTrade = this.AllowTrade,
                MinTradeAmount = this.MinTradeAmount,
                MaxTradeAmount = this.MaxTradeAmount,
                TradeAmountStep = this.TradeAmountStep,
                CommissionValue = this.CommissionValue,
                CommissionValueType = this.CommissionValueType,
                CommissionChargeType = this.CommissionChargeType,
                AgentCommissionValue = this.AgentCommissionValue,
                AgentCommissionValueType = this.AgentCommissionValueType,
                AgentCommissionChargeType = this.AgentCommissionChargeType,
                NormalizeSymbolNames = this.NormalizeSymbolNames
            };
        }

        public virtual ExtensionDataObject ExtensionData
        {
            get
            {
                return this.theData;
            }
            set
            {
                this.theData = value;
            }
        }
    }
}

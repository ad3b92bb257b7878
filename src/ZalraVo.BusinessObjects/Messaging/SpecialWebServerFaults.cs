/*
 * Defines fault types, each a ServerFault subclass whose parameterless constructor fixes one
 * FaultCodes value, so a receiver can tell faults apart by type or by code. None declares data
 * members of its own, and whatever they carry is set through the ServerFault base constructors.
 * Two types also accept a caller message next to their fixed code.
 */
using System.Runtime.Serialization;
using ZalraVo.Common.Business;

namespace ZalraVo.BusinessObjects.Messaging
{
    /// <summary>
    /// Ордер отвергнут дилером
    /// </summary>
    [DataContract]
    public class DealerRejectFault : ServerFault
    {
        /// <summary>
        /// Unlike the other faults here, this one always passes a fixed message text together with
        /// its code, so every instance reads the same.
        /// </summary>
        public DealerRejectFault()
            : base(FaultCodes.DealerReject, "Rejected By Dealer")
        {
        }
    }

    /// <summary>
    /// У менеджера недостаточно прав кдля выполнения операции
    /// </summary>
    [DataContract]
    public class ManagerNotEnougRightsFault : ServerFault
    {
        public ManagerNotEnougRightsFault()
            : base(FaultCodes.ManagerNotEnougRights)
        {

        }
    }

    /// <summary>
    /// Adds nothing beyond its code, so the class name and FaultCodes.ManagerSessionNotFound are
    /// all that set it apart from the other manager-session faults.
    /// </summary>
    [DataContract]
    public class ManagerSessionNotFoundFault : ServerFault
    {
        public ManagerSessionNotFoundFault()
            : base(FaultCodes.ManagerSessionNotFound)
        {

        }
    }

    /// <summary>
    /// Сессия менеджера не подключена
    /// </summary>
    [DataContract]
    public class ManagerSessionNotConnectedFault : ServerFault
    {
        public ManagerSessionNotConnectedFault()
            : base(FaultCodes.ManagerSessionNotConnected)
        {

        }
    }

    /// <summary>
    /// Сессия менеджера отключена
    /// </summary>
    [DataContract]
    public class ManagerSessionDisconnectedFault : ServerFault
    {
        public ManagerSessionDisconnectedFault()
            : base(FaultCodes.ManagerSessionDisconnected)
        {

        }
    }

    /// <summary>
    /// Sets the PumpingNotEnabled code with no message; the dealing fault below has the same shape.
    /// </summary>
    [DataContract]
    public class PumpingNotEnabledFault : ServerFault
    {
        public PumpingNotEnabledFault()
            : base(FaultCodes.PumpingNotEnabled)
        {

        }
    }

    [DataContract]
    public class DealingNotEnabledFault : ServerFault
    {
        public DealingNotEnabledFault()
            : base(FaultCodes.DealingNotEnabled)
        {

        }
    }

    [DataContract]
    public class ServerTooBusyFault : ServerFault
    {
        public ServerTooBusyFault()
            : base(FaultCodes.ServerTooBusy)
        {
        }

        /// <summary>
        /// Passes the caller's text as the message and keeps the ServerTooBusy code; the
        /// parameterless overload supplies only the code.
        /// </summary>
        public ServerTooBusyFault(string msg)
            : base(FaultCodes.ServerTooBusy, msg)
        {
        }
    }

    [DataContract]
    public class InvalidDealerResponseFault : ServerFault
    {
        public InvalidDealerResponseFault()
            : base(FaultCodes.InvalidDealerResponse)
        {

        }

        /// <summary>
        /// Follows the same pattern as ServerTooBusyFault: the message varies per call and the
        /// InvalidDealerResponse code does not.
        /// </summary>
        public InvalidDealerResponseFault(string msg)
            : base(FaultCodes.InvalidDealerResponse, msg)
        {

        }
    }


    [DataContract]
    public class ConfigVersionConflictFault : ServerFault
    {
        public ConfigVersionConflictFault()
            : base(FaultCodes.ConfigVersionConflict)
        {
        }
    }

    [DataContract]
    public class DuplicateEntityFault : ServerFault
    {
        public DuplicateEntityFault()
            : base(FaultCodes.DuplicateEntityFault)
        {
        }
    }

    [DataContract]
    public class ConfigurationSaveFault : ServerFault
    {
        public ConfigurationSaveFault()
            : base(FaultCodes.ConfigurationSaveFault)
        {
        }
    }

    [DataContract]
    public class ManagerNotFoundFault : ServerFault
    {
        /// <summary>
        /// The three not-found faults from here on differ only in the code they pass, one each for
        /// a manager, a manager group and a manager security.
        /// </summary>
        public ManagerNotFoundFault()
            : base(FaultCodes.ManagerNotFound)
        {
        }
    }

    [DataContract]
    public class ManagerGroupNotFoundFault : ServerFault
    {
        public ManagerGroupNotFoundFault()
            : base(FaultCodes.ManagerGroupNotFound)
        {
        }
    }

    [DataContract]
    public class ManagerSecurityNotFoundFault : ServerFault
    {
        public ManagerSecurityNotFoundFault()
            : base(FaultCodes.ManagerSecurityNotFound)
        {
        }
    }
}

/*
 * Defines the server fault types that cross the wire as data contracts, all derived from
 * ServerFault. Each subclass passes one fixed FaultCodes value to a ServerFault constructor, so a
 * fault's type and its Code agree. InvalidMessageFault, TimeoutFault and the parameterless
 * InvalidRequestFault set no code and keep the enum default. The two-argument ServerFault
 * constructor runs the code-only one first and then assigns Message. Code is the only member
 * marked DataMember here, and ToString turns code name, code number and message into one line of
 * text.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;
using ZalraVo.Common;

namespace ZalraVo.BusinessObjects.Messaging
{
    /// <summary>
    /// Base of all server faults; Code lets a client branch on the error without knowing the
    /// subtype.
    /// </summary>
    [DataContract]
    public class ServerFault : Fault
    {
        /// <summary>
        /// Chains to the code-only constructor, then adds the message.
        /// </summary>
        public ServerFault(FaultCodes code, string message) : this (code)
        {
            // Message comes from the Fault base, not from this class. A null message is stored as
            // given, and ToString then prints nothing after the code, e.g. "[Fault] LoginFailed(5)
            // " with a trailing space.
            Message = message;
        }

        /// <summary>
        /// Every subclass constructor that passes a code ends up here, either directly or through
        /// the two-argument overload, so Message is left untouched unless that overload sets it.
        /// </summary>
        public ServerFault(FaultCodes code)
        {
            Code = code;
        }

        /// <summary>
        /// Leaves Code at the enum default; needed for deserialization.
        /// </summary>
        public ServerFault()
        {
        }

        /// <summary>
        /// If Code holds a number with no named member, the enum prints as that number, so both
        /// parts match, e.g. "[Fault] 42(42) text".
        /// </summary>
        public override string ToString()
        {
            // For example, "[Fault] LoginFailed(5) bad password" prints both the name and the
            // number of the code.
            return "[Fault] " + Code + "(" + (int)Code + ") " + Message;
        }

        /// <summary>
        /// The setter is public, so a fixed-code subtype's Code is set only at construction and any
        /// caller can change it afterwards.
        /// </summary>
        [DataMember]
        public FaultCodes Code { get; set; }
    }

    /// <summary>
    /// The message is optional; Code is always InternalServerError.
    /// </summary>
    [DataContract]
    public class InternalServerError : ServerFault
    {
        /// <summary>
        /// Message stays unset here, so ToString shows nothing after the code.
        /// </summary>
        public InternalServerError()
            : base(FaultCodes.InternalServerError)
        {
        }

        /// <summary>
        /// Use this overload to carry detail text; the code is still fixed.
        /// </summary>
        public InternalServerError(string msg)
            : base(FaultCodes.InternalServerError, msg)
        {
        }
    }

    /// <summary>
    /// The class name and its code are spelled differently (UnknowMessage vs UnknownMessage), so a
    /// text search for one will not find the other.
    /// </summary>
    [DataContract]
    public class UnknowMessageFault : ServerFault
    {
        public UnknowMessageFault()
            : base(FaultCodes.UnknownMessage)
        {
        }
    }

    [DataContract]
    public class LoginFailedFault : ServerFault
    {
        public LoginFailedFault()
            : base(FaultCodes.LoginFailed)
        {
        }
    }

    [DataContract]
    public class FeatureOffOrNotSupportedFault : ServerFault
    {
        public FeatureOffOrNotSupportedFault()
            : base(FaultCodes.FeatureOffOrNotSupported)
        {
        }
    }

    [DataContract]
    public class InvalidServerConfigurationFault : ServerFault
    {
        public InvalidServerConfigurationFault()
            : base(FaultCodes.InvalidServerConfiguration)
        {
        }
    }

    [DataContract]
    public class OperationFault : ServerFault
    {
        public OperationFault()
            : base(FaultCodes.OperationFault)
        {
        }
    }

    [DataContract]
    public class ConversionNotFoundFault : ServerFault
    {
        public ConversionNotFoundFault()
            : base(FaultCodes.ConversionNotFound)
        {
        }
    }

    [DataContract]
    public class CurrencyNotFoundFault : ServerFault
    {
        /// <summary>
        /// The code member is spelled CurencyNotFound, unlike the class name, and must be
        /// referenced with that spelling.
        /// </summary>
        public CurrencyNotFoundFault()
            : base(FaultCodes.CurencyNotFound)
        {
        }
    }

    [DataContract]
    public class SymbolNotFoundFault : ServerFault
    {
        public SymbolNotFoundFault()
            : base(FaultCodes.SymbolNotFound)
        {
        }
    }

    [DataContract]
    public class SecurityNotFoundFault : ServerFault
    {
        public SecurityNotFoundFault()
            : base(FaultCodes.SecurityNotFound)
        {
        }
    }

    [DataContract]
    public class OffQuotesFault : ServerFault
    {
        public OffQuotesFault()
            : base(FaultCodes.OffQuotes)
        {
        }
    }

    [DataContract]
    public class TradeNotAllowedFault : ServerFault
    {
        public TradeNotAllowedFault()
            : base(FaultCodes.TradeNotAllowed)
        {
        }
    }

    /// <summary>
    /// Unlike most faults it has no fixed code, so the caller supplies one.
    /// </summary>
    [DataContract]
    public class InvalidRequestFault : ServerFault
    {
        /// <summary>
        /// This constructor leaves Code at its default value.
        /// </summary>
        public InvalidRequestFault()
        {
        }
        /// <summary>
        /// Note the order of the arguments: the message comes first here, while the base takes the
        /// code first.
        /// </summary>
        public InvalidRequestFault(string message, FaultCodes code) : base(code, message)
        {

        }
    }

    [DataContract]
    public class OperationTimeoutFault : ServerFault
    {
        /// <summary>
        /// This is the timeout type that sets FaultCodes.Timeout; TimeoutFault further down sets no
        /// code.
        /// </summary>
        public OperationTimeoutFault()
            : base(FaultCodes.Timeout)
        {
        }
    }

    [DataContract]
    public class AccountNotFoundFault : ServerFault
    {
        public AccountNotFoundFault()
            : base(FaultCodes.AccountNotFound)
        {
        }
    }

    [DataContract]
    public class AccountNotModifiedFault : ServerFault
    {
        public AccountNotModifiedFault()
            : base(FaultCodes.AccountNotModified)
        {
        }
    }

    /// <summary>
    /// LoginNotFound is a different code from LoginFailed above, so a client can tell a missing
    /// login from a failed login attempt.
    /// </summary>
    [DataContract]
    public class LoginNotFoundFault : ServerFault
    {
        public LoginNotFoundFault()
            : base(FaultCodes.LoginNotFound)
        {
        }
    }

    [DataContract]
    public class LoginNotModifiedFault : ServerFault
    {
        public LoginNotModifiedFault()
            : base(FaultCodes.LoginNotModified)
        {
        }
    }

    /// <summary>
    /// Sets no code, so Code keeps its default.
    /// </summary>
    [DataContract]
    public class InvalidMessageFault : ServerFault
    {
        /// <summary>
        /// Carries the same Code as TimeoutFault and the parameterless InvalidRequestFault, because
        /// all three keep the default, so only the type distinguishes them.
        /// </summary>
        public InvalidMessageFault()
        {
        }
    }

    [DataContract]
    public class AccountTypeMismatchFault : ServerFault
    {
        public AccountTypeMismatchFault()
            : base(FaultCodes.AccountTypeMismatch)
        {
        }
    }

    /// <summary>
    /// Sets no code, so Code keeps its default.
    /// </summary>
    [DataContract]
    public class TimeoutFault : ServerFault
    {
        /// <summary>
        /// Code alone does not mark this as a timeout; a client that branches on Code must use
        /// OperationTimeoutFault to see FaultCodes.Timeout.
        /// </summary>
        public TimeoutFault()
        {
        }
    }

    [DataContract]
    public class OrderNotFoundFault : ServerFault
    {
        public OrderNotFoundFault()
            : base(FaultCodes.OrderNotFound)
        {
        }
    }

    [DataContract]
    public class GroupNotFoundFault : ServerFault
    {
        public GroupNotFoundFault()
            : base(FaultCodes.GroupNotFound)
        {
        }
    }

    [DataContract]
    public class GroupSaveFault : ServerFault
    {
        public GroupSaveFault()
            : base(FaultCodes.GroupSaveFault)
        {
        }
    }

    [DataContract]
    public class LoginSaveFault : ServerFault
    {
        public LoginSaveFault()
            : base(FaultCodes.LoginSaveFault)
        {
        }
    }

    [DataContract]
    public class TradeSessionIsClosedFault : ServerFault
    {
        public TradeSessionIsClosedFault()
            : base(FaultCodes.TradeSessionIsClosed)
        {
        }
    }

    /// <summary>
    /// Like the other fixed-code faults, it takes no message, so ToString prints only the code name
    /// and number.
    /// </summary>
    [DataContract]
    public class NotEnoughMoneyFault : ServerFault
    {
        public NotEnoughMoneyFault()
            : base(FaultCodes.NotEnoughMoney)
        {
        }
    }

    /// <summary>
    /// The open, modification, activation, cancel and close order faults each set their own code,
    /// so Code alone tells which order step failed.
    /// </summary>
    [DataContract]
    public class OrderOpenFault : ServerFault
    {
        public OrderOpenFault()
            : base(FaultCodes.OrderOpenFault)
        {
        }
    }

    [DataContract]
    public class OrderModificationFault : ServerFault
    {
        public OrderModificationFault()
            : base(FaultCodes.OrderModificationFault)
        {
        }
    }

    [DataContract]
    public class OrderActivationFault : ServerFault
    {
        public OrderActivationFault()
            : base(FaultCodes.OrderActivationFault)
        {
        }
    }

    [DataContract]
    public class OrderCancelFault : ServerFault
    {
        public OrderCancelFault()
            : base(FaultCodes.OrderCancelFault)
        {
        }
    }

    [DataContract]
    public class OrderCloseFault : ServerFault
    {
        public OrderCloseFault()
            : base(FaultCodes.OrderCloseFault)
        {
        }
    }
    
    /// <summary>
    /// GroupSecurityNotFound is a separate code from SecurityNotFound, so the two cases are kept
    /// apart on the client.
    /// </summary>
    [DataContract]
    public class GroupSecurityNotFoundFault : ServerFault
    {
        public GroupSecurityNotFoundFault()
            : base(FaultCodes.GroupSecurityNotFound)
        {
        }
    }

    /// <summary>
    /// Like most subtypes, it takes no arguments, and its code comes from the base call below.
    /// </summary>
    [DataContract]
    public class FeedSourceNotFoundFault : ServerFault
    {
        public FeedSourceNotFoundFault()
            : base(FaultCodes.FeedSourceNotFound)
        {
        }
    }
}

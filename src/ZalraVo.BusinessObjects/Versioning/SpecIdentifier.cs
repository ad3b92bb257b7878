/*
 * Parses client protocol spec strings such as "ext.1.9" into a name and a two-part version, and
 * turns a spec into a set of capability flags. ResolveVersion takes the spec a client asked for:
 * it uses Default when none is given, caps a version newer than the current one for its name, and
 * rejects unknown names. The ClientSpec constructor then calls InitStdSpec or InitExtSpec, which
 * switch flags on cumulatively by version threshold. SpecVersion supplies the numeric ordering and
 * the string conversion those thresholds use, and every parse or support failure surfaces as
 * VersioningException.
 */
using System;
using ZalraVo.BusinessObjects;

namespace ZalraVo.BusinessObjects.Versioning
{
    public class ClientSpec
    {
        /// <summary>
        /// CurrentStd and CurrentExt are the highest versions accepted for each name. Default,
        /// ext.0.0, is used for a null spec and for the parameterless constructor, and it enables
        /// only SupportsSessionStatus.
        /// </summary>
        public static readonly SpecIdentifier CurrentStd = new SpecIdentifier("std.1.0");
        public static readonly SpecIdentifier CurrentExt = new SpecIdentifier("ext.1.9");
        public static readonly SpecIdentifier Default = new SpecIdentifier("ext.0.0");

        /// <summary>
        /// Examples: null resolves to ext.0.0. "ext.2.0" is above 1.9, so it becomes CurrentExt
        /// with every ext flag on. "ext.1.4" and "std.0.5" are kept, and std.0.5 leaves every flag
        /// false. A name other than std or ext, such as "abc.1.0", throws.
        /// </summary>
        public static ClientSpec ResolveVersion(SpecIdentifier clientSpec)
        {
            SpecIdentifier specId = clientSpec;
            if (clientSpec == null)
                specId = Default;
            else if (clientSpec.SpecName == CurrentExt.SpecName)
            {
                // Capping here keeps the constructor's stricter version check from throwing for a
                // resolved spec. A lower version is kept as it is.
                if (clientSpec.Version > CurrentExt.Version)
                    specId = CurrentExt;
            }
            else if (clientSpec.SpecName == CurrentStd.SpecName)
            {
                if (clientSpec.Version > CurrentStd.Version)
                    specId = CurrentStd;
            }
            else
                throw new VersioningException("Spec " + clientSpec.SpecName + " is not supported");

            return new ClientSpec(specId);
        }

        public ClientSpec() : this(Default)
        {
        }

        /// <summary>
        /// Unlike ResolveVersion, this constructor throws instead of capping when a version is too
        /// new, and it also rejects a null spec.
        /// </summary>
        public ClientSpec(SpecIdentifier specId)
        {
            if (specId == null)
                throw new ArgumentNullException("specId");

            this.SpecId = specId;

            if (specId.SpecName == CurrentStd.SpecName)
            {
                if (specId.Version > CurrentStd.Version)
                    throw new VersioningException("Spec version is not supported");

                InitStdSpec(specId.Version);
            }
            else if (specId.SpecName == CurrentExt.SpecName)
            {
                if (specId.Version > CurrentExt.Version)
                    throw new VersioningException("Spec version is not supported");

                InitExtSpec(specId.Version);
            }
            else
                throw new VersioningException("Unknown spec name");
        }

        /// <summary>
        /// The std spec only ever turns on SupportsSpecVersion, and every other flag keeps its
        /// default of false.
        /// </summary>
        void InitStdSpec(SpecVersion version)
        {
            if (version >= "1.0")
                SupportsSpecVersion = true;
        }

        /// <summary>
        /// Each threshold is an independent check against a string literal that goes through the
        /// implicit conversion, so a version turns on every block up to its own. For example, 1.4
        /// enables the 1.0 through 1.4 blocks and nothing from 1.5 on. A block for a version above
        /// CurrentExt would never run, because both ResolveVersion and the constructor keep
        /// versions at or below it.
        /// </summary>
        void InitExtSpec(SpecVersion version)
        {
            // This is set before any version check, so even ext.0.0 reports session status
            // support.
            SupportsSessionStatus = true;

            if (version >= "1.0")
                SupportsSpecVersion = true;

            if (version >= "1.1")
                SupportsExtendedSymbolParams = true;

            if (version >= "1.2")
            {
                ValidateFixMDEntry = true;
                SupportsSymbolColor = true;
                SupportsTickTimestamp = true;
            }

            if (version >= "1.3")
            {
                SupportsTradeHistory = true;
                SupportsExpiration = true;
                SupportsSymbolDescription = true;
                SupportsOrderComments = true;
                SupportsPlatformTimezoneOffset = true;
                SupportsRequestIdInExecutionReports = true;
                SupportsLogoutReason = true;
                SupportsOrderTimeInExecutionReports = true;
                SupportsCommission = true;
                SupportsTickId = true;
                SupportsProfitInExecutionReport = true;
                SupportsSwaps = true;
            }

            if (version >= "1.4")
            {
                EmulatePendingOrderStatuses = true;
            }

            if (version >= "1.5")
                SupportsLogoutReason2 = true;

            if (version >= "1.6")
            {
                SupportsTradeHistoryPeriod = true;
                SupportsCommission2 = true;
                SupportsSwaps2 = true;
                SupportsBalanceNotification = true;
                SupportsLogoutReason3 = true;
            }

            if (version >= "1.7")
            {
                SupportsAccMCSOLevels = true;
                SupportsPosReportType = true;
                SupportsPosReportAccTr = true;
            }

            if (version >= "1.8")
            {
                SupportsIocOrderOption = true;
            }

            if (version >= "1.9")
            {
                SupportsMinMaxTradeSizeInLots = true;
                SupportsAccountStateFlags = true;
                SupportsOrderTag = true;
            }
        }

        /// <summary>
        /// After ResolveVersion this can differ from what the client sent, because it may be capped
        /// or replaced by Default.
        /// </summary>
        public SpecIdentifier SpecId { get; private set; }

        /// <summary>
        /// Each flag has a private setter and starts false. Only InitStdSpec and InitExtSpec set
        /// them, and only to true.
        /// </summary>
        public bool SupportsTradeHistory { get; private set; }

        public bool SupportsSessionStatus { get; private set; }

        public bool SupportsSpecVersion { get; private set; }

        public bool SupportsExtendedSymbolParams { get; private set; }

        public bool ValidateFixMDEntry { get; private set; }

        public bool SupportsSymbolColor { get; private set; }

        public bool SupportsTickTimestamp { get; private set; }

        public bool SupportsExpiration { get; private set; }

        public bool SupportsSymbolDescription { get; private set; }

        public bool SupportsOrderComments { get; private set; }

        public bool SupportsPlatformTimezoneOffset { get; private set; }

        public bool SupportsProfitInExecutionReport { get; private set; }

        public bool SupportsRequestIdInExecutionReports { get; private set; }

        public bool SupportsLogoutReason { get; private set; }

        public bool SupportsOrderTimeInExecutionReports { get; private set; }

        public bool SupportsCommission { get; private set; }

        public bool SupportsCommission2 { get; private set; }

        public bool SupportsTickId { get; private set; }

        public bool SupportsSwaps { get; private set; }

        public bool SupportsSwaps2 { get; private set; }

        public bool EmulatePendingOrderStatuses { get; private set; }

        public bool SupportsLogoutReason2 { get; private set; }

        public bool SupportsLogoutReason3 { get; private set; }

        public bool SupportsTradeHistoryPeriod { get; private set; }

        public bool SupportsBalanceNotification { get; private set; }

        public bool SupportsAccMCSOLevels { get; private set; }

        public bool SupportsPosReportType { get; private set; }

        public bool SupportsPosReportAccTr { get; private set; }

        public bool SupportsIocOrderOption { get; private set; }

        public bool SupportsMinMaxTradeSizeInLots { get; private set; }

        public bool SupportsAccountStateFlags { get; private set; }

        public bool SupportsOrderTag { get; private set; }
    }

    public class SpecIdentifier
    {
        /// <summary>
        /// For "ext.1.9" this gives SpecName "ext", Version 1.9 and the original string as
        /// FullName. The string must split into exactly three parts on dots, so "ext.1" and
        /// "ext.1.9.0" throw and a name cannot contain a dot. An empty name, as in ".1.0", passes
        /// here, but the ClientSpec constructor later rejects it as unknown.
        /// </summary>
        public SpecIdentifier(string specString)
        {
            if (string.IsNullOrEmpty(specString))
                ThrowParseException();
 
            string[] splittedId = specString.Split('.');
            if (splittedId.Length != 3)
                ThrowParseException();

            SpecName = splittedId[0];
            Version = new SpecVersion(splittedId[1], splittedId[2]);
            FullName = specString;
        }

        public SpecVersion Version { get; private set; } 

        /// <summary>
        /// This always throws, and callers rely on that so no half-parsed value is used after it
        /// returns.
        /// </summary>
        internal static void ThrowParseException()
        {
            throw new VersioningException("Cannot parse specfication identification string.");
        }

        public string SpecName { get; private set; }

        public string FullName { get; private set; }
    }

    public class SpecVersion
    {
        int major;
        int minor;

        /// <summary>
        /// Both parts are parsed as integers, so "x" throws and "01" reads as 1, which means "1.01"
        /// equals "1.1".
        /// </summary>
        public SpecVersion(string majorStr, string minorStr)
        {
            if (!int.TryParse(majorStr, out major))
                SpecIdentifier.ThrowParseException();

            if (!int.TryParse(minorStr, out minor))
                SpecIdentifier.ThrowParseException();
        }

        public int MajorVersion { get { return major; } }

        public int MinorVersion { get { return minor; } }

        /// <summary>
        /// Lets a literal such as "1.3" stand for SpecVersion(1, 3) in comparisons like those in
        /// InitExtSpec. A string without exactly one dot, such as "1" or "1.3.0", throws.
        /// </summary>
        public static implicit operator SpecVersion(string str)
        {
            if (string.IsNullOrEmpty(str))
                SpecIdentifier.ThrowParseException();

            string[] splittedId = str.Split('.');
            if (splittedId.Length != 2)
                SpecIdentifier.ThrowParseException();

            return new SpecVersion(splittedId[0], splittedId[1]);
        }

        public static bool operator <(SpecVersion spc1, SpecVersion spc2)
        {
            return Comparison(spc1, spc2) < 0;
        }

        public static bool operator >(SpecVersion spc1, SpecVersion spc2)
        {
            return Comparison(spc1, spc2) > 0;
        }

        /// <summary>
        /// Equality compares the two numbers rather than references, and Equals and GetHashCode
        /// follow the same two fields so equal versions hash alike.
        /// </summary>
        public static bool operator ==(SpecVersion spc1, SpecVersion spc2)
        {
            return Comparison(spc1, spc2) == 0;
        }

        public static bool operator !=(SpecVersion spc1, SpecVersion spc2)
        {
            return Comparison(spc1, spc2) != 0;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is SpecVersion))
                return false;
            return this == (SpecVersion)obj;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // The multiplier mixes major and minor so that 1.2 and 2.1 tend to hash
                // differently. unchecked lets the product wrap instead of throwing on overflow.
                return (this.major.GetHashCode() * 397) ^ this.minor.GetHashCode();
            }
        }

        public static bool operator <= (SpecVersion spc1, SpecVersion spc2)
        {
            return Comparison(spc1, spc2) <= 0;
        }

        public static bool operator >= (SpecVersion spc1, SpecVersion spc2)
        {
            return Comparison(spc1, spc2) >= 0;
        }

        /// <summary>
        /// Major is compared first and minor only breaks a tie. For example, "1.10" against "1.9"
        /// has equal majors and minors 10 &gt; 9, so the result is 1 even though "1.10" sorts first
        /// as text. "2.0" against "1.9" returns 1 from the majors alone.
        /// </summary>
        public static int Comparison(SpecVersion spc1, SpecVersion spc2)
        {
            if (spc1.MajorVersion < spc2.MajorVersion)
                return -1;

            if (spc1.MajorVersion > spc2.MajorVersion)
                return 1;

            if (spc1.MinorVersion < spc2.MinorVersion)
                return -1;

            if (spc1.MinorVersion > spc2.MinorVersion)
                return 1;

            return 0;
        }
    }

    /// <summary>
    /// One exception type covers both malformed spec strings and unsupported names or versions, so
    /// callers can catch a single type.
    /// </summary>
    public class VersioningException : Exception
    {
        public VersioningException(string msg) : base(msg)
        {
        }
    }
}

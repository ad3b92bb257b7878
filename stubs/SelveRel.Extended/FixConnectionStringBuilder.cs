// Stand-in for SelveRel.Extended's FixConnectionStringBuilder: the FIX session settings of a
// data feed; ToString gives the connection string that DataFeed parses back.
using System;
using System.Data.Common;
using System.Globalization;

namespace SelveRel.Extended
{
    public class FixConnectionStringBuilder : DbConnectionStringBuilder
    {
        public FixConnectionStringBuilder()
        {
        }

        public FixConnectionStringBuilder(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public string FixVersion { get { return Text("FixVersion"); } set { this["FixVersion"] = value; } }
        public string Address { get { return Text("Address"); } set { this["Address"] = value; } }
        public string SenderCompId { get { return Text("SenderCompId"); } set { this["SenderCompId"] = value; } }
        public string TargetCompId { get { return Text("TargetCompId"); } set { this["TargetCompId"] = value; } }
        public string Username { get { return Text("Username"); } set { this["Username"] = value; } }
        public string Password { get { return Text("Password"); } set { this["Password"] = value; } }
        public string FixLogDirectory { get { return Text("FixLogDirectory"); } set { this["FixLogDirectory"] = value; } }
        public string ProtocolVersion { get { return Text("ProtocolVersion"); } set { this["ProtocolVersion"] = value; } }
        public string ExcludeMessagesFromLogs { get { return Text("ExcludeMessagesFromLogs"); } set { this["ExcludeMessagesFromLogs"] = value; } }

        public int Port
        {
            get { return Convert.ToInt32(Text("Port") ?? "0", CultureInfo.InvariantCulture); }
            set { this["Port"] = value.ToString(CultureInfo.InvariantCulture); }
        }

        public bool SecureConnection
        {
            get { return Convert.ToBoolean(Text("SecureConnection") ?? "false", CultureInfo.InvariantCulture); }
            set { this["SecureConnection"] = value.ToString(CultureInfo.InvariantCulture); }
        }

        public bool DecodeLogFixMessages
        {
            get { return Convert.ToBoolean(Text("DecodeLogFixMessages") ?? "false", CultureInfo.InvariantCulture); }
            set { this["DecodeLogFixMessages"] = value.ToString(CultureInfo.InvariantCulture); }
        }

        private string Text(string key)
        {
            object value;
            return TryGetValue(key, out value) ? Convert.ToString(value, CultureInfo.InvariantCulture) : null;
        }
    }
}

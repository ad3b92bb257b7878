using System;

namespace SelveRel.OneClickTrading.NET.Core
{
    /// <summary>
    /// The result of a version check: where the new version can be downloaded and which version
    /// is the latest.
    /// </summary>
    internal class NewVersionInfoEventArgs : EventArgs
    {
        /// <summary>
        /// The latest version is the text of the downloaded version file, so surrounding white
        /// space such as a final line break is dropped.
        /// </summary>
        internal NewVersionInfoEventArgs(string address, string latestClientVersion)
        {
            Address = address;
            LatestClientVersion = latestClientVersion == null ? null : latestClientVersion.Trim();
        }

        internal string Address { get; private set; }

        internal string LatestClientVersion { get; private set; }
    }
}

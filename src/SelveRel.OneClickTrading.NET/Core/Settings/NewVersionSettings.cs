/*
 * Plain holder for a version file URI and an address.
 */
namespace SelveRel.OneClickTrading.NET.Core.Settings
{
    public class NewVersionSettings
    {
        public string VersionFileURI { get; set; }
        public string Address { get; set; }
    }
}

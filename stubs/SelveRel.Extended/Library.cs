// Stand-in for SelveRel.Extended's Library: the library's version and its crash-dump switches,
// which do nothing here because there is no native part to dump.
namespace SelveRel.Extended
{
    public static class Library
    {
        public static string Version
        {
            get { return typeof(Library).Assembly.GetName().Version.ToString(); }
        }

        public static void WriteNormalDumpOnError(string file)
        {
        }

        public static void WriteFullDumpOnError(string file)
        {
        }
    }
}

// Stand-in for SelveRel.Lrp's IClient (assembly Lrp.Core): the channel through which the
// generated proxies call the native side.
namespace SelveRel.Lrp
{
    public interface IClient
    {
        bool IsSupported(ushort category);

        bool IsSupported(ushort category, ushort function);

        MemoryBuffer Create();

        /// <summary>
        /// Hands the buffer to the native function; a negative status reports a failure whose
        /// details the native side wrote into the same buffer.
        /// </summary>
        int Invoke(ushort category, ushort function, MemoryBuffer args);
    }
}

/*
 * Turns an item into one text line and back.
 */
using ZalraVo.Server.QuoteHistory.Store;

namespace ZalraVo.Server.QuoteHistory.Serialization
{
    public interface IFormatter<T>
    {
        string Serialize(T item);
        T Deserialize(string line);
    }
}

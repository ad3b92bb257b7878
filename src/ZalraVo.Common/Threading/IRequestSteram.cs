/*
 * A stream of requests read one at a time with a timeout, which can be closed.
 */
namespace ZalraVo.Common.Threading
{
    public interface IRequestSteram<T>
    {
        T Next(int timeout);

        void Close(bool completeAllRequests);
    }
}

/*
 * Classifies an order as pending when its type is Limit or Stop. Every other type returns false.
 */
namespace ZalraVo.BusinessObjects
{
    using ZalraVo.Common.Business;

    public static class OrderExtension
    {
        public static bool GetIsPending(this IOrder order)
        {
            return order.Type == OrderTypes.Limit || order.Type == OrderTypes.Stop;
        }
    }
}

/*
 * Order status codes and IOrderModel, an order view tied to its account whose margin, margin rate
 * and profit are written from outside through set-only properties.
 */
using System.Diagnostics.CodeAnalysis;

namespace ZalraVo.BusinessObjects
{
    public enum OrderStatuses
    {
        New = 0,
        Calculated = 1,
        Filled = 3,

        Canceled = 4,
        Rejected = 5,
        Expired = 6,
        Invalid = 99,
    }

    public interface IOrderModel : IOrder
    {
        IAccountInfo AccountData { get; }
        bool IsCalculated { get; }

        string CalculationError { get; set; }

        decimal? Margin { set; }
        decimal? MarginRate { set; }
        decimal? Profit { set; }

        Order Clone();
    }
}

/*
 * A data-contract server fault that reports FaultCodes.PeriodicityNotFound and carries no further
 * details.
 */
using System.Runtime.Serialization;
using ZalraVo.BusinessObjects.Messaging;
namespace ZalraVo.Server.QuoteHistory.Engine
{
  [DataContract]
  public class UnknownPeriodicityFault : ServerFault
  {
    public UnknownPeriodicityFault()
      : base(FaultCodes.PeriodicityNotFound)
    {
    }
  }
}

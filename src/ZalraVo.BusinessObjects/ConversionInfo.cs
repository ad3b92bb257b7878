/*
 * Holds a conversion symbol with primary and reversed flags; unlike its neighbours it is not a
 * data contract.
 */
namespace ZalraVo.BusinessObjects
{		
	public class ConversionInfo
	{
		public string Symbol { get; set;}
		public bool IsPrimary { get; set;}
		public bool IsReversed { get; set;}
	}
}

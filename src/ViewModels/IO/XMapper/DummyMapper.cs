/*
 * An identity X mapper: both directions return the value unchanged.
 */
namespace HUDPClient.ViewModels.IO.XMapper
{
	public class DummyMapper : IXMapper
	{
		public decimal Convert(decimal x)
		{
			return x;
		}

		public decimal ConvertBack(decimal x)
		{
			return x;
		}
	}
}

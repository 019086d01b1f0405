/*
 * Declares a pair of decimal-to-decimal conversions, Convert and ConvertBack, for x values.
 */
namespace HUDPClient.ViewModels.IO.XMapper
{
    public interface IXMapper
    {
        decimal Convert(decimal x);

        decimal ConvertBack(decimal x);
    }
}

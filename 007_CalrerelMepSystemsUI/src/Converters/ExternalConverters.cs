/*
 * Exposes one static, settable feet-and-inches converter for formatting and parsing values. The
 * field is null until some code assigns it.
 */
namespace Calrerel.MepSystems.UI.Converters
{
    public static class ExternalConverters
    {
        public static IFeetAndInchesConverter FeetAndInchesConverter;
    }

    public interface IFeetAndInchesConverter
    {
        string Convert(object value, bool ignoreZeros);
        double ConvertBack(object value);
    }
}

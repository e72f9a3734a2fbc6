namespace Calrerel.MepSystems.Strings
{
    /// <summary>
    /// Turns a number into display text, for example a length in the host's units.
    /// </summary>
    public interface IDoubleFormatter
    {
        string Format(double value);
    }
}

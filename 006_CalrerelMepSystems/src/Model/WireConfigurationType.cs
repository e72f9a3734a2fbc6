namespace Calrerel.MepSystems.Model
{
    /// <summary>
    /// How the conductors of a pull lie in the conduit; decides the weight correction factor.
    /// </summary>
    public enum WireConfigurationType
    {
        Unknown,
        Single,
        Triangular,
        Cradled,
        Diamond,
        Complex
    }
}

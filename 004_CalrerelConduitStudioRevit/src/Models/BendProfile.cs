/*
 * Pairs a profile name with its bends stored as text.
 */
namespace Calrerel.ConduitStudio.Revit.Models
{
    public class BendProfile
    {
        public string profileName { get; set; }

        public string bends { get; set; }
    }
}

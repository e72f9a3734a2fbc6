/*
 * Holds auto-numbering options: a run flag, prefix, starting number as text and target parameter
 * name.
 */
namespace Calrerel.ConduitStudio.Revit.Models
{
    public class AutoNumber
    {
        public bool autoNumberRun { get; set; } 

        public string prefix { get; set; } = string.Empty;
        public string startingNumber { get; set; } = string.Empty;

        public string targetParameter { get; set; } = string.Empty;


    }
}

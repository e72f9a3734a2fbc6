/*
 * Holds four property display-name strings used as exact text keys.
 */
namespace Calrerel.Electrical.Revit.Model
{
    static class PropertyName
    {
        public const string Description = "Description";
        public const string PartNumber = "Part Number";
        public const string RevitFamily = "Revit Family";
        public const string Url = "URL";
    }

}

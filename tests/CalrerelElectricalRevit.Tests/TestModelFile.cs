using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;

namespace Calrerel.Electrical.Revit.Tests
{
    /// <summary>
    /// The tests' models in the host stand-in's model file form (JSON), written for a test and
    /// opened as the host opens a model. Lengths are in feet.
    /// </summary>
    internal static class TestModelFile
    {
        /// <summary>
        /// Writes level L1, conduit standard EMT with the given sizes ("[nominal, inner, outer,
        /// bend radius], ...") and its conduit type T1 "EMT" with the given bend radius, then the
        /// given elements (each a JSON object); returns the path.
        /// </summary>
        public static string Write(string path, string title, double bendRadius, string sizes, params string[] elements)
        {
            string[] model = new[]
            {
                "{ \"id\": \"L1\", \"class\": \"Level\", \"name\": \"Level 1\", \"elevation\": 0 }",
                "{ \"id\": \"EMT\", \"class\": \"ConduitStandard\", \"name\": \"EMT\", \"sizes\": [" + sizes + "] }",
                "{ \"id\": \"T1\", \"class\": \"ConduitType\", \"name\": \"EMT\", \"standard\": \"EMT\", \"bendRadius\": " + Number(bendRadius) + " }",
            }.Concat(elements).ToArray();
            File.WriteAllText(path, "{\n  \"title\": \"" + title + "\",\n  \"elements\": [\n    " + string.Join(",\n    ", model) + "\n  ]\n}\n");
            return path;
        }

        /// <summary>
        /// An instance of electrical equipment, of its own family, on L1 at the point, with a
        /// "Panel Name" and any further parameters ("\"name\": value, ...").
        /// </summary>
        public static string Equipment(string family, string symbol, string panelName, double x, double y, string partType = null, string parameters = null)
        {
            return "{ \"class\": \"FamilyInstance\", \"category\": \"OST_ElectricalEquipment\", \"family\": \"" + family + "\", \"symbol\": \"" + symbol + "\""
                + (partType != null ? ", \"partType\": \"" + partType + "\"" : "")
                + ", \"level\": \"L1\", \"point\": [" + Number(x) + ", " + Number(y) + ", 0], \"parameters\": { \"Panel Name\": \"" + panelName + "\""
                + (parameters != null ? ", " + parameters : "") + " } }";
        }

        /// <summary>
        /// An empty model, opened as the host opens a model, with the given title and path
        /// (an unsaved document by default).
        /// </summary>
        public static Document Empty(string title = "Project1", string pathName = "")
        {
            string path = Path.Combine(Path.GetTempPath(), "empty-" + Guid.NewGuid().ToString("N") + ".json");
            File.WriteAllText(path, "{}");
            try
            {
                Document document = new Application().OpenDocumentFile(path);
                document.Title = title;
                document.PathName = pathName;
                return document;
            }
            finally
            {
                File.Delete(path);
            }
        }

        private static string Number(double value) => value.ToString("R", CultureInfo.InvariantCulture);
    }
}

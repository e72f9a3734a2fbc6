/*
 * Holds one connection record inside the schematic control, pairing two string node identifiers
 * with a Revit element, a system graph and two boolean flags.
 */
using System.ComponentModel;
using Autodesk.Revit.DB;
using Calrerel.MepSystems.Model;

namespace Calrerel.Electrical.Revit.Schematic
{
    public partial class SchematicControl : INotifyPropertyChanged
    {
        #region Private Classes

        private class Connection
        {
            public bool Added { get; set; }

            public bool Junction { get; set; }

            /// <summary>
            /// Both node identifiers are plain settable strings, with no check on null or equal
            /// values.
            /// </summary>
            public string Node1 { get; set; }

            public string Node2 { get; set; }

            public Element Element { get; set; }

            public SystemGraph SystemGraph { get; set; }
        }

        #endregion
    }
}

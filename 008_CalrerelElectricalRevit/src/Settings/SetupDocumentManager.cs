/*
 * Holds setup data for Revit documents: a username plus an array of mappings, each pairing a file
 * name with a setup file location and a timestamp. SetupParameter keeps a parameter's name and an
 * identifier string, taken either directly or from a Revit Parameter.
 */
using System;
using Autodesk.Revit.DB;

namespace Calrerel.Electrical.Revit.Settings
{
    public class SetupDocumentManager
    {
        public string Username { get; set; }

        public SetupDocumentManager(string username)
        {
            Username = username;
        }
        public SetupFileMapping[] SetupUpFileMappings { get; set; }
    }

    public class SetupFileMapping
    {
        public string FileName { get; set; }
        public string SetupFileLocation { get; set; }
        public DateTime TimeStamp { get; set; }
    }

    public class SetupParameter
    {
        public SetupParameter()
        {

        }

        /// <summary>
        /// Shared parameters are identified by their GUID string; others by their element id as a
        /// decimal string, e.g. id 1234 becomes "1234".
        /// </summary>
        public SetupParameter(Parameter p)
        {
            Name = p.Definition.Name;
            if (p.IsShared)
            {
                ID = p.GUID.ToString();
            }
            else
            {
                ID = p.Id.IntegerValue.ToString();
            }
        }

        public SetupParameter(string name, string id)
        {
            Name = name;
            ID = id;
        }
        /// <summary>
        /// Starting at an empty string means the parameterless constructor leaves Name and ID
        /// non-null.
        /// </summary>
        private string _Name = "";
        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }

        private string _ID = "";
        public string ID
        {
            get { return _ID; }
            set { _ID = value; }
        }
    }
}

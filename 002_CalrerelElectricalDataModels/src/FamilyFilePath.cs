/*
 * Maps a fixed set of family kinds to .rfa file names and builds local paths to those files under
 * a folder in the user's application-data directory, with one subfolder per version string. One
 * static dictionary backs every lookup. GetLocalPath and GetFamilyName read it from kind to name,
 * and GetFamilyFileType searches it in reverse by name.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Calrerel.Electrical.Data.Models
{
    public class FamilyFilePath

    {
        private static readonly string defaultFamilyFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),"VALRELIO WireWorks");

        public enum FamilyFileType { BackBox, Blank, Bracket, Cover, ExtensionRing, MudRing, Receptacle, Switch, ThreePositionHost };

        /// <summary>
        /// Each kind has one entry. The reverse search returns the first name that matches without
        /// regard to case.
        /// </summary>
        private static Dictionary<FamilyFileType, string> _FileNameMap = new Dictionary<FamilyFileType, string>()
        {
            { FamilyFileType.BackBox, "Back Box.rfa"},
            { FamilyFileType.Blank, "Blank.rfa"},
            { FamilyFileType.Bracket, "Bracket.rfa"},
            { FamilyFileType.Cover, "Cover.rfa"},
            { FamilyFileType.ExtensionRing, "Extension Ring.rfa"},
            { FamilyFileType.MudRing, "Mud Ring.rfa"},
            { FamilyFileType.Receptacle, "Receptacle.rfa"},
            { FamilyFileType.Switch, "Switch.rfa"},
            { FamilyFileType.ThreePositionHost, "In Wall Assembly.rfa"}
        };

        public static string GetLocalPath(string revitVersionNumber, FamilyFileType familyFileType)
        {
            // For example, version "2022" with BackBox gives the application-data folder, then
            // "2022", then "Back Box.rfa". An unmapped kind gives an empty file name, so the path
            // stops at the version folder.
            return Path.Combine(defaultFamilyFolderPath, revitVersionNumber, GetFileName(familyFileType));
        }

        public static FamilyFileType GetFamilyFileType(string familyName)
        {
            // Matching ignores case, so "mud ring" matches "Mud Ring.rfa" and returns MudRing.
            var lowerCaseFamilyName = familyName.ToLower();
            foreach (var fileNameString in _FileNameMap)
            {
                if (fileNameString.Value.ToLower() == (lowerCaseFamilyName + ".rfa"))
                {
                    return fileNameString.Key;
                }
            }

            // Names with no entry throw rather than falling back to a default kind.
            throw new ArgumentOutOfRangeException("Unexpected familyName,  " + familyName);

        }
        private static string GetFileName(FamilyFileType familyFileType)
        {
            var fileName = string.Empty;
            if (_FileNameMap.ContainsKey(familyFileType))
            {
                fileName = _FileNameMap[familyFileType];
            }

            return fileName;
        }

        public static string GetFamilyName(FamilyFileType familyFileType)
        {
            if (_FileNameMap.ContainsKey(familyFileType))
            {
                // Strips the extension, so "In Wall Assembly.rfa" becomes "In Wall Assembly".
                // Passing that back to GetFamilyFileType returns ThreePositionHost again.
                return _FileNameMap[familyFileType].Replace(".rfa","");
            }

            // An unmapped kind returns an empty name instead of throwing.
            return string.Empty;
        }
    }
}

/*
 * Builds the settings folder under the shared Common Documents folder, the settings file path
 * inside it, and an identifier, all computed once from Strings and ProductInfo.
 */
using System;

namespace Calrerel.ConduitStudio.Revit.Helpers
{
    class Constants
    {
        public static readonly string SettingsFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments) + $"\\" + $"{Strings.CommonFolderName()}" + "\\" + ProductInfo.Name;
        public static readonly string SettingsFilePath = SettingsFolder + "\\" + $"{Strings.SettingsFileName()}" + $"{Strings.SettingsFileExtension()}";
        public static readonly string Identifier = $"{Strings.Identifier()}";
    }
}

/*
 * Gives each test its own temporary settings folder by pointing the static Setup.SettingsFolder at
 * a new GUID-named directory; Dispose clears Setup.Instance and deletes the folder with its
 * contents.
 */
using System;
using System.IO;
using Calrerel.Electrical.Revit.Settings;

namespace Calrerel.Electrical.Revit.Tests
{
    /// <summary>A fresh settings folder for the add-in, removed afterwards.</summary>
    internal sealed class TestFolder : IDisposable
    {
        public TestFolder()
        {
            Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "wireworks-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path);
            Setup.SettingsFolder = Path;
        }

        public string Path { get; }

        public string File(string name) => System.IO.Path.Combine(Path, name);

        public void Dispose()
        {
            Setup.Instance = null;
            // An IOException from a file still held open is swallowed, so cleanup cannot fail a
            // test that has already passed.
            try { Directory.Delete(Path, true); } catch (IOException) { }
        }
    }
}

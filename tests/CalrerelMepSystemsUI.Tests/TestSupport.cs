/*
 * Two test helpers: a logger that keeps each logged event as a line of text, and a disposable
 * workbook that writes the given rows to a fresh temporary .xlsx file and deletes that file on
 * Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ClosedXML.Excel;
using Calrerel.MepSystems.Logging;

namespace Calrerel.MepSystems.UI.Tests
{
    /// <summary>Keeps what was logged.</summary>
    internal class RecordingLogger : ILogger
    {
        public List<string> Entries { get; } = new List<string>();

        public void Log(LogEventType eventType, string message, Exception exception)
        {
            // Each entry is the event type's name, then ": ", then the message; the exception
            // argument is not recorded.
            Entries.Add(eventType + ": " + message);
        }
    }

    /// <summary>A feeder-schedule workbook written to a temporary file.</summary>
    internal sealed class FeederWorkbook : IDisposable
    {
        public FeederWorkbook(params string[][] feederRows)
        {
            // A new GUID in the name gives each workbook its own file, so instances never
            // overwrite one another.
            Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "feeders-" + Guid.NewGuid().ToString("N") + ".xlsx");
            using (var workbook = new XLWorkbook())
            {
                var sheet = workbook.AddWorksheet("Feeders");
                for (int r = 0; r < feederRows.Length; r++)
                {
                    for (int c = 0; c < feederRows[r].Length; c++)
                    {
                        // Cells are 1-based, so feederRows[0][0] lands in A1; rows of different
                        // lengths are allowed.
                        sheet.Cell(r + 1, c + 1).Value = feederRows[r][c];
                    }
                }
                // Every workbook gets this second sheet after "Feeders".
                workbook.AddWorksheet("Notes").Cell(1, 1).Value = "Issued for construction";
                workbook.SaveAs(Path);
            }
        }

        public string Path { get; }

        public void Dispose()
        {
            File.Delete(Path);
        }
    }
}

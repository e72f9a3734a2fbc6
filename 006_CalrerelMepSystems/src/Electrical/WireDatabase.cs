using Calrerel.Excel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Calrerel.MepSystems.Electrical
{   
    /// <summary>
    /// Wire records loaded from an .xlsx, either a file on disk or an embedded resource, and kept
    /// in a static process-wide list.
    /// </summary>
    public class WireDatabase
    {
        // Call with a name and a path pointing to an .xlsx in the original location the file is going to be saved
        public static void CreateNewWireDatabaseFile(string sFileName)
        {
            // The xlsx template is an embedded resource of this assembly
            using (global::System.IO.Stream output = new global::System.IO.FileStream(sFileName, global::System.IO.FileMode.Create))
            {
                // Throws if the template resource is missing, because GetManifestResourceStream
                // then returns null; the file has already been created or truncated by that point.
                global::System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(
                    "Calrerel.MepSystems.Electrical.WireDatabaseTemplate.xlsx").CopyTo(output);
            }
        }

        public static readonly string WireWorksDatabaseName = "WireWorks";
        private static List<WireDatabase> _GlobalWireDatabases = null;

        /// <summary>
        /// reset global wire database in case the wire database gets out to date for some reason, such as add/remove wire dataabase 
        /// </summary>
        public static void ResetGlobalWireDatabases()
        {
            // The list is rebuilt empty on next access, so every database, including WireWorks,
            // has to be added again.
            _GlobalWireDatabases = null;
        }

        /// <summary>
        /// Global wire database for each database instance, due to each database consumes a big chunk of memory (megabytes) some operation can be time consuming and memory cost
        /// Usually it doesn't cause any issue based on our tests. However, you can modify code if needed
        /// </summary>

        public static List<WireDatabase> GlobalWireDatabases
        {
            get
            {
                if (_GlobalWireDatabases == null)
                {
                    _GlobalWireDatabases = new List<WireDatabase>();
                }
                return _GlobalWireDatabases;
            }
        }

        /// <summary>
        /// Add WireWorks Excell file to global database if there's not one already added, which has name of "WireWorks"
        /// </summary>
        public static void AddWireWorksDefaultDatabaseToGlobalDatabases()
        {
            // Check if WireWorksDB is already in there.  Don't re-add
            foreach (WireDatabase db in GlobalWireDatabases)
            {
                if (db.Name == WireWorksDatabaseName)
                {
                    return;
                }
            }
            // An empty file path makes the constructor load from the embedded resource.
            GlobalWireDatabases.Add(new WireDatabase(WireWorksDatabaseName, "", "Calrerel.MepSystems.Electrical.WireDatabase.xlsx"));
        }

        /// <summary>
        /// Find wire record if matching is found
        /// </summary>
        /// <param name="database"></param>
        /// <param name="material"></param>
        /// <param name="gauge"></param>
        /// <param name="insulation"></param>
        /// <returns></returns>
        public static WireRecord GetRecordByWireData(string database, string material, string gauge, string insulation)
        {
            if (!string.IsNullOrEmpty(material) && !string.IsNullOrEmpty(gauge) && !string.IsNullOrEmpty(insulation))
            {
                foreach (WireDatabase db in GlobalWireDatabases)
                {
                    // A record without a database name is looked up in the WireWorks default.
                    if ((string.IsNullOrEmpty(database) && db.Name == WireWorksDatabaseName) || db.Name == database)
                    {
                        foreach (WireRecord wr in db.WireRecords)
                        {
                            // Matching ignores surrounding whitespace here, while the instance
                            // GetRecordByWireData compares exactly.
                            if (wr.Material.Trim() == material.Trim() && wr.Gauge.Trim() == gauge.Trim() && wr.Insulation.Trim() == insulation.Trim())
                            {
                                return wr;
                            }
                        }
                    }
                }
            }
            return null;
        }

        private List<WireRecord> _WireRecords = new List<WireRecord>();

        /// <summary>
        /// The file path takes priority over the resource name; if neither gives a stream, the
        /// database is left empty with no error.
        /// </summary>
        public WireDatabase(string sDatabaseName, string sFilePath, string sResourceName = "")
        {
            Name = sDatabaseName;

            global::System.IO.Stream stream = null;

            if (!string.IsNullOrEmpty(sFilePath))
            {
                stream = GetExcelFileStreamFromFilePath(sFilePath);
            }
            else if (!string.IsNullOrEmpty(sResourceName))
            {
                stream = GetExcelFileStream(sResourceName);
            }

            if (stream != null)
            {
                try
                {
                    foreach (worksheet worksheet in Workbook.Worksheets(stream))
                    {
                        bool bSkipFirstRow = true;
                        foreach (var row in worksheet.Rows)
                        {
                            if (bSkipFirstRow)
                            {
                                bSkipFirstRow = false;    // Skip first row           
                            }
                            else
                            {
                                // Rows with fewer than 8 cells, or with any null among the first
                                // 8, are skipped without any error; the column order is ID,
                                // Material, Gauge, Insulation, Diameter, WeightPerFoot,
                                // TensileStrength, SidewallStrength.
                                if (row.Cells.Count() >= 8 && row.Cells[0] != null && row.Cells[1] != null && row.Cells[2] != null && row.Cells[3] != null
                                    && row.Cells[4] != null && row.Cells[5] != null && row.Cells[6] != null && row.Cells[7] != null)
                                {
                                    WireRecords.Add(new WireRecord()
                                    {
                                        Database = Name,
                                        ID = row.Cells[0].Text,
                                        Material = row.Cells[1].Text,
                                        Gauge = row.Cells[2].Text,
                                        Insulation = row.Cells[3].Text,
                                        Diameter = row.Cells[4].Amount,
                                        WeightPerFoot = row.Cells[5].Amount,
                                        TensileStrength = row.Cells[6].Amount,
                                        SidewallStrength = row.Cells[7].Amount
                                    });
                                }
                            }
                        }
                    }

                    stream.Close();
                }
                catch (Exception e)
                {
                    stream.Close();
                    // Rethrowing with "throw e" resets the exception's stack trace.
                    throw e;
                }
            }
        }

        private global::System.IO.Stream GetExcelFileStreamFromFilePath(string sFilePath)
        {
            try
            {
                if (global::System.IO.File.Exists(sFilePath))
                {
                    // FileMode.Open with default sharing fails if another process has the file
                    // open for writing; that failure is swallowed and gives null.
                    return new global::System.IO.FileStream(sFilePath, global::System.IO.FileMode.Open);
                }
            }
            catch (Exception)
            {

            }

            return null;
        }

        private global::System.IO.Stream GetExcelFileStream(string sResourcePath)
        {
            try
            {
                return GetType().Assembly.GetManifestResourceStream(sResourcePath);
            }
            catch (Exception)
            {

            }
            return null;
        }

        public String Name { get; set; }

        public List<WireRecord> WireRecords { get { return _WireRecords; } }

        /// <summary>
        /// Find wire record in a database by wire ID if matching is found
        /// </summary>
        /// <param name="databaseName"></param>
        /// <param name="wireID"></param>
        /// <returns></returns>
        public static WireRecord GetRecordByDatabaseAndID(string databaseName, string wireID)
        {
            foreach (WireDatabase db in GlobalWireDatabases)
            {
                // Several databases can share a name; the first one that holds the ID wins.
                if (db.Name == databaseName)
                {
                    WireRecord wr = db.GetRecordByID(wireID);
                    if (wr != null)
                    {
                        return wr;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Find wire record within wire database by wire ID if matching if found
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public WireRecord GetRecordByID(string id)
        {
            foreach (WireRecord wr in WireRecords)
            {
                if (wr.ID == id)
                {
                    return wr;
                }
            }
            return null;
        }

        /// <summary>
        /// Find wire record within a wire database by material, gauge, and insulation - Current purpose is for import, SCC, and sizing pulls
        /// </summary>
        /// <param name="material"></param>
        /// <param name="gauge"></param>
        /// <param name="insulation"></param>
        /// <returns></returns>
        public WireRecord GetRecordByWireData(string material, string gauge, string insulation)
        {
            foreach (WireRecord wr in WireRecords)
            {
                if (wr.Material == material && wr.Gauge == gauge && wr.Insulation == insulation)
                {
                    return wr;
                }
            }

            return null;
        }
    }

}

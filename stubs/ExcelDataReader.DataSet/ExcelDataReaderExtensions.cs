// Stand-in for the ExcelDataReader.DataSet package (not served): AsDataSet over the real ExcelDataReader 3.6.0.
using System.Data;

namespace ExcelDataReader
{
    /// <summary>
    /// Options of AsDataSet. None is read yet: every sheet becomes a table as it stands.
    /// </summary>
    public class ExcelDataSetConfiguration
    {
    }

    /// <summary>
    /// Reads a whole workbook into a DataSet.
    /// </summary>
    public static class ExcelDataReaderExtensions
    {
        /// <summary>
        /// One table per sheet, named after the sheet, with columns Column0, Column1, ... and one
        /// row per sheet row, the first row included. Cells keep the reader's values; empty cells
        /// are DBNull.
        /// </summary>
        public static DataSet AsDataSet(this IExcelDataReader self, ExcelDataSetConfiguration configuration = null)
        {
            DataSet dataSet = new DataSet();
            self.Reset();
            do
            {
                DataTable table = new DataTable(self.Name);
                while (self.Read())
                {
                    while (table.Columns.Count < self.FieldCount)
                    {
                        table.Columns.Add("Column" + table.Columns.Count, typeof(object));
                    }

                    DataRow row = table.NewRow();
                    for (int i = 0; i < self.FieldCount; i++)
                    {
                        object value = self.GetValue(i);
                        row[i] = value ?? System.DBNull.Value;
                    }
                    table.Rows.Add(row);
                }
                dataSet.Tables.Add(table);
            }
            while (self.NextResult());
            return dataSet;
        }
    }
}

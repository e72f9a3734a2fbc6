using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ClosedXML.Excel;

namespace Calrerel.Reporting.Processors
{
    /// <summary>
    /// Fills the tables of a workbook template: each named sheet gets a header row and one row
    /// per report item below it, a value going into the column whose header is its name.
    /// </summary>
    public class ExcelTableProcessor
    {
        private readonly Dictionary<string, List<string>> _ColumnHeaderNameOverrides = new Dictionary<string, List<string>>();

        /// <summary>
        /// The columns of a sheet, in order. Without them a sheet keeps the headers of the
        /// template's first row, followed by any other value names in the order met.
        /// </summary>
        public void SetColumnHeaderNameOverrides(string sheetName, List<string> headers)
        {
            _ColumnHeaderNameOverrides[sheetName] = headers;
        }

        /// <summary>
        /// The filled workbook, or null with errorMessage set when the template cannot be read or
        /// written.
        /// </summary>
        public byte[] ProcessReportTemplateBytes(byte[] templateBytes, Dictionary<string, List<ReportItem>> templateData, out string errorMessage)
        {
            errorMessage = string.Empty;
            try
            {
                using (var templateStream = new MemoryStream(templateBytes))
                using (var workbook = new XLWorkbook(templateStream))
                {
                    foreach (var sheetData in templateData)
                    {
                        IXLWorksheet worksheet;
                        if (!workbook.TryGetWorksheet(sheetData.Key, out worksheet))
                        {
                            worksheet = workbook.Worksheets.Add(sheetData.Key);
                        }
                        FillSheet(worksheet, GetHeaders(worksheet, sheetData.Key, sheetData.Value), sheetData.Value);
                    }

                    using (var resultStream = new MemoryStream())
                    {
                        workbook.SaveAs(resultStream);
                        return resultStream.ToArray();
                    }
                }
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
                return null;
            }
        }

        private List<string> GetHeaders(IXLWorksheet worksheet, string sheetName, List<ReportItem> items)
        {
            List<string> headers;
            if (_ColumnHeaderNameOverrides.TryGetValue(sheetName, out headers))
            {
                return headers;
            }

            headers = worksheet.Row(1).CellsUsed().Select(x => x.GetString()).ToList();
            foreach (string name in items.SelectMany(x => x.Parameters.Keys))
            {
                if (!headers.Contains(name))
                {
                    headers.Add(name);
                }
            }
            return headers;
        }

        private static void FillSheet(IXLWorksheet worksheet, List<string> headers, List<ReportItem> items)
        {
            for (int column = 0; column < headers.Count; column++)
            {
                worksheet.Cell(1, column + 1).Value = headers[column];
            }

            int row = 2;
            foreach (ReportItem item in items)
            {
                for (int column = 0; column < headers.Count; column++)
                {
                    object value;
                    if (item.Parameters.TryGetValue(headers[column], out value) && value != null)
                    {
                        worksheet.Cell(row, column + 1).Value = value;
                    }
                }
                row++;
            }
        }
    }
}

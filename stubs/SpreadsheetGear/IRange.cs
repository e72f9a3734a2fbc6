// Stand-in for the commercial SpreadsheetGear library: a range of cells (values, sub-ranges, data tables) over a ClosedXML worksheet.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using ClosedXML.Excel;
using ExcelNumberFormat;
using SpreadsheetGear.Data;

namespace SpreadsheetGear
{
    public interface IRange
    {
        /// <summary>
        /// One cell, 0-based from the top-left of this range.
        /// </summary>
        IRange this[int row, int column] { get; }

        /// <summary>
        /// A block of cells, 0-based from the top-left of this range, both corners included.
        /// </summary>
        IRange this[int row1, int column1, int row2, int column2] { get; }

        /// <summary>
        /// The top-left cell's value: a double for numbers and dates, a string, a bool, or null
        /// when empty. Formulas give their result, recalculated after any cell changes.
        /// </summary>
        object Value { get; set; }

        /// <summary>
        /// The first row gives the column names; each further row is one data row.
        /// </summary>
        DataTable GetDataTable(GetDataFlags flags);
    }

    /// <summary>
    /// Rows and columns here are 1-based, as ClosedXML counts them.
    /// </summary>
    internal class Range : IRange
    {
        private readonly IXLWorksheet m_Worksheet;
        private readonly int m_Row1;
        private readonly int m_Column1;
        private readonly int m_Row2;
        private readonly int m_Column2;

        public Range(IXLWorksheet worksheet, int row1, int column1, int row2, int column2)
        {
            m_Worksheet = worksheet;
            m_Row1 = row1;
            m_Column1 = column1;
            m_Row2 = row2;
            m_Column2 = column2;
        }

        public IRange this[int row, int column]
        {
            get { return this[row, column, row, column]; }
        }

        public IRange this[int row1, int column1, int row2, int column2]
        {
            get { return new Range(m_Worksheet, m_Row1 + row1, m_Column1 + column1, m_Row1 + row2, m_Column1 + column2); }
        }

        public object Value
        {
            get
            {
                object value = m_Worksheet.Cell(m_Row1, m_Column1).Value;
                if (value is string && ((string)value).Length == 0)
                {
                    return null;
                }
                if (value is DateTime)
                {
                    return ((DateTime)value).ToOADate();
                }
                if (value is TimeSpan)
                {
                    return ((TimeSpan)value).TotalDays;
                }
                return value;
            }
            set
            {
                IXLCell cell = m_Worksheet.Cell(m_Row1, m_Column1);
                if (value == null)
                {
                    cell.Clear(XLClearOptions.Contents);
                }
                else if (value is string)
                {
                    // Text stays text: no number or formula is read out of it.
                    cell.SetValue((string)value);
                    cell.DataType = XLDataType.Text;
                }
                else if (value is bool)
                {
                    cell.SetValue((bool)value);
                }
                else if (value is DateTime)
                {
                    cell.SetValue((DateTime)value);
                }
                else if (value is IConvertible)
                {
                    cell.SetValue(Convert.ToDouble(value));
                }
                else
                {
                    cell.SetValue(value.ToString());
                }
            }
        }

        public DataTable GetDataTable(GetDataFlags flags)
        {
            DataTable dataTable = new DataTable();
            for (int column = m_Column1; column <= m_Column2; column++)
            {
                dataTable.Columns.Add(Text(m_Row1, column), typeof(string));
            }

            for (int row = m_Row1 + 1; row <= m_Row2; row++)
            {
                DataRow dataRow = dataTable.NewRow();
                for (int column = m_Column1; column <= m_Column2; column++)
                {
                    dataRow[column - m_Column1] = Text(row, column);
                }
                dataTable.Rows.Add(dataRow);
            }

            return dataTable;
        }

        /// <summary>
        /// The cell's text as shown, its number format applied. ClosedXML 0.95.4's own
        /// GetFormattedString calls a method that the served ExcelNumberFormat no longer has, so
        /// the format is applied here.
        /// </summary>
        private string Text(int row, int column)
        {
            IXLCell cell = m_Worksheet.Cell(row, column);
            object value = cell.Value;
            if (value is bool)
            {
                return (bool)value ? "TRUE" : "FALSE";
            }
            if (value is string)
            {
                return (string)value;
            }

            string format = cell.Style.NumberFormat.Format;
            if (string.IsNullOrWhiteSpace(format))
            {
                BuiltInFormats.TryGetValue(cell.Style.NumberFormat.NumberFormatId, out format);
            }
            NumberFormat numberFormat = new NumberFormat(string.IsNullOrEmpty(format) ? "General" : format);
            return numberFormat.IsValid ? numberFormat.Format(value, CultureInfo.CurrentCulture) : Convert.ToString(value, CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// The number formats that a workbook names by id only (ECMA-376, 18.8.30).
        /// </summary>
        private static readonly Dictionary<int, string> BuiltInFormats = new Dictionary<int, string>
        {
            { 0, "General" }, { 1, "0" }, { 2, "0.00" }, { 3, "#,##0" }, { 4, "#,##0.00" },
            { 9, "0%" }, { 10, "0.00%" }, { 11, "0.00E+00" }, { 12, "# ?/?" }, { 13, "# ??/??" },
            { 14, "m/d/yyyy" }, { 15, "d-mmm-yy" }, { 16, "d-mmm" }, { 17, "mmm-yy" },
            { 18, "h:mm AM/PM" }, { 19, "h:mm:ss AM/PM" }, { 20, "h:mm" }, { 21, "h:mm:ss" },
            { 22, "m/d/yyyy h:mm" }, { 37, "#,##0 ;(#,##0)" }, { 38, "#,##0 ;[Red](#,##0)" },
            { 39, "#,##0.00;(#,##0.00)" }, { 40, "#,##0.00;[Red](#,##0.00)" }, { 45, "mm:ss" },
            { 46, "[h]:mm:ss" }, { 47, "mmss.0" }, { 48, "##0.0E+0" }, { 49, "@" }
        };
    }
}

/*
 * Maps one worksheet column name, ExcelName, to the property Name used on exported row objects.
 */
namespace Calrerel.Common.Excel
{
    public class ExportDefinition
    {
        public ExportDefinition()
        {
        }

        public ExportDefinition(string excelName, string name)
        {
            this.ExcelName = excelName;
            this.Name = name;
        }

        public string ExcelName { get; set; }
        public string Name { get; set; }
    }
}

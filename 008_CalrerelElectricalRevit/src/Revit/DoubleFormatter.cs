/*
 * Formats a number as a length with the Units object given at construction, through Revit's
 * UnitFormatUtils.
 */
using Autodesk.Revit.DB;
using Calrerel.MepSystems.Strings;

namespace Calrerel.Electrical.Revit.Revit
{
    public class DoubleFormatter : IDoubleFormatter
    {
        private readonly Units _units;

        public DoubleFormatter(Units units)
        {
            _units = units;
        }

        public string Format(double value) => UnitFormatUtils.Format(_units, new ForgeTypeId("autodesk.spec.aec:length"), value, false);
    }
}

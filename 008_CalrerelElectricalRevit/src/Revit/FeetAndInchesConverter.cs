/*
 * Turns a numeric value into Revit length text using the document's units, read on each call;
 * conversion back is not supported and always throws.
 */
using System;
using Autodesk.Revit.DB;
using Calrerel.MepSystems.UI.Converters;


namespace Calrerel.Electrical.Revit.Revit
{
    class FeetAndInchesConverter : IFeetAndInchesConverter
    {
        private readonly Document _document;

        public FeetAndInchesConverter(Document document)
        {
            if (document is null)
            {
                throw new ArgumentNullException(nameof(document));
            }
            _document = document;
        }

        public string Convert(object value, bool ignoreZeros)
        {
            double fValue = System.Convert.ToDouble(value);
            if ((fValue == 0) && ignoreZeros) return string.Empty;
            return _document is not null ?
                UnitFormatUtils.Format(_document.GetUnits(), new ForgeTypeId("autodesk.spec.aec:length"), fValue, false) :
                fValue.ToString("F3");
        }

        public double ConvertBack(object value)
        {
            throw new NotSupportedException();
        }
    }
}

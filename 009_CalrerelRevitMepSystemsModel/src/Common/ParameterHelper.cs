using Autodesk.Revit.DB;
using System;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Calrerel.Revit.Common
{
    /// <summary>
    /// Reads, writes and compares parameter values by their storage type, and creates the project's
    /// shared parameters. Text forms of values are invariant: integers and element ids as whole
    /// numbers, doubles in internal units (feet, radians).
    /// </summary>
    public static class ParameterHelper
    {
        private const double Tolerance = 1e-9;

        /// <summary>
        /// The element's parameter with this name, or null.
        /// </summary>
        public static Parameter LookupParameter(Element element, string parameterName)
        {
            if (element == null || string.IsNullOrEmpty(parameterName))
                return null;
            return element.LookupParameter(parameterName);
        }

        /// <summary>
        /// The value of the named parameter as text; false (and an empty value) when the element has
        /// no such parameter.
        /// </summary>
        public static bool LookupParameterValue(Element element, string parameterName, out string value)
        {
            value = string.Empty;
            Parameter parameter = LookupParameter(element, parameterName);
            if (parameter == null)
                return false;
            value = parameter.GetParameterValue();
            return true;
        }

        /// <summary>
        /// The value of the named parameter as a number; false (and 0) when there is no such parameter
        /// or its value is not a number.
        /// </summary>
        public static bool LookupParameterValueAsDouble(Element element, string parameterName, out double value)
        {
            value = 0;
            Parameter parameter = LookupParameter(element, parameterName);
            if (parameter == null || !parameter.HasValue)
                return false;
            switch (parameter.StorageType)
            {
                case StorageType.Double:
                    value = parameter.AsDouble();
                    return true;
                case StorageType.Integer:
                    value = parameter.AsInteger();
                    return true;
                case StorageType.String:
                    return double.TryParse(parameter.AsString(), NumberStyles.Float, CultureInfo.InvariantCulture, out value);
                default:
                    return false;
            }
        }

        /// <summary>
        /// The value of the named parameter as a whole number; false (and 0) when there is no such
        /// parameter or its value is not a whole number.
        /// </summary>
        public static bool LookupParameterValueAsInteger(Element element, string parameterName, out int value)
        {
            value = 0;
            Parameter parameter = LookupParameter(element, parameterName);
            if (parameter == null || !parameter.HasValue)
                return false;
            switch (parameter.StorageType)
            {
                case StorageType.Integer:
                    value = parameter.AsInteger();
                    return true;
                case StorageType.ElementId:
                    value = parameter.AsElementId().IntegerValue;
                    return true;
                case StorageType.String:
                    return int.TryParse(parameter.AsString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
                default:
                    return false;
            }
        }

        /// <summary>
        /// The value as text by storage type; empty when the parameter has no value.
        /// </summary>
        public static string GetParameterValue(this Parameter parameter)
        {
            if (parameter == null || !parameter.HasValue)
                return string.Empty;
            switch (parameter.StorageType)
            {
                case StorageType.String:
                    return parameter.AsString() ?? string.Empty;
                case StorageType.Integer:
                    return parameter.AsInteger().ToString(CultureInfo.InvariantCulture);
                case StorageType.Double:
                    return parameter.AsDouble().ToString("R", CultureInfo.InvariantCulture);
                case StorageType.ElementId:
                    return parameter.AsElementId().IntegerValue.ToString(CultureInfo.InvariantCulture);
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Writes text in the form GetParameterValue gives; false when the parameter is read-only or the
        /// text is not a value of its storage type (the parameter keeps its value).
        /// </summary>
        public static bool SetParameterValue(this Parameter parameter, string value)
        {
            if (parameter == null || parameter.IsReadOnly)
                return false;
            switch (parameter.StorageType)
            {
                case StorageType.String:
                    return parameter.Set(value ?? string.Empty);
                case StorageType.Integer:
                    int i;
                    return int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out i) && parameter.Set(i);
                case StorageType.Double:
                    double d;
                    return double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out d) && parameter.Set(d);
                case StorageType.ElementId:
                    int id;
                    return int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out id) && parameter.Set(new ElementId(id));
                default:
                    return false;
            }
        }

        /// <summary>
        /// True when the parameter holds this value: text compared as is, numbers and ids compared
        /// after parsing the text. Text that is not a value of the storage type never matches.
        /// </summary>
        public static bool CompareParameterValues(Parameter parameter, string value)
        {
            if (parameter == null)
                return false;
            switch (parameter.StorageType)
            {
                case StorageType.String:
                    return (parameter.AsString() ?? string.Empty) == (value ?? string.Empty);
                case StorageType.Integer:
                    int i;
                    return int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out i) && parameter.HasValue && parameter.AsInteger() == i;
                case StorageType.Double:
                    double d;
                    return double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out d) && parameter.HasValue && Math.Abs(parameter.AsDouble() - d) < Tolerance;
                case StorageType.ElementId:
                    int id;
                    return int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out id) && parameter.AsElementId().IntegerValue == id;
                default:
                    return false;
            }
        }

        /// <summary>
        /// True when the parameter holds this number (within 1e-9 for doubles; text is parsed).
        /// </summary>
        public static bool CompareParameterValues(Parameter parameter, double value)
        {
            if (parameter == null || !parameter.HasValue)
                return false;
            switch (parameter.StorageType)
            {
                case StorageType.Double:
                    return Math.Abs(parameter.AsDouble() - value) < Tolerance;
                case StorageType.Integer:
                    return Math.Abs(parameter.AsInteger() - value) < Tolerance;
                case StorageType.String:
                    double d;
                    return double.TryParse(parameter.AsString(), NumberStyles.Float, CultureInfo.InvariantCulture, out d) && Math.Abs(d - value) < Tolerance;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Copies every value the source has onto the same parameter of the target (shared ones by
        /// GUID, others by name) where the target's is writable and of the same storage type.
        /// </summary>
        public static void CloneParameterValues(Element fromElement, Element toElement)
        {
            foreach (Parameter source in fromElement.Parameters)
            {
                if (!source.HasValue)
                    continue;
                Parameter target = toElement.Parameters.Cast<Parameter>().FirstOrDefault(p =>
                    source.IsShared ? p.IsShared && p.GUID == source.GUID : !p.IsShared && p.Definition.Name == source.Definition.Name);
                if (target == null || target.IsReadOnly || target.StorageType != source.StorageType)
                    continue;
                switch (source.StorageType)
                {
                    case StorageType.String:
                        target.Set(source.AsString());
                        break;
                    case StorageType.Integer:
                        target.Set(source.AsInteger());
                        break;
                    case StorageType.Double:
                        target.Set(source.AsDouble());
                        break;
                    case StorageType.ElementId:
                        target.Set(source.AsElementId());
                        break;
                }
            }
        }

        /// <summary>
        /// Creates a shared parameter (through a temporary shared parameter file, leaving the user's
        /// file setting as it was) and binds it to the categories as an instance parameter.
        /// </summary>
        public static bool CreateParameter(Document document, string parameterName, string groupName, ForgeTypeId forgeTypeId, Guid parameterGuid, string description, bool userModifiable, bool visible, CategorySet categories, BuiltInParameterGroup builtInParameterGroup)
        {
            var application = document.Application;
            string originalFile = application.SharedParametersFilename;
            string tempFile = Path.Combine(Path.GetTempPath(), "Calrerel.SharedParameters." + Guid.NewGuid().ToString("N") + ".txt");
            try
            {
                application.SharedParametersFilename = tempFile;
                DefinitionFile file = application.OpenSharedParameterFile();
                if (file == null)
                    return false;
                DefinitionGroup group = file.Groups.get_Item(groupName) ?? file.Groups.Create(groupName);
                Definition definition = group.Definitions.get_Item(parameterName);
                if (definition == null)
                {
                    var options = new ExternalDefinitionCreationOptions(parameterName, forgeTypeId)
                    {
                        GUID = parameterGuid,
                        Description = description,
                        UserModifiable = userModifiable,
                        Visible = visible
                    };
                    definition = group.Definitions.Create(options);
                }
                Binding binding = application.Create.NewInstanceBinding(categories);
                return document.ParameterBindings.Insert(definition, binding, builtInParameterGroup);
            }
            finally
            {
                application.SharedParametersFilename = originalFile;
                if (File.Exists(tempFile))
                    File.Delete(tempFile);
            }
        }

        /// <summary>
        /// Adds the categories to the binding of the project parameter with this name.
        /// </summary>
        public static void ApplyCategoriesToParameter(Document document, string parameterName, CategorySet categories)
        {
            DefinitionBindingMapIterator iterator = document.ParameterBindings.ForwardIterator();
            while (iterator.MoveNext())
            {
                if (iterator.Key.Name != parameterName)
                    continue;
                var binding = iterator.Current as ElementBinding;
                if (binding == null)
                    return;
                CategorySet merged = document.Application.Create.NewCategorySet();
                foreach (Category category in binding.Categories)
                    merged.Insert(category);
                foreach (Category category in categories)
                    merged.Insert(category);
                Binding newBinding = binding is TypeBinding
                    ? (Binding)document.Application.Create.NewTypeBinding(merged)
                    : document.Application.Create.NewInstanceBinding(merged);
                document.ParameterBindings.ReInsert(iterator.Key, newBinding);
                return;
            }
        }

        /// <summary>
        /// True when a project parameter with this name is bound in the document.
        /// </summary>
        public static bool ProjectParameterExists(Document document, string parameterName)
        {
            DefinitionBindingMapIterator iterator = document.ParameterBindings.ForwardIterator();
            while (iterator.MoveNext())
            {
                if (iterator.Key.Name == parameterName)
                    return true;
            }
            return false;
        }
    }
}

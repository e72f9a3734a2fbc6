// Stand-in for the CAD host's API (RevitAPI.dll): parameters and their definitions; a value per storage type.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Autodesk.Revit.DB
{
    public enum StorageType { None, Integer, Double, String, ElementId }

    public abstract class Definition
    {
        protected Definition(string name) { Name = name; }
        public string Name { get; }
        /// <summary>Spec of the value (e.g. <see cref="SpecTypeId.Length"/>); string/int/id specs when not set.</summary>
        internal ForgeTypeId DataType { get; set; }
        public ForgeTypeId GetDataType() => DataType ?? new ForgeTypeId("");
    }

    public class InternalDefinition : Definition
    {
        internal InternalDefinition(string name, StorageType st) : base(name) { StorageType = st; }
        internal StorageType StorageType;
        internal BuiltInParameter BuiltInParameter { get; set; } = BuiltInParameter.INVALID;
        /// <summary>The parameter element's id for a project or shared parameter bound in a document (set by <see cref="BindingMap"/>).</summary>
        internal ElementId m_id;
        public ElementId Id => BuiltInParameter != BuiltInParameter.INVALID ? new ElementId((int)BuiltInParameter) : m_id ?? ElementId.InvalidElementId;
    }

    public class Parameter
    {
        private object m_value;
        private bool m_hasValue;

        internal Parameter(Element owner, Definition def, StorageType st) { Element = owner; Definition = def; StorageType = st; }
        internal Element Element { get; }
        public Definition Definition { get; }
        public StorageType StorageType { get; }
        public bool IsReadOnly { get; set; }
        public bool IsShared { get; internal set; }
        public Guid GUID { get; internal set; }
        public bool HasValue => Computed != null || m_hasValue;
        public ElementId Id => Definition is InternalDefinition d && d.Id != ElementId.InvalidElementId ? d.Id : new ElementId(Element.m_params.IndexOf(this) + 1);
        internal BuiltInParameter BuiltIn => Definition is InternalDefinition d ? d.BuiltInParameter : BuiltInParameter.INVALID;
        internal Func<object> Computed;
        /// <summary>Runs after the value is written (e.g. a conduit diameter resizes its connectors).</summary>
        internal Action Changed;

        private object Raw => Computed != null ? Computed() : m_hasValue ? m_value : null;
        public string AsString() => StorageType == StorageType.String ? (string)Raw : null;
        public double AsDouble() => StorageType == StorageType.Double && Raw != null ? (double)Raw : 0.0;
        public int AsInteger() => StorageType == StorageType.Integer && Raw != null ? (int)Raw : 0;
        public ElementId AsElementId() => StorageType == StorageType.ElementId && Raw != null ? (ElementId)Raw : ElementId.InvalidElementId;

        /// <summary>The value as shown to the user: lengths in inches or millimetres after the document's units, others as written.</summary>
        public string AsValueString()
        {
            switch (StorageType)
            {
                case StorageType.String: return AsString();
                case StorageType.Integer: return !HasValue ? null : Definition.GetDataType() == SpecTypeId.Boolean.YesNo ? (AsInteger() != 0 ? "Yes" : "No") : AsInteger().ToString(CultureInfo.InvariantCulture);
                case StorageType.ElementId:
                    var e = Element?.Document?.GetElement(AsElementId());
                    return e != null ? e.Name : HasValue ? AsElementId().ToString() : null;
                case StorageType.Double:
                    if (!HasValue) return null;
                    return UnitFormat.Format(Element?.Document, Definition.GetDataType(), AsDouble());
            }
            return null;
        }

        /// <summary>Writes a value the host keeps up to date itself (read-only to callers).</summary>
        internal bool Force(object v) { bool ro = IsReadOnly; IsReadOnly = false; try { return Write(v); } finally { IsReadOnly = ro; } }
        private bool Write(object v)
        {
            if (IsReadOnly) return false;
            object old = m_value; bool had = m_hasValue;
            Element?.Track(() => { m_value = old; m_hasValue = had; Changed?.Invoke(); }, Id);
            m_value = v; m_hasValue = true;
            Changed?.Invoke();
            return true;
        }
        public bool Set(string value) => StorageType == StorageType.String && Write(value);
        public bool Set(double value) => StorageType == StorageType.Double ? Write(value) : StorageType == StorageType.Integer && Write((int)value);
        public bool Set(int value) => StorageType == StorageType.Integer ? Write(value) : StorageType == StorageType.Double && Write((double)value);
        public bool Set(ElementId value) => StorageType == StorageType.ElementId && Write(value);
    }
}

// Stand-in for the CAD host's API (RevitAPI.dll): family documents (family manager, types, parameters) and loading families into a project.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class FamilyParameter
    {
        internal FamilyParameter(string name, StorageType st, Guid? guid, bool isInstance) { Definition = new InternalDefinition(name, st); StorageType = st; GUID = guid ?? Guid.Empty; IsShared = guid.HasValue; IsInstance = isInstance; }
        internal Definition Definition { get; }
        internal StorageType StorageType { get; }
        internal Guid GUID { get; }
        internal bool IsShared { get; }
        internal bool IsInstance { get; }
    }

    internal class FamilyType
    {
        internal readonly Dictionary<FamilyParameter, object> m_values = new Dictionary<FamilyParameter, object>();
        internal FamilyType(string name) { Name = name; }
        internal string Name { get; }
    }

    /// <summary>The types and parameters of a family document; values are kept per type.</summary>
    public class FamilyManager
    {
        private readonly Document m_doc;
        internal readonly List<FamilyParameter> m_params = new List<FamilyParameter>();
        internal readonly List<FamilyType> m_types = new List<FamilyType>();
        internal FamilyManager(Document d) { m_doc = d; }
        private FamilyType CurrentType { get; set; }
        internal FamilyParameter get_Parameter(string name) => m_params.FirstOrDefault(p => p.Definition.Name == name);
        public FamilyParameter get_Parameter(Guid guid) => m_params.FirstOrDefault(p => p.IsShared && p.GUID == guid);
        /// <summary>Adds a parameter (the loader's way to define a family).</summary>
        internal FamilyParameter AddParameter(string name, StorageType st, Guid? guid, bool isInstance)
        {
            var p = new FamilyParameter(name, st, guid, isInstance);
            m_params.Add(p);
            m_doc.RecordUndo(() => m_params.Remove(p));
            return p;
        }
        /// <summary>A new type holding the current type's values; it becomes current. A taken name throws.</summary>
        public void NewType(string typeName)
        {
            if (m_types.Any(t => t.Name == typeName)) throw new Autodesk.Revit.Exceptions.ArgumentException("The type name is already in use.");
            var t = new FamilyType(typeName);
            if (CurrentType != null) foreach (var kv in CurrentType.m_values) t.m_values[kv.Key] = kv.Value;
            var prev = CurrentType;
            m_types.Add(t);
            CurrentType = t;
            m_doc.RecordUndo(() => { m_types.Remove(t); CurrentType = prev; });
        }
        private void SetValue(FamilyParameter p, object v)
        {
            if (p == null) throw new Autodesk.Revit.Exceptions.ArgumentNullException("familyParameter");
            if (CurrentType == null) throw new Autodesk.Revit.Exceptions.InvalidOperationException("The family has no current type.");
            var t = CurrentType; bool had = t.m_values.TryGetValue(p, out var old);
            m_doc.RecordUndo(() => { if (had) t.m_values[p] = old; else t.m_values.Remove(p); });
            t.m_values[p] = v;
        }
        public void Set(FamilyParameter p, ElementId value) => SetValue(p, value);
        internal void Set(FamilyParameter p, double value) => SetValue(p, value);
        internal void Set(FamilyParameter p, int value) => SetValue(p, value);
        internal void Set(FamilyParameter p, string value) => SetValue(p, value);
    }

    public partial class ElementType
    {
        /// <summary>A copy of this type under a new name with the same parameter values.</summary>
        public virtual ElementType Duplicate(string name)
        {
            if (Document.AllElements().OfType<ElementType>().Any(t => t.GetType() == GetType() && t.Name == name && t.Category?.Id == Category?.Id && t.FamilyName == FamilyName))
                throw new Autodesk.Revit.Exceptions.ArgumentException("The name is already in use.");
            var copy = (ElementType)MemberwiseClone();
            copy.ResetCopy();
            Document.AddElement(copy);
            foreach (var p in m_params) copy.CopyParameter(p);
            copy.Name = name;
            return copy;
        }
    }

    public partial class Element
    {
        /// <summary>Gives a member-wise copy its own parameter and entity tables.</summary>
        internal void ResetCopy() { m_params = new List<Parameter>(); m_entities = new Dictionary<Guid, ExtensibleStorage.Entity>(); }
        internal void CopyParameter(Parameter from)
        {
            var p = new Parameter(this, from.Definition, from.StorageType) { IsReadOnly = from.IsReadOnly, IsShared = from.IsShared, GUID = from.GUID };
            m_params.Add(p);
            if (!from.HasValue || from.Computed != null) return;
            bool ro = p.IsReadOnly; p.IsReadOnly = false;
            switch (from.StorageType)
            {
                case StorageType.String: p.Set(from.AsString()); break;
                case StorageType.Double: p.Set(from.AsDouble()); break;
                case StorageType.Integer: p.Set(from.AsInteger()); break;
                case StorageType.ElementId: p.Set(from.AsElementId()); break;
            }
            p.IsReadOnly = ro;
        }
    }

    public partial class Document
    {
        private FamilyManager m_familyManager;
        /// <summary>Only a family document has one.</summary>
        public FamilyManager FamilyManager => IsFamilyDocument ? (m_familyManager ?? (m_familyManager = new FamilyManager(this))) : null;
        /// <summary>Category and part type of the family this family document defines.</summary>
        internal BuiltInCategory FamilyCategory { get; set; } = BuiltInCategory.INVALID;
        internal PartType FamilyPartType { get; set; } = PartType.Normal;

        /// <summary>
        /// Loads this family document into <paramref name="target"/>: one family named after the document's title with a symbol per type
        /// carrying the type's values. A family already there is updated only when the options say so. Families nested in this one
        /// come along (as shared nested families do), and nested-type values point at their copies.
        /// </summary>
        public Family LoadFamily(Document target, IFamilyLoadOptions options)
        {
            if (!IsFamilyDocument) throw new Autodesk.Revit.Exceptions.InvalidOperationException("The document is not a family document.");
            // outside a transaction the load runs in its own one in the target, as the host's does
            if (!target.IsModifiable)
                using (var tr = new Transaction(target, "Load Family")) { tr.Start(); var loaded = LoadFamily(target, options); tr.Commit(); return loaded; }
            var fam = target.AllElements().OfType<Family>().FirstOrDefault(f => f.Name == Title);
            bool overwrite = true;
            if (fam != null)
            {
                bool inUse = target.AllElements().OfType<FamilyInstance>().Any(i => i.Symbol?.Family == fam);
                if (options != null && !options.OnFamilyFound(inUse, out overwrite)) return fam;
            }
            fam = fam ?? Family.Create(target, Title, FamilyCategory, FamilyPartType);
            var nested = new Dictionary<ElementId, ElementId>();
            foreach (FamilySymbol s in AllElements().OfType<FamilySymbol>())
            {
                var nf = target.AllElements().OfType<Family>().FirstOrDefault(f => f.Name == s.Family.Name) ?? Family.Create(target, s.Family.Name, s.Family.FamilyCategory?.BuiltInCategory ?? BuiltInCategory.INVALID);
                nested[s.Id] = (target.AllElements().OfType<FamilySymbol>().FirstOrDefault(x => x.Family == nf && x.Name == s.Name) ?? FamilySymbol.Create(target, nf, s.Name)).Id;
            }
            foreach (var t in FamilyManager.m_types)
            {
                var sym = target.AllElements().OfType<FamilySymbol>().FirstOrDefault(s => s.Family == fam && s.Name == t.Name) ?? FamilySymbol.Create(target, fam, t.Name);
                foreach (var fp in FamilyManager.m_params.Where(p => !p.IsInstance))
                {
                    var p = sym.m_params.FirstOrDefault(x => x.Definition.Name == fp.Definition.Name);
                    if (p == null) { p = new Parameter(sym, fp.Definition, fp.StorageType) { IsShared = fp.IsShared, GUID = fp.GUID }; sym.m_params.Add(p); }
                    else if (!overwrite) continue;
                    if (!t.m_values.TryGetValue(fp, out var v)) continue;
                    if (v is ElementId id) p.Set(nested.TryGetValue(id, out var n) ? n : id); else if (v is double d) p.Set(d); else if (v is int i) p.Set(i); else p.Set(v as string);
                }
            }
            return fam;
        }
        /// <summary>Opens the family file and loads it; false when the family is already loaded.</summary>
        public bool LoadFamily(string filename, out Family family)
        {
            var fdoc = ModelFile.Load(Application, filename);
            bool had = AllElements().OfType<Family>().Any(f => f.Name == fdoc.Title);
            family = fdoc.LoadFamily(this, null);
            fdoc.Close(false);
            return !had;
        }
    }
}

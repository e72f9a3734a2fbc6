// Stand-in for the CAD host's API (RevitAPI.dll): shared parameter files, definitions and the document's binding map.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// ExternalDefinition is internal here, and so are its GUID, Description, Visible and
    /// UserModifiable; in Revit it is a public class whose callers can read those members.
    /// </summary>
    internal class ExternalDefinition : Definition
    {
        internal ExternalDefinition(string name, Guid guid, ForgeTypeId type) : base(name) { GUID = guid; DataType = type; }
        internal Guid GUID { get; }
        internal string Description { get; set; } = "";
        internal bool Visible { get; set; } = true;
        internal bool UserModifiable { get; set; } = true;
    }

    public class ExternalDefinitionCreationOptions
    {
        public ExternalDefinitionCreationOptions(string name, ForgeTypeId dataType) { Name = name; Type = dataType; }
        internal string Name { get; set; }
        internal ForgeTypeId Type { get; set; }
        public Guid GUID { get; set; } = Guid.Empty;
        public string Description { get; set; } = "";
        public bool Visible { get; set; } = true;
        public bool UserModifiable { get; set; } = true;
    }

    public class Definitions
    {
        private readonly DefinitionGroup m_group;
        internal readonly List<ExternalDefinition> m_list = new List<ExternalDefinition>();
        internal Definitions(DefinitionGroup g) { m_group = g; }
        public Definition get_Item(string name) => m_list.FirstOrDefault(d => d.Name == name);
        /// <summary>Adds the definition and writes the file; a name already in the group throws.</summary>
        public Definition Create(ExternalDefinitionCreationOptions o)
        {
            if (get_Item(o.Name) != null) throw new Autodesk.Revit.Exceptions.ArgumentException("A definition of this name exists in the group.");
            var d = new ExternalDefinition(o.Name, o.GUID == Guid.Empty ? Guid.NewGuid() : o.GUID, o.Type) { Description = o.Description ?? "", Visible = o.Visible, UserModifiable = o.UserModifiable };
            m_list.Add(d);
            m_group.File.Write();
            return d;
        }
    }

    public class DefinitionGroup
    {
        internal DefinitionGroup(DefinitionFile f, int id, string name) { File = f; Id = id; Name = name; Definitions = new Definitions(this); }
        internal readonly DefinitionFile File; internal readonly int Id;
        /// <summary>
        /// Name is internal in this stub, while Revit exposes DefinitionGroup.Name publicly.
        /// </summary>
        internal string Name { get; }
        public Definitions Definitions { get; }
    }

    public class DefinitionGroups
    {
        private readonly DefinitionFile m_file;
        internal readonly List<DefinitionGroup> m_list = new List<DefinitionGroup>();
        internal DefinitionGroups(DefinitionFile f) { m_file = f; }
        public DefinitionGroup get_Item(string name) => m_list.FirstOrDefault(g => g.Name == name);
        public DefinitionGroup Create(string name)
        {
            if (get_Item(name) != null) throw new Autodesk.Revit.Exceptions.ArgumentException("A group of this name exists.");
            var g = new DefinitionGroup(m_file, m_list.Count == 0 ? 1 : m_list.Max(x => x.Id) + 1, name);
            m_list.Add(g);
            m_file.Write();
            return g;
        }
    }

    /// <summary>A shared parameter file: tab separated lines of *META/META, *GROUP/GROUP, *PARAM/PARAM records.</summary>
    public class DefinitionFile
    {
        private DefinitionFile(string path) { Filename = path; Groups = new DefinitionGroups(this); }
        /// <summary>
        /// Filename is internal here; Revit's DefinitionFile exposes it publicly.
        /// </summary>
        internal string Filename { get; }
        public DefinitionGroups Groups { get; }

        /// <summary>Reads the file; a missing file is created empty, an empty name gives null.</summary>
        internal static DefinitionFile Open(string path)
        {
            if (string.IsNullOrEmpty(path)) return null;
            var f = new DefinitionFile(path);
            if (!File.Exists(path)) { f.Write(); return f; }
            var groups = new Dictionary<string, DefinitionGroup>();
            foreach (var line in File.ReadAllLines(path))
            {
                var c = line.Split('\t');
                if (c[0] == "GROUP" && c.Length >= 3) { var g = new DefinitionGroup(f, int.Parse(c[1]), c[2]); f.Groups.m_list.Add(g); groups[c[1]] = g; }
                else if (c[0] == "PARAM" && c.Length >= 6 && groups.TryGetValue(c[5], out var g))
                    g.Definitions.m_list.Add(new ExternalDefinition(c[2], Guid.Parse(c[1]), TypeOf(c[3]))
                    { Visible = c.Length <= 6 || c[6] != "0", Description = c.Length > 7 ? c[7] : "", UserModifiable = c.Length <= 8 || c[8] != "0" });
            }
            return f;
        }
        private static readonly string[][] s_types = { new[] { "TEXT", "autodesk.spec:spec.string-2.0.0" }, new[] { "LENGTH", "autodesk.spec.aec:length-2.0.0" }, new[] { "YESNO", "autodesk.spec:spec.bool-1.0.0" }, new[] { "INTEGER", "autodesk.spec:spec.int64-2.0.0" }, new[] { "NUMBER", "autodesk.spec:number-2.0.0" }, new[] { "ANGLE", "autodesk.spec.aec:angle-2.0.0" } };
        private static ForgeTypeId TypeOf(string s) => new ForgeTypeId(s_types.FirstOrDefault(t => t[0] == s)?[1] ?? s);
        private static string NameOf(ForgeTypeId t) => s_types.FirstOrDefault(x => new ForgeTypeId(x[1]) == t)?[0] ?? t?.TypeId ?? "TEXT";
        internal void Write()
        {
            var sb = new StringBuilder();
            sb.AppendLine("# This is a shared parameter file.").AppendLine("*META\tVERSION\tMINVERSION").AppendLine("META\t2\t1").AppendLine("*GROUP\tID\tNAME");
            foreach (var g in Groups.m_list) sb.AppendLine("GROUP\t" + g.Id + "\t" + g.Name);
            sb.AppendLine("*PARAM\tGUID\tNAME\tDATATYPE\tDATACATEGORY\tGROUP\tVISIBLE\tDESCRIPTION\tUSERMODIFIABLE");
            foreach (var g in Groups.m_list)
                foreach (var d in g.Definitions.m_list)
                    sb.AppendLine(string.Join("\t", "PARAM", d.GUID.ToString(), d.Name, NameOf(d.GetDataType()), "", g.Id.ToString(), d.Visible ? "1" : "0", d.Description, d.UserModifiable ? "1" : "0"));
            File.WriteAllText(Filename, sb.ToString());
        }
    }

    public abstract class Binding { }
    public abstract class ElementBinding : Binding
    {
        protected ElementBinding(CategorySet c) { Categories = c; }
        public CategorySet Categories { get; set; }
    }
    /// <summary>
    /// InstanceBinding is internal here, unlike Revit, where it is a public class; TypeBinding's
    /// constructor is internal, while Revit's is public.
    /// </summary>
    internal class InstanceBinding : ElementBinding { public InstanceBinding(CategorySet c) : base(c) { } }
    public class TypeBinding : ElementBinding { internal TypeBinding(CategorySet c) : base(c) { } }

    /// <summary>Project and shared parameters bound to categories; bound elements get the parameter, now and when added later.</summary>
    public class BindingMap
    {
        private readonly Document m_doc;
        internal readonly List<KeyValuePair<Definition, ElementBinding>> m_map = new List<KeyValuePair<Definition, ElementBinding>>();
        /// <summary>The project's own definition (with the parameter element's id) of each bound shared parameter, as the iterators give it.</summary>
        private readonly Dictionary<Definition, InternalDefinition> m_internal = new Dictionary<Definition, InternalDefinition>();
        internal BindingMap(Document d) { m_doc = d; }
        private int IndexOf(Definition d) => m_map.FindIndex(kv => kv.Key == d || kv.Key.Name == d.Name);
        /// <summary>
        /// This stub ignores the group argument, whereas Revit uses it to place the parameter under
        /// that group in the element properties.
        /// </summary>
        public bool Insert(Definition d, Binding b, BuiltInParameterGroup group)
        {
            if (IndexOf(d) >= 0) return false;
            Put(d, (ElementBinding)b, -1);
            return true;
        }
        public bool ReInsert(Definition d, Binding b)
        {
            int i = IndexOf(d);
            if (i < 0) return false;
            var old = m_map[i];
            m_map.RemoveAt(i);
            m_doc.RecordUndo(() => m_map.Insert(i, old));
            Put(old.Key, (ElementBinding)b, i);
            return true;
        }
        private void Put(Definition d, ElementBinding b, int at)
        {
            if (d is ExternalDefinition ed && !m_internal.ContainsKey(d))
                m_internal[d] = new InternalDefinition(ed.Name, StorageOf(ed.GetDataType())) { DataType = ed.DataType, m_id = m_doc.NewId() };
            var kv = new KeyValuePair<Definition, ElementBinding>(d, b);
            if (at < 0) m_map.Add(kv); else m_map.Insert(at, kv);
            m_doc.RecordUndo(() => m_map.Remove(kv));
            foreach (var e in m_doc.AllElements()) Apply(e, d, b);
        }
        /// <summary>Removes the binding and the parameter from the elements.</summary>
        public bool Remove(Definition d)
        {
            int i = IndexOf(d);
            if (i < 0) return false;
            var old = m_map[i];
            m_map.RemoveAt(i);
            m_doc.RecordUndo(() => m_map.Insert(i, old));
            foreach (var e in m_doc.AllElements())
            {
                var p = e.m_params.FirstOrDefault(x => x.Definition == old.Key || x.Definition == InternalOf(old.Key));
                if (p == null) continue;
                int at = e.m_params.IndexOf(p);
                e.m_params.RemoveAt(at);
                m_doc.RecordUndo(() => e.m_params.Insert(at, p));
            }
            return true;
        }
        internal void ApplyAll(Element e) { foreach (var kv in m_map) Apply(e, kv.Key, kv.Value); }
        private void Apply(Element e, Definition d, ElementBinding b)
        {
            if (e.Category == null || !b.Categories.Contains(e.Category)) return;
            if ((b is TypeBinding) != (e is ElementType)) return;
            if (e.m_params.Any(p => p.Definition == d || p.Definition == InternalOf(d))) return;
            var p2 = new Parameter(e, InternalOf(d), StorageOf(d.GetDataType()));
            if (d is ExternalDefinition ed) { p2.IsShared = true; p2.GUID = ed.GUID; }
            e.m_params.Add(p2);
            m_doc.RecordUndo(() => e.m_params.Remove(p2));
        }
        internal static StorageType StorageOf(ForgeTypeId spec)
        {
            if (spec == SpecTypeId.String.Text || spec == null || spec.Empty()) return StorageType.String;
            if (spec == SpecTypeId.Boolean.YesNo || spec == SpecTypeId.Int.Integer) return StorageType.Integer;
            return StorageType.Double;
        }
        /// <summary>The definition as the project holds it: a shared parameter's InternalDefinition, others as bound.</summary>
        private Definition InternalOf(Definition d) => m_internal.TryGetValue(d, out InternalDefinition i) ? i : d;
        private List<KeyValuePair<Definition, ElementBinding>> Entries() => m_map.Select(kv => new KeyValuePair<Definition, ElementBinding>(InternalOf(kv.Key), kv.Value)).ToList();
        public DefinitionBindingMapIterator ForwardIterator() => new DefinitionBindingMapIterator(Entries());
    }

    public class DefinitionBindingMapIterator : IEnumerator
    {
        private readonly List<KeyValuePair<Definition, ElementBinding>> m_l; private int m_i = -1;
        internal DefinitionBindingMapIterator(List<KeyValuePair<Definition, ElementBinding>> l) { m_l = l; }
        public bool MoveNext() => ++m_i < m_l.Count;
        public void Reset() => m_i = -1;
        public Definition Key => m_l[m_i].Key;
        public object Current => m_l[m_i].Value;
    }
}

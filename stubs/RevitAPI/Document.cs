// Stand-in for the CAD host's API (RevitAPI.dll): the document, an in-memory table of elements with an undo log.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB.Events;

namespace Autodesk.Revit.DB
{
    public enum DisplayUnit { IMPERIAL, METRIC }

    public partial class Document
    {
        private readonly SortedDictionary<long, Element> m_elements = new SortedDictionary<long, Element>();
        private readonly Dictionary<string, Element> m_byUid = new Dictionary<string, Element>();
        private long m_nextId = 1000;
        private readonly List<Action> m_undo = new List<Action>();
        internal readonly Stack<object> m_scopes = new Stack<object>();
        internal readonly HashSet<ElementId> m_added = new HashSet<ElementId>(), m_modified = new HashSet<ElementId>(), m_deleted = new HashSet<ElementId>();
        private readonly Guid m_docGuid = Guid.NewGuid();
        private Units m_units = new Units(UnitSystem.Imperial);

        internal Document(Application app)
        {
            Application = app;
            Create = new Autodesk.Revit.Creation.Document(this);
            Settings = new Settings(this);
            ParameterBindings = new BindingMap(this);
            ProjectInformation = (ProjectInfo)AddElement(new ProjectInfo { Name = "Project Information", Category = Category.GetCategory(this, BuiltInCategory.OST_ProjectInformation) });
        }

        public Application Application { get; }
        public Autodesk.Revit.Creation.Document Create { get; }
        public Settings Settings { get; }
        public BindingMap ParameterBindings { get; }
        public ProjectInfo ProjectInformation { get; }
        public string Title { get; set; } = "Project1";
        public string PathName { get; set; } = "";
        public bool IsWorkshared { get; set; }
        public bool IsFamilyDocument { get; set; }
        public bool IsReadOnly { get; set; }
        internal bool IsModified { get; private set; }
        public bool IsModifiable => m_scopes.Any(s => s is Transaction || s is SubTransaction);
        public bool IsValidObject { get; private set; } = true;
        public View ActiveView { get; set; }
        public DisplayUnit DisplayUnitSystem => m_units.System == UnitSystem.Metric ? DisplayUnit.METRIC : DisplayUnit.IMPERIAL;
        public Units GetUnits() => m_units;
        internal void SetUnits(Units u) { var old = m_units; RecordUndo(() => m_units = old); m_units = u; }

        public event EventHandler<DocumentSavingEventArgs> DocumentSaving;
        public event EventHandler<DocumentSavingAsEventArgs> DocumentSavingAs;

        // ---- element table ----
        /// <summary>Puts an element into the table: gives it an id and a unique id (the loader builds documents this way).</summary>
        internal Element AddElement(Element e)
        {
            CheckModifiable();
            e.Document = this;
            e.Id = new ElementId(m_nextId++);
            e.UniqueId = m_docGuid.ToString() + "-" + e.Id.Value.ToString("x8");
            Insert(e);
            RecordUndo(() => Remove(e));
            m_added.Add(e.Id);
            IsModified = true;
            e.OnAdded();
            ParameterBindings?.ApplyAll(e);
            return e;
        }
        /// <summary>An id from the element sequence for what the document keeps outside the element table (a bound parameter's definition).</summary>
        internal ElementId NewId() => new ElementId(m_nextId++);
        private void Insert(Element e) { m_elements[e.Id.Value] = e; m_byUid[e.UniqueId] = e; }
        private void Remove(Element e) { m_elements.Remove(e.Id.Value); m_byUid.Remove(e.UniqueId); }
        internal IEnumerable<Element> AllElements() => m_elements.Values.ToList();
        /// <summary>Brings conduit and cable tray runs up to date with the connections; runs left without members go.</summary>
        internal void RefreshRuns()
        {
            Internal(() =>
            {
                foreach (var r in AllElements().OfType<CableTrayConduitRunBase>()) r.m_members.RemoveWhere(i => GetElement(i) == null);
                foreach (var p in AllElements().OfType<CableTrayConduitBase>()) p.RunOf();
                foreach (var r in AllElements().OfType<CableTrayConduitRunBase>().Where(r => r.m_members.Count == 0)) Delete(r.Id);
                return 0;
            });
        }
        /// <summary>Upkeep the document does by itself (runs): allowed outside transactions and kept out of the undo log.</summary>
        internal T Internal<T>(Func<T> f)
        {
            m_internalEdits++;
            try { return f(); }
            finally { m_internalEdits--; }
        }
        private int m_internalEdits;
        /// <summary>
        /// When set, changing the model outside a transaction throws as the host does. Documents opened or created through
        /// <see cref="Application"/> have it set; a family file read by <see cref="LoadFamily(string, out Family)"/> (loaded, then closed) does not.
        /// </summary>
        internal bool RequireTransactions { get; set; }
        private void CheckModifiable()
        {
            if (RequireTransactions && m_internalEdits == 0 && !IsModifiable)
                throw new Autodesk.Revit.Exceptions.ModificationOutsideTransactionException("Attempt to modify the model outside of transaction.");
        }

        public Element GetElement(ElementId id) => id != null && m_elements.TryGetValue(id.Value, out var e) ? e : null;
        public Element GetElement(string uniqueId) => uniqueId != null && m_byUid.TryGetValue(uniqueId, out var e) ? e : null;
        public Element GetElement(Reference reference) => reference == null ? null : GetElement(reference.ElementId);

        /// <summary>Deletes the element and what depends on it (its connections are broken); returns every deleted id.</summary>
        public ICollection<ElementId> Delete(ElementId id)
        {
            var e = GetElement(id);
            var gone = new List<ElementId>();
            if (e == null) return gone;
            CheckModifiable();
            foreach (var dep in AllElements().Where(x => x != e && x.DependsOn(e))) gone.AddRange(Delete(dep.Id));
            e.OnDeleting();
            Remove(e);
            RecordUndo(() => Insert(e));
            m_deleted.Add(e.Id);
            IsModified = true;
            gone.Add(id);
            return gone;
        }

        internal readonly List<KeyValuePair<ElementId, object>> m_changes = new List<KeyValuePair<ElementId, object>>();
        internal readonly Dictionary<ElementId, string> m_owners = new Dictionary<ElementId, string>();
        internal readonly List<FailureMessageAccessor> m_failures = new List<FailureMessageAccessor>();
        /// <summary>Notes a change of an element; <paramref name="kind"/> is <see cref="ChangeType.Geometry"/> or a parameter id.</summary>
        internal void NoteModified(ElementId id, object kind = null)
        {
            CheckModifiable();
            if (!m_added.Contains(id)) m_modified.Add(id);
            m_changes.Add(new KeyValuePair<ElementId, object>(id, kind));
            IsModified = true;
        }

        // ---- undo log used by transactions ----
        internal void RecordUndo(Action undo) { if (m_scopes.Count > 0 && m_internalEdits == 0) m_undo.Add(undo); }
        internal int UndoMark => m_undo.Count;
        internal void UndoTo(int mark)
        {
            for (int i = m_undo.Count - 1; i >= mark; i--) m_undo[i]();
            m_undo.RemoveRange(mark, m_undo.Count - mark);
        }
        internal void ForgetUndoIfOutermost() { if (m_scopes.Count == 0) m_undo.Clear(); }

        public void Regenerate() { }
        private void Save()
        {
            DocumentSaving?.Invoke(this, new DocumentSavingEventArgs(this));
            if (!string.IsNullOrEmpty(PathName)) ModelFile.Save(this, PathName);
            IsModified = false;
        }
        public bool Close(bool saveModified)
        {
            Application.RaiseDocumentClosing(this);
            if (saveModified && IsModified) Save();
            IsValidObject = false;
            return true;
        }
    }

    public class ProjectInfo : Element
    {
        internal ProjectInfo() { }
        public string Number { get; set; } = "";
    }

    public class Reference
    {
        public Reference(Element e) { ElementId = e.Id; }
        public ElementId ElementId { get; }
        public XYZ GlobalPoint { get; set; }
    }
}

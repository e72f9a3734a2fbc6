// Stand-in for the CAD host's API (RevitAPI.dll): updater registry (run at commit for triggered changes), add-in ids, attributes and exceptions.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class AddInId
    {
        public AddInId(Guid id) { GUID = id; }
        internal Guid GUID { get; }
    }

    public class UpdaterId
    {
        public UpdaterId(AddInId addInId, Guid updaterGuid) { AddInId = addInId; Guid = updaterGuid; }
        internal AddInId AddInId { get; }
        internal Guid Guid { get; }
        public override bool Equals(object obj) => obj is UpdaterId u && u.Guid == Guid && u.AddInId.GUID == AddInId.GUID;
        public override int GetHashCode() => Guid.GetHashCode();
    }

    public enum ChangePriority { Annotations, RoutingNetworks, Structure, Views }

    /// <summary>What change fires a trigger: geometry or a parameter.</summary>
    public class ChangeType
    {
        internal static readonly object Geometry = new object();
        internal readonly string Kind; internal readonly ElementId ParamId;
        internal ChangeType(string kind, ElementId paramId = null) { Kind = kind; ParamId = paramId; }
    }

    public partial class Element
    {
        public static ChangeType GetChangeTypeGeometry() => new ChangeType("geometry");
        public static ChangeType GetChangeTypeParameter(Parameter p) => new ChangeType("param", p.Id);
    }

    public interface IUpdater
    {
        void Execute(UpdaterData data);
        string GetAdditionalInformation();
        ChangePriority GetChangePriority();
        UpdaterId GetUpdaterId();
        string GetUpdaterName();
    }

    public class UpdaterData
    {
        private readonly Document m_doc;
        private readonly ICollection<ElementId> m_modified;
        internal UpdaterData(Document d, ICollection<ElementId> m) { m_doc = d; m_modified = m; }
        public Document GetDocument() => m_doc;
        public ICollection<ElementId> GetModifiedElementIds() => m_modified;
    }

    public class UpdaterInfo { internal UpdaterInfo() { } public string UpdaterName { get; internal set; } public string AdditionalInformation { get; internal set; } }

    /// <summary>Registered updaters and their triggers; a committing transaction runs those whose triggers match its changes.</summary>
    public static class UpdaterRegistry
    {
        private class Reg { public IUpdater Updater; public Document Doc; public readonly List<KeyValuePair<ElementFilter, ChangeType>> Triggers = new List<KeyValuePair<ElementFilter, ChangeType>>(); }
        private static readonly List<Reg> s_regs = new List<Reg>();

        private static Reg Find(UpdaterId id) => s_regs.FirstOrDefault(r => r.Updater.GetUpdaterId().Equals(id));
        public static void RegisterUpdater(IUpdater updater, Document doc)
        {
            if (Find(updater.GetUpdaterId()) is Reg r && (r.Doc == doc || r.Doc == null || doc == null))
                throw new Autodesk.Revit.Exceptions.ArgumentException("The updater is already registered.");
            s_regs.Add(new Reg { Updater = updater, Doc = doc });
        }
        public static bool IsUpdaterRegistered(UpdaterId id) => Find(id) != null;
        public static bool IsUpdaterRegistered(UpdaterId id, Document doc) => s_regs.Any(r => r.Updater.GetUpdaterId().Equals(id) && (r.Doc == null || r.Doc == doc));
        public static void UnregisterUpdater(UpdaterId id, Document doc) => s_regs.RemoveAll(r => r.Updater.GetUpdaterId().Equals(id) && r.Doc == doc);
        public static void AddTrigger(UpdaterId id, ElementFilter filter, ChangeType change) { var r = Find(id) ?? throw new Autodesk.Revit.Exceptions.ArgumentException("The updater is not registered."); r.Triggers.Add(new KeyValuePair<ElementFilter, ChangeType>(filter, change)); }
        public static void RemoveAllTriggers(UpdaterId id) { foreach (var r in s_regs.Where(r => r.Updater.GetUpdaterId().Equals(id))) r.Triggers.Clear(); }
        public static IList<UpdaterInfo> GetRegisteredUpdaterInfos() => s_regs.Select(r => new UpdaterInfo { UpdaterName = r.Updater.GetUpdaterName(), AdditionalInformation = r.Updater.GetAdditionalInformation() }).ToList();

        /// <summary>Called by Transaction.Commit: each updater of the document gets the changed ids its triggers match.</summary>
        internal static void RunUpdaters(Document doc)
        {
            foreach (var r in s_regs.Where(r => r.Doc == null || r.Doc == doc).OrderBy(r => r.Updater.GetChangePriority()).ToList())
            {
                var modified = new List<ElementId>();
                foreach (var t in r.Triggers)
                {
                    var ct = t.Value;
                    foreach (var ch in doc.m_changes)
                    {
                        // Changes to elements added in the same transaction are skipped, so an
                        // updater in this stub never receives added elements, unlike Revit, which
                        // reports them through GetAddedElementIds for an element-addition trigger.
                        if (doc.m_added.Contains(ch.Key) || modified.Contains(ch.Key)) continue;
                        bool hit = (ct.Kind == "geometry" && ch.Value == ChangeType.Geometry) || (ct.Kind == "param" && ch.Value is ElementId pid && pid == ct.ParamId);
                        if (hit && t.Key.PassesFilter(doc, ch.Key)) modified.Add(ch.Key);
                    }
                }
                if (modified.Count > 0) r.Updater.Execute(new UpdaterData(doc, modified));
            }
        }
    }
}

namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode { Automatic, Manual, ReadOnly }
    public enum RegenerationOption { Automatic, Manual, Throwaway }
    public enum JournalingMode { UserChoice }

    /// <summary>
    /// In this stub the mode passed in is not kept, unlike Revit, which exposes it through the
    /// attribute's Mode property.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)] public class TransactionAttribute : Attribute { public TransactionAttribute(TransactionMode mode) { } }
    [AttributeUsage(AttributeTargets.Class)] public class RegenerationAttribute : Attribute { public RegenerationAttribute(RegenerationOption option) { } }
    [AttributeUsage(AttributeTargets.Class)] public class JournalingAttribute : Attribute { public JournalingAttribute(JournalingMode mode) { } }
}

namespace Autodesk.Revit.Exceptions
{
    public class InvalidOperationException : System.ApplicationException { public InvalidOperationException(string m) : base(m) { } }
    public class ArgumentException : System.ApplicationException { public ArgumentException(string m) : base(m) { } }
    internal class ArgumentNullException : ArgumentException { public ArgumentNullException(string m) : base(m) { } }
    internal class ArgumentsInconsistentException : ArgumentException { public ArgumentsInconsistentException(string m) : base(m) { } }
    public class ArgumentOutOfRangeException : ArgumentException { public ArgumentOutOfRangeException(string m) : base(m) { } }
    internal class ModificationOutsideTransactionException : InvalidOperationException { public ModificationOutsideTransactionException(string m) : base(m) { } }
    /// <summary>Thrown by a pick when the user presses Escape.</summary>
    public class OperationCanceledException : System.ApplicationException { public OperationCanceledException(string m) : base(m) { } }
    internal class FileNotFoundException : System.ApplicationException { public FileNotFoundException(string m) : base(m) { } }
}

// Stand-in for the CAD host's API (RevitAPI.dll): transactions, sub-transactions and groups over the document's undo log.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public enum TransactionStatus { Uninitialized, Started, RolledBack, Committed, Pending, Error, Proceed }

    /// <summary>Shared life cycle: Start marks the undo log, RollBack (or Dispose while started) undoes to the mark.</summary>
    public abstract class TransactionScope : IDisposable
    {
        protected readonly Document m_doc;
        private int m_mark;
        private TransactionStatus m_status = TransactionStatus.Uninitialized;
        protected TransactionScope(Document doc, string name) { m_doc = doc; Name = name; }
        protected string Name;
        public string GetName() => Name;
        public void SetName(string name) => Name = name;
        public TransactionStatus GetStatus() => m_status;
        public bool HasStarted() => m_status == TransactionStatus.Started;
        public bool HasEnded() => m_status == TransactionStatus.Committed || m_status == TransactionStatus.RolledBack;
        public bool IsValidObject => true;
        public Document GetDocument() => m_doc;

        protected TransactionStatus DoStart()
        {
            if (m_status == TransactionStatus.Started) throw new Autodesk.Revit.Exceptions.InvalidOperationException("The transaction has already been started.");
            if (m_doc.IsReadOnly) throw new Autodesk.Revit.Exceptions.InvalidOperationException("The document is read-only.");
            m_mark = m_doc.UndoMark;
            m_doc.m_scopes.Push(this);
            return m_status = TransactionStatus.Started;
        }
        protected void CheckTop()
        {
            if (m_status != TransactionStatus.Started) throw new Autodesk.Revit.Exceptions.InvalidOperationException("The transaction has not been started yet.");
            if (m_doc.m_scopes.Peek() != this) throw new Autodesk.Revit.Exceptions.InvalidOperationException("An inner transaction or group is still open.");
        }
        protected TransactionStatus DoCommit()
        {
            CheckTop();
            m_doc.m_scopes.Pop();
            m_doc.ForgetUndoIfOutermost();
            return m_status = TransactionStatus.Committed;
        }
        protected TransactionStatus DoRollBack()
        {
            CheckTop();
            m_doc.UndoTo(m_mark);
            m_doc.m_scopes.Pop();
            return m_status = TransactionStatus.RolledBack;
        }
        public virtual void Dispose()
        {
            // closing while started undoes what was done inside, inner scopes first
            if (m_status != TransactionStatus.Started) return;
            while (m_doc.m_scopes.Count > 0 && m_doc.m_scopes.Peek() != this) ((TransactionScope)m_doc.m_scopes.Peek()).Dispose();
            DoRollBack();
        }
    }

    public class Transaction : TransactionScope
    {
        private FailureHandlingOptions m_options = new FailureHandlingOptions();
        public Transaction(Document document) : base(document, "") { }
        public Transaction(Document document, string name) : base(document, name) { }

        public TransactionStatus Start(string name) { Name = name; return Start(); }
        public TransactionStatus Start()
        {
            if (m_doc.m_scopes.Any(s => s is Transaction))
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("Starting a new transaction is not permitted: another transaction is open.");
            m_doc.m_added.Clear(); m_doc.m_modified.Clear(); m_doc.m_deleted.Clear(); m_doc.m_changes.Clear();
            return DoStart();
        }
        /// <summary>Runs triggered updaters and the failure preprocessor, then commits and raises DocumentChanged.</summary>
        public TransactionStatus Commit() => Commit(m_options);
        public TransactionStatus Commit(FailureHandlingOptions options)
        {
            CheckTop();
            UpdaterRegistry.RunUpdaters(m_doc);
            var pre = options?.Preprocessor;
            if (pre != null)
            {
                var acc = new FailuresAccessor(m_doc, this);
                if (pre.PreprocessFailures(acc) == FailureProcessingResult.ProceedWithRollBack) { DoRollBack(); return TransactionStatus.RolledBack; }
            }
            if (m_doc.m_failures.Count > 0)
            {
                var acc = new FailuresAccessor(m_doc, this);
                m_doc.Application.RaiseFailuresProcessing(new Events.FailuresProcessingEventArgs(acc));
                // errors nobody resolved, or a handler's request, roll the transaction back; warnings are dismissed
                if (acc.m_rollBack || m_doc.m_failures.Any(f => f.GetSeverity() >= FailureSeverity.Error)) { m_doc.m_failures.Clear(); DoRollBack(); return TransactionStatus.RolledBack; }
                m_doc.m_failures.Clear();
            }
            var added = m_doc.m_added.ToList(); var modified = m_doc.m_modified.Where(i => !m_doc.m_deleted.Contains(i)).ToList(); var deleted = m_doc.m_deleted.ToList();
            var status = DoCommit();
            m_doc.Application.RaiseDocumentChanged(new Events.DocumentChangedEventArgs(m_doc, added, modified, deleted, new List<string> { Name }));
            return status;
        }
        public TransactionStatus RollBack() => DoRollBack();
        public TransactionStatus RollBack(FailureHandlingOptions options) => DoRollBack();
        public FailureHandlingOptions GetFailureHandlingOptions() => m_options;
        public void SetFailureHandlingOptions(FailureHandlingOptions options) => m_options = options;
    }

    public class SubTransaction : TransactionScope
    {
        public SubTransaction(Document document) : base(document, "") { }
        public TransactionStatus Start()
        {
            if (!m_doc.IsModifiable) throw new Autodesk.Revit.Exceptions.InvalidOperationException("A sub-transaction can only be started inside an open transaction.");
            return DoStart();
        }
        public TransactionStatus Commit() => DoCommit();
        public TransactionStatus RollBack() => DoRollBack();
    }

    public class TransactionGroup : TransactionScope
    {
        public TransactionGroup(Document document) : base(document, "") { }
        public TransactionGroup(Document document, string name) : base(document, name) { }
        public bool IsFailureHandlingForcedModal { get; set; }
        public TransactionStatus Start(string name) { Name = name; return Start(); }
        public TransactionStatus Start()
        {
            if (m_doc.m_scopes.Any(s => s is Transaction)) throw new Autodesk.Revit.Exceptions.InvalidOperationException("A group cannot start while a transaction is open.");
            return DoStart();
        }
        public TransactionStatus Commit() => DoCommit();
        public TransactionStatus Assimilate() => DoCommit();
        public TransactionStatus RollBack() => DoRollBack();
    }

    public enum FailureProcessingResult { Continue, ProceedWithCommit, ProceedWithRollBack, WaitForUserInput }
    public enum FailureSeverity { None, Warning, Error, DocumentCorruption }

    public interface IFailuresPreprocessor { FailureProcessingResult PreprocessFailures(FailuresAccessor failuresAccessor); }

    public class FailureHandlingOptions
    {
        internal IFailuresPreprocessor Preprocessor;
        public FailureHandlingOptions SetFailuresPreprocessor(IFailuresPreprocessor p) { Preprocessor = p; return this; }
        public IFailuresPreprocessor GetFailuresPreprocessor() => Preprocessor;
        public FailureHandlingOptions SetClearAfterRollback(bool v) => this;
        public FailureHandlingOptions SetDelayedMiniWarnings(bool v) => this;
        public FailureHandlingOptions SetForcedModalHandling(bool v) => this;
    }

    /// <summary>Failures posted during a transaction (<see cref="Document.PostFailure"/>), seen by the preprocessor at commit.</summary>
    public class FailuresAccessor
    {
        private readonly Document m_doc;
        private readonly Transaction m_t;
        internal FailuresAccessor(Document d, Transaction t) { m_doc = d; m_t = t; }
        public Document GetDocument() => m_doc;
        public string GetTransactionName() => m_t.GetName();
        public IList<FailureMessageAccessor> GetFailureMessages() => m_doc.m_failures.ToList();
        public IList<FailureMessageAccessor> GetFailureMessages(FailureSeverity s) => m_doc.m_failures.Where(f => f.GetSeverity() == s).ToList();
        public void DeleteWarning(FailureMessageAccessor f) => m_doc.m_failures.Remove(f);
        public void DeleteAllWarnings() => m_doc.m_failures.RemoveAll(f => f.GetSeverity() == FailureSeverity.Warning);
        public void ResolveFailure(FailureMessageAccessor f) => m_doc.m_failures.Remove(f);
        internal bool m_rollBack;
        /// <summary>Asks that the transaction being committed be rolled back.</summary>
        public bool RollBackPendingTransaction() { m_rollBack = true; return true; }
        public FailureSeverity GetSeverity() => m_doc.m_failures.Count == 0 ? FailureSeverity.None : m_doc.m_failures.Max(f => f.GetSeverity());
    }

    public class FailureMessageAccessor
    {
        private readonly FailureSeverity m_sev;
        private readonly string m_text;
        private readonly List<ElementId> m_ids;
        private readonly FailureDefinitionId m_def;
        public FailureMessageAccessor(FailureDefinitionId id, FailureSeverity severity, string text, IEnumerable<ElementId> failing) { m_def = id; m_sev = severity; m_text = text; m_ids = failing?.ToList() ?? new List<ElementId>(); }
        public FailureDefinitionId GetFailureDefinitionId() => m_def;
        public FailureSeverity GetSeverity() => m_sev;
        public string GetDescriptionText() => m_text;
        public ICollection<ElementId> GetFailingElementIds() => m_ids;
        public bool HasResolutions() => false;
    }

    public class FailureDefinitionId
    {
        public FailureDefinitionId(Guid guid) { Guid = guid; }
        public Guid Guid { get; }
        public override bool Equals(object obj) => obj is FailureDefinitionId f && f.Guid == Guid;
        public override int GetHashCode() => Guid.GetHashCode();
        public static bool operator ==(FailureDefinitionId a, FailureDefinitionId b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(FailureDefinitionId a, FailureDefinitionId b) => !(a == b);
    }

    public static class BuiltInFailures
    {
        public static class CurveFailures
        {
            public static FailureDefinitionId LineTooShortError { get; } = new FailureDefinitionId(new Guid("00000000-0000-0000-0001-000000000001"));
        }
        public static class WorksharingFailures
        {
            public static FailureDefinitionId ElementNotOwned { get; } = new FailureDefinitionId(new Guid("00000000-0000-0000-0002-000000000001"));
        }
    }
}

// Stand-in for the CAD host's API (RevitAPI.dll): transactions, sub-transactions and groups over the document's undo log.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public enum TransactionStatus { Uninitialized, Started, RolledBack, Committed, Pending, Error, Proceed }

    /// <summary>Shared life cycle of a transaction, sub-transaction or group (its owner): Start marks the undo log, RollBack (or Dispose while started) undoes to the mark.</summary>
    internal sealed class TransactionScope
    {
        private readonly Document m_doc;
        private readonly IDisposable m_owner;
        private int m_mark;
        private TransactionStatus m_status = TransactionStatus.Uninitialized;
        internal TransactionScope(Document doc, string name, IDisposable owner) { m_doc = doc; Name = name; m_owner = owner; }
        internal string Name;
        internal TransactionStatus Status => m_status;

        internal TransactionStatus DoStart()
        {
            if (m_status == TransactionStatus.Started) throw new Autodesk.Revit.Exceptions.InvalidOperationException("The transaction has already been started.");
            if (m_doc.IsReadOnly) throw new Autodesk.Revit.Exceptions.InvalidOperationException("The document is read-only.");
            m_mark = m_doc.UndoMark;
            m_doc.m_scopes.Push(m_owner);
            return m_status = TransactionStatus.Started;
        }
        internal void CheckTop()
        {
            if (m_status != TransactionStatus.Started) throw new Autodesk.Revit.Exceptions.InvalidOperationException("The transaction has not been started yet.");
            if (m_doc.m_scopes.Peek() != m_owner) throw new Autodesk.Revit.Exceptions.InvalidOperationException("An inner transaction or group is still open.");
        }
        internal TransactionStatus DoCommit()
        {
            CheckTop();
            m_doc.m_scopes.Pop();
            m_doc.ForgetUndoIfOutermost();
            return m_status = TransactionStatus.Committed;
        }
        internal TransactionStatus DoRollBack()
        {
            CheckTop();
            m_doc.UndoTo(m_mark);
            m_doc.m_scopes.Pop();
            return m_status = TransactionStatus.RolledBack;
        }
        internal void Dispose()
        {
            // closing while started undoes what was done inside, inner scopes first
            if (m_status != TransactionStatus.Started) return;
            while (m_doc.m_scopes.Count > 0 && m_doc.m_scopes.Peek() != m_owner) ((IDisposable)m_doc.m_scopes.Peek()).Dispose();
            DoRollBack();
        }
    }

    public class Transaction : IDisposable
    {
        private readonly Document m_doc;
        private readonly TransactionScope m_scope;
        private FailureHandlingOptions m_options = new FailureHandlingOptions();
        public Transaction(Document document) : this(document, "") { }
        public Transaction(Document document, string name) { m_doc = document; m_scope = new TransactionScope(document, name, this); }
        public TransactionStatus GetStatus() => m_scope.Status;
        public bool HasStarted() => m_scope.Status == TransactionStatus.Started;
        public Document GetDocument() => m_doc;

        public TransactionStatus Start(string name) { m_scope.Name = name; return Start(); }
        public TransactionStatus Start()
        {
            if (m_doc.m_scopes.Any(s => s is Transaction))
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("Starting a new transaction is not permitted: another transaction is open.");
            m_doc.m_added.Clear(); m_doc.m_modified.Clear(); m_doc.m_deleted.Clear(); m_doc.m_changes.Clear();
            return m_scope.DoStart();
        }
        /// <summary>Runs triggered updaters and the failure preprocessor, then commits and raises DocumentChanged.</summary>
        public TransactionStatus Commit() => Commit(m_options);
        private TransactionStatus Commit(FailureHandlingOptions options)
        {
            m_scope.CheckTop();
            UpdaterRegistry.RunUpdaters(m_doc);
            var pre = options?.Preprocessor;
            // The value the preprocessor returns is dropped here, so only
            // RollBackPendingTransaction, a FailuresProcessing handler or an error left in the
            // list can roll the commit back; in Revit a preprocessor that returns
            // ProceedWithRollBack rolls the transaction back.
            pre?.PreprocessFailures(new FailuresAccessor(m_doc));
            if (m_doc.m_failures.Count > 0)
            {
                var acc = new FailuresAccessor(m_doc);
                var args = new Events.FailuresProcessingEventArgs(acc);
                m_doc.Application.RaiseFailuresProcessing(args);
                // errors nobody resolved, or a handler's request, roll the transaction back; warnings are dismissed
                if (acc.m_rollBack || args.m_result == FailureProcessingResult.ProceedWithRollBack || m_doc.m_failures.Any(f => f.GetSeverity() >= FailureSeverity.Error)) { m_doc.m_failures.Clear(); m_scope.DoRollBack(); return TransactionStatus.RolledBack; }
                m_doc.m_failures.Clear();
            }
            var added = m_doc.m_added.ToList(); var modified = m_doc.m_modified.Where(i => !m_doc.m_deleted.Contains(i)).ToList(); var deleted = m_doc.m_deleted.ToList();
            var status = m_scope.DoCommit();
            m_doc.Application.RaiseDocumentChanged(new Events.DocumentChangedEventArgs(m_doc, added, modified, deleted));
            return status;
        }
        public TransactionStatus RollBack() => m_scope.DoRollBack();
        public FailureHandlingOptions GetFailureHandlingOptions() => m_options;
        public void SetFailureHandlingOptions(FailureHandlingOptions options) => m_options = options;
        public void Dispose() => m_scope.Dispose();
    }

    public class SubTransaction : IDisposable
    {
        private readonly Document m_doc;
        private readonly TransactionScope m_scope;
        public SubTransaction(Document document) { m_doc = document; m_scope = new TransactionScope(document, "", this); }
        public TransactionStatus GetStatus() => m_scope.Status;
        public TransactionStatus Start()
        {
            if (!m_doc.IsModifiable) throw new Autodesk.Revit.Exceptions.InvalidOperationException("A sub-transaction can only be started inside an open transaction.");
            return m_scope.DoStart();
        }
        public TransactionStatus Commit() => m_scope.DoCommit();
        public TransactionStatus RollBack() => m_scope.DoRollBack();
        public void Dispose() => m_scope.Dispose();
    }

    public class TransactionGroup : IDisposable
    {
        private readonly Document m_doc;
        private readonly TransactionScope m_scope;
        public TransactionGroup(Document document, string name) { m_doc = document; m_scope = new TransactionScope(document, name, this); }
        public TransactionStatus Start()
        {
            if (m_doc.m_scopes.Any(s => s is Transaction)) throw new Autodesk.Revit.Exceptions.InvalidOperationException("A group cannot start while a transaction is open.");
            return m_scope.DoStart();
        }
        public TransactionStatus Assimilate() => m_scope.DoCommit();
        public TransactionStatus RollBack() => m_scope.DoRollBack();
        void IDisposable.Dispose() => m_scope.Dispose();
    }

    /// <summary>
    /// This stub keeps only two results, unlike Revit, which also has ProceedWithCommit and
    /// WaitForUserInput.
    /// </summary>
    public enum FailureProcessingResult { Continue, ProceedWithRollBack }
    /// <summary>
    /// This stub has no DocumentCorruption severity, unlike Revit's enum, which has one above
    /// Error.
    /// </summary>
    public enum FailureSeverity { None, Warning, Error }

    public interface IFailuresPreprocessor { FailureProcessingResult PreprocessFailures(FailuresAccessor failuresAccessor); }

    public class FailureHandlingOptions
    {
        internal IFailuresPreprocessor Preprocessor;
        internal FailureHandlingOptions() { }
        public FailureHandlingOptions SetFailuresPreprocessor(IFailuresPreprocessor p) { Preprocessor = p; return this; }
    }

    /// <summary>Failures posted during a transaction, seen by the preprocessor at commit.</summary>
    public class FailuresAccessor
    {
        private readonly Document m_doc;
        internal FailuresAccessor(Document d) { m_doc = d; }
        public IList<FailureMessageAccessor> GetFailureMessages() => m_doc.m_failures.ToList();
        /// <summary>
        /// In this stub a failure of any severity is removed, errors included; Revit throws when
        /// the message given is not a warning.
        /// </summary>
        public void DeleteWarning(FailureMessageAccessor f) => m_doc.m_failures.Remove(f);
        internal bool m_rollBack;
        /// <summary>Asks that the transaction being committed be rolled back.</summary>
        public bool RollBackPendingTransaction() { m_rollBack = true; return true; }
    }

    public class FailureMessageAccessor
    {
        private readonly FailureSeverity m_sev;
        private readonly FailureDefinitionId m_def;
        internal FailureMessageAccessor(FailureDefinitionId id, FailureSeverity severity) { m_def = id; m_sev = severity; }
        public FailureDefinitionId GetFailureDefinitionId() => m_def;
        public FailureSeverity GetSeverity() => m_sev;
    }

    public class FailureDefinitionId
    {
        internal FailureDefinitionId(Guid guid) { Guid = guid; }
        private Guid Guid { get; }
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
        }    }
}

// Stand-in for the Revit host (RevitAPI): written from this repository's callers; not Autodesk code.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public enum TransactionStatus { Uninitialized = 0, Started = 1, RolledBack = 2, Committed = 3, Pending = 4, Error = 5, Proceed = 6 }

    public class Transaction : IDisposable
    {
        internal readonly List<Action> m_undo = new List<Action>();
        private readonly Document m_doc;
        private TransactionStatus m_status = TransactionStatus.Uninitialized;
        private FailureHandlingOptions m_failureOptions = new FailureHandlingOptions();

        public Transaction(Document document) : this(document, "") { }
        public Transaction(Document document, string name)
        {
            m_doc = document ?? throw new Autodesk.Revit.Exceptions.ArgumentNullException("document");
            Name = name ?? "";
        }
        public string Name { get; private set; }
        public TransactionStatus GetStatus() => m_status;
        public bool HasStarted() => m_status == TransactionStatus.Started;
        public bool HasEnded() => m_status == TransactionStatus.Committed || m_status == TransactionStatus.RolledBack;

        public TransactionStatus Start(string name) { Name = name ?? ""; return Start(); }
        public TransactionStatus Start()
        {
            if (m_status == TransactionStatus.Started)
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("The transaction has already been started.");
            if (m_doc.m_openTransaction != null)
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("Starting a new transaction is not permitted: another transaction is open in this document.");
            if (string.IsNullOrEmpty(Name))
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("The transaction has no name.");
            m_undo.Clear();
            m_doc.m_postedFailures.Clear();
            m_doc.m_openTransaction = this;
            m_status = TransactionStatus.Started;
            return m_status;
        }

        /// <summary>Runs the failure preprocessor over the posted failures; errors left or a rollback request undo the changes.</summary>
        public TransactionStatus Commit()
        {
            if (m_status != TransactionStatus.Started)
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("The transaction has not been started.");
            var pre = m_failureOptions.GetFailuresPreprocessor();
            bool rollback = false;
            // Unlike Revit, no failures processor or dialog runs after the preprocessor. Only
            // ProceedWithRollBack is acted on, while ProceedWithCommit and WaitForUserInput are
            // treated like Continue. Any Error or DocumentCorruption still posted then rolls the
            // transaction back.
            if (m_doc.m_postedFailures.Count > 0)
            {
                var acc = new FailuresAccessor(m_doc, this);
                if (pre != null)
                {
                    var res = pre.PreprocessFailures(acc);
                    if (res == FailureProcessingResult.ProceedWithRollBack) rollback = true;
                }
                acc.m_valid = false;
                if (m_doc.m_postedFailures.Any(f => f.GetSeverity() == FailureSeverity.Error || f.GetSeverity() == FailureSeverity.DocumentCorruption))
                    rollback = true;
                if (!rollback) m_doc.LastCommitWarnings = m_doc.m_postedFailures.ToList();
            }
            m_doc.m_postedFailures.Clear();
            if (rollback) { Undo(); m_status = TransactionStatus.RolledBack; }
            else
            {
                m_undo.Clear();
                m_status = TransactionStatus.Committed;
            }
            m_doc.m_openTransaction = null;
            return m_status;
        }

        public TransactionStatus RollBack()
        {
            if (m_status != TransactionStatus.Started)
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("The transaction has not been started.");
            Undo();
            m_doc.m_postedFailures.Clear();
            m_doc.m_openTransaction = null;
            m_status = TransactionStatus.RolledBack;
            return m_status;
        }

        private void Undo()
        {
            for (int i = m_undo.Count - 1; i >= 0; i--) m_undo[i]();
            m_undo.Clear();
        }

        public FailureHandlingOptions GetFailureHandlingOptions() => m_failureOptions.Clone();
        public void SetFailureHandlingOptions(FailureHandlingOptions options) { m_failureOptions = options?.Clone() ?? new FailureHandlingOptions(); }

        public void Dispose()
        {
            if (m_status == TransactionStatus.Started) RollBack();
        }
    }

    // ---- failures ----
    public enum FailureSeverity { None = 0, Warning = 1, Error = 2, DocumentCorruption = 3 }
    public enum FailureProcessingResult { Continue = 0, ProceedWithRollBack = 1, ProceedWithCommit = 2, WaitForUserInput = 3 }

    public interface IFailuresPreprocessor
    {
        FailureProcessingResult PreprocessFailures(FailuresAccessor failuresAccessor);
    }

    public class FailureHandlingOptions
    {
        private IFailuresPreprocessor m_pre;
        public FailureHandlingOptions SetFailuresPreprocessor(IFailuresPreprocessor preprocessor) { m_pre = preprocessor; return this; }
        public IFailuresPreprocessor GetFailuresPreprocessor() => m_pre;
        internal FailureHandlingOptions Clone() => (FailureHandlingOptions)MemberwiseClone();
    }

    public class FailureDefinitionId : IEquatable<FailureDefinitionId>
    {
        public FailureDefinitionId(Guid guid) { Guid = guid; }
        public Guid Guid { get; }
        public bool Equals(FailureDefinitionId o) => !(o is null) && o.Guid == Guid;
        public override bool Equals(object obj) => Equals(obj as FailureDefinitionId);
        public override int GetHashCode() => Guid.GetHashCode();
        public static bool operator ==(FailureDefinitionId a, FailureDefinitionId b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(FailureDefinitionId a, FailureDefinitionId b) => !(a == b);
    }

    public class FailureMessageKey
    {
        internal FailureMessageKey(int n) { m_n = n; }
        private readonly int m_n;
    }

    /// <summary>A failure to post through Document.PostFailure.</summary>
    public class FailureMessage
    {
        internal FailureMessageKey m_key;
        private readonly FailureDefinitionId m_id;
        private readonly List<ElementId> m_failing = new List<ElementId>();
        private FailureSeverity m_severity;
        public FailureMessage(FailureDefinitionId id) : this(id, BuiltInFailures.SeverityOf(id)) { }
        /// <summary>Host/test: a failure with an explicit severity.</summary>
        public FailureMessage(FailureDefinitionId id, FailureSeverity severity) { m_id = id; m_severity = severity; }
        public FailureDefinitionId GetFailureDefinitionId() => m_id;
        public FailureSeverity GetSeverity() => m_severity;
        public FailureMessage SetFailingElement(ElementId id) { m_failing.Clear(); m_failing.Add(id); return this; }
        public FailureMessage SetFailingElements(ICollection<ElementId> ids) { m_failing.Clear(); m_failing.AddRange(ids); return this; }
        public ICollection<ElementId> GetFailingElements() => m_failing.ToList();
    }

    public class FailureMessageAccessor
    {
        internal readonly FailureMessage m_msg;
        internal FailureMessageAccessor(FailureMessage msg) { m_msg = msg; }
        public FailureDefinitionId GetFailureDefinitionId() => m_msg.GetFailureDefinitionId();
        public FailureSeverity GetSeverity() => m_msg.GetSeverity();
        public ICollection<ElementId> GetFailingElementIds() => m_msg.GetFailingElements();
    }

    public class FailuresAccessor
    {
        private readonly Document m_doc;
        private readonly Transaction m_trans;
        internal bool m_valid = true;
        internal FailuresAccessor(Document doc, Transaction trans) { m_doc = doc; m_trans = trans; }
        private void Check() { if (!m_valid) throw new Autodesk.Revit.Exceptions.InvalidOperationException("The failures accessor is no longer valid."); }
        public Document GetDocument() { Check(); return m_doc; }
        public IList<FailureMessageAccessor> GetFailureMessages() { Check(); return m_doc.m_postedFailures.Select(f => new FailureMessageAccessor(f)).ToList(); }
        public void DeleteWarning(FailureMessageAccessor failure)
        {
            Check();
            if (failure.GetSeverity() != FailureSeverity.Warning)
                throw new Autodesk.Revit.Exceptions.ArgumentException("Only warnings can be deleted.");
            m_doc.m_postedFailures.Remove(failure.m_msg);
        }
        public void DeleteAllWarnings() { Check(); m_doc.m_postedFailures.RemoveAll(f => f.GetSeverity() == FailureSeverity.Warning); }
        public ICollection<ElementId> DeleteElements(IList<ElementId> idsToDelete) { Check(); return m_doc.Delete(idsToDelete.ToList()); }
    }

    /// <summary>Failure definitions of the stand-in (only those the code names).</summary>
    public static class BuiltInFailures
    {
        private static readonly Dictionary<Guid, Tuple<FailureSeverity, string>> sm_defs = new Dictionary<Guid, Tuple<FailureSeverity, string>>();
        private static FailureDefinitionId Def(string guid, FailureSeverity sev, string text)
        {
            var g = new Guid(guid); sm_defs[g] = Tuple.Create(sev, text); return new FailureDefinitionId(g);
        }
        internal static FailureSeverity SeverityOf(FailureDefinitionId id) => id != null && sm_defs.TryGetValue(id.Guid, out var d) ? d.Item1 : FailureSeverity.Warning;

        public static class RoomFailures
        {
            public static readonly FailureDefinitionId RoomsInSameRegionAreas = Def("5f1b7a6e-0001-4c1e-9a10-000000000001", FailureSeverity.Warning, "Multiple Areas are in the same enclosed region.");
            public static readonly FailureDefinitionId AreaUnplaceWarning = Def("5f1b7a6e-0001-4c1e-9a10-000000000002", FailureSeverity.Warning, "Area is not in a properly enclosed region.");
            public static readonly FailureDefinitionId RoomUnplaceWarning = Def("5f1b7a6e-0001-4c1e-9a10-000000000003", FailureSeverity.Warning, "Room is not in a properly enclosed region.");
        }
        public static class OverlapFailures
        {
            public static readonly FailureDefinitionId AreaBoundaryLinesOverlap = Def("5f1b7a6e-0002-4c1e-9a10-000000000001", FailureSeverity.Warning, "Area Boundary lines overlap.");
            public static readonly FailureDefinitionId RoomSeparationLinesOverlap = Def("5f1b7a6e-0002-4c1e-9a10-000000000002", FailureSeverity.Warning, "Room Separation lines overlap.");
            public static readonly FailureDefinitionId SpaceSeparationLinesOverlap = Def("5f1b7a6e-0002-4c1e-9a10-000000000003", FailureSeverity.Warning, "Space Separation lines overlap.");
            public static readonly FailureDefinitionId WallAreaBoundaryOverlap = Def("5f1b7a6e-0002-4c1e-9a10-000000000004", FailureSeverity.Warning, "A wall and an Area Boundary line overlap.");
            public static readonly FailureDefinitionId WallRoomSeparationOverlap = Def("5f1b7a6e-0002-4c1e-9a10-000000000005", FailureSeverity.Warning, "A wall and a Room Separation line overlap.");
            public static readonly FailureDefinitionId WallSpaceSeparationOverlap = Def("5f1b7a6e-0002-4c1e-9a10-000000000006", FailureSeverity.Warning, "A wall and a Space Separation line overlap.");
            public static readonly FailureDefinitionId CurvesOverlap = Def("5f1b7a6e-0002-4c1e-9a10-000000000007", FailureSeverity.Warning, "Lines overlap.");
        }
    }
}

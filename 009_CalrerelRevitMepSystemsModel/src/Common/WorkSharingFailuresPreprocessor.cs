using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace Calrerel.Revit.Common
{
    /// <summary>
    /// Attached to a transaction before it starts: checks elements out before they are edited in a
    /// workshared document, and clears the warnings the transaction raises so they do not stop the
    /// commit.
    /// </summary>
    public class WorkSharingFailuresPreprocessor : IFailuresPreprocessor
    {
        private readonly Document _Document;

        private WorkSharingFailuresPreprocessor(Document document)
        {
            _Document = document;
        }

        /// <summary>
        /// Makes a preprocessor the transaction's failure handler; call before Start.
        /// </summary>
        public static WorkSharingFailuresPreprocessor ApplyToTransaction(Transaction transaction)
        {
            var preprocessor = new WorkSharingFailuresPreprocessor(transaction.GetDocument());
            FailureHandlingOptions options = transaction.GetFailureHandlingOptions();
            options.SetFailuresPreprocessor(preprocessor);
            transaction.SetFailureHandlingOptions(options);
            return preprocessor;
        }

        /// <summary>
        /// True when the element may be edited: always in a document that is not workshared,
        /// otherwise when it is or could be checked out to this user.
        /// </summary>
        public bool CheckoutElement(Element element)
        {
            if (element == null)
                return false;
            return Checkout(element.Document, new List<ElementId> { element.Id }).Count == 1;
        }

        /// <summary>
        /// Checks the elements out ahead of a batch of edits.
        /// </summary>
        public void CheckoutElements(Document document, List<ElementId> elementIds)
        {
            Checkout(document, elementIds);
        }

        private ICollection<ElementId> Checkout(Document document, List<ElementId> elementIds)
        {
            if (!document.IsWorkshared)
                return elementIds;
            return WorksharingUtils.CheckoutElements(document, elementIds);
        }

        public FailureProcessingResult PreprocessFailures(FailuresAccessor failuresAccessor)
        {
            foreach (FailureMessageAccessor failure in failuresAccessor.GetFailureMessages())
            {
                if (failure.GetSeverity() != FailureSeverity.Warning)
                    continue;
                failuresAccessor.DeleteWarning(failure);
            }
            return FailureProcessingResult.Continue;
        }
    }
}

using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Calrerel.Revit.Common
{
    /// <summary>
    /// Collects parameter writes while a command works and applies them together: inside the
    /// caller's open transaction as one sub-transaction, else in a transaction of its own. Elements
    /// it may not edit (checked out by another user) or whose value it cannot write are skipped and
    /// reported, so the caller can keep the partial update or roll back.
    /// </summary>
    public class ElementParameterUpdateManager
    {
        private static readonly ElementParameterUpdateManager _Instance = new ElementParameterUpdateManager();

        private readonly List<UpdateData> _Updates = new List<UpdateData>();

        private ElementParameterUpdateManager()
        {
        }

        public static ElementParameterUpdateManager Instance
        {
            get { return _Instance; }
        }

        /// <summary>
        /// Queues a text value; a later value for the same parameter replaces it.
        /// </summary>
        public void AddUpdateData(Element element, Parameter parameter, string value)
        {
            Queue(new UpdateData(element, parameter, value, 0, false));
        }

        /// <summary>
        /// Queues a number; a later value for the same parameter replaces it.
        /// </summary>
        public void AddUpdateData(Element element, Parameter parameter, double value)
        {
            Queue(new UpdateData(element, parameter, null, value, true));
        }

        private void Queue(UpdateData data)
        {
            _Updates.RemoveAll(u => u.Element.Id == data.Element.Id && u.Element.Document == data.Element.Document && ReferenceEquals(u.Parameter, data.Parameter));
            _Updates.Add(data);
        }

        /// <summary>
        /// Applies the writes queued for this document and empties them from the queue. Success: all
        /// written; PartialSuccess: the elements in WorksharingElementFailures were left as they were;
        /// Failure: a write threw and every write of this call was undone.
        /// </summary>
        public ParameterUpdateResult ExecuteElementUpdates(Document document, WorkSharingFailuresPreprocessor workSharingFailuresPreprocessor)
        {
            List<UpdateData> updates = _Updates.Where(u => u.Element.Document == document).ToList();
            _Updates.RemoveAll(u => u.Element.Document == document);

            var failures = new List<Element>();
            bool ownTransaction = !document.IsModifiable;
            Transaction transaction = null;
            SubTransaction subTransaction = null;
            try
            {
                if (ownTransaction)
                {
                    transaction = new Transaction(document, "Update Parameters");
                    if (workSharingFailuresPreprocessor == null)
                        workSharingFailuresPreprocessor = WorkSharingFailuresPreprocessor.ApplyToTransaction(transaction);
                    transaction.Start();
                }
                else
                {
                    subTransaction = new SubTransaction(document);
                    subTransaction.Start();
                }

                foreach (var elementUpdates in updates.GroupBy(u => u.Element.Id))
                {
                    Element element = elementUpdates.First().Element;
                    if (workSharingFailuresPreprocessor != null && !workSharingFailuresPreprocessor.CheckoutElement(element))
                    {
                        failures.Add(element);
                        continue;
                    }
                    bool written = true;
                    foreach (UpdateData update in elementUpdates)
                        written &= update.Write();
                    if (!written)
                        failures.Add(element);
                }

                if (ownTransaction)
                    transaction.Commit();
                else
                    subTransaction.Commit();
            }
            catch (Exception)
            {
                if (transaction != null && transaction.GetStatus() == TransactionStatus.Started)
                    transaction.RollBack();
                if (subTransaction != null && subTransaction.GetStatus() == TransactionStatus.Started)
                    subTransaction.RollBack();
                return new ParameterUpdateResult(ParameterUpdateResult.UpdateResult.Failure, failures);
            }
            finally
            {
                transaction?.Dispose();
                subTransaction?.Dispose();
            }
            return new ParameterUpdateResult(failures.Count == 0 ? ParameterUpdateResult.UpdateResult.Success : ParameterUpdateResult.UpdateResult.PartialSuccess, failures);
        }

        /// <summary>
        /// What an ExecuteElementUpdates call did.
        /// </summary>
        public class ParameterUpdateResult
        {
            public enum UpdateResult
            {
                Success,
                PartialSuccess,
                Failure
            }

            public ParameterUpdateResult(UpdateResult result, IEnumerable<Element> worksharingElementFailures)
            {
                Result = result;
                WorksharingElementFailures = worksharingElementFailures.ToList();
            }

            public UpdateResult Result { get; private set; }

            /// <summary>
            /// The elements left unwritten: checked out by another user, or a value that would not go in.
            /// </summary>
            public IEnumerable<Element> WorksharingElementFailures { get; private set; }
        }

        private class UpdateData
        {
            private readonly string _Text;
            private readonly double _Number;
            private readonly bool _IsNumber;

            public UpdateData(Element element, Parameter parameter, string text, double number, bool isNumber)
            {
                Element = element;
                Parameter = parameter;
                _Text = text;
                _Number = number;
                _IsNumber = isNumber;
            }

            public Element Element { get; private set; }

            public Parameter Parameter { get; private set; }

            /// <summary>
            /// A number goes into a double as is, into an integer rounded and into text invariant.
            /// </summary>
            public bool Write()
            {
                if (!_IsNumber)
                    return Parameter.SetParameterValue(_Text);
                if (Parameter.IsReadOnly)
                    return false;
                switch (Parameter.StorageType)
                {
                    case StorageType.Double:
                        return Parameter.Set(_Number);
                    case StorageType.Integer:
                        return Parameter.Set((int)Math.Round(_Number));
                    case StorageType.String:
                        return Parameter.Set(_Number.ToString("R", CultureInfo.InvariantCulture));
                    default:
                        return false;
                }
            }
        }
    }
}

/*
 * Keeps one DocumentData per open Revit document, keyed by path name or by title, and tracks which
 * one is current. SetCurrentDocument is the entry point. It hooks the save events, and for a
 * licensed application it builds data for a document seen for the first time. It then raises
 * DocumentSwitched, rebuilds Setup.Instance and reloads the wire databases. On save, the
 * document's schematic and pull calculator data are written inside a transaction, while
 * CloseDocument and ChangeDocumentKey keep the map and current key consistent.
 */
using Autodesk.Revit.DB;
using Calrerel.Electrical.Revit.Settings;
using Calrerel.MepSystems.Logging;
using System;
using System.Collections.Generic;

namespace Calrerel.Electrical.Revit.DocumentManager
{
    /// <summary>
    /// A single shared instance is reached through Instance, and the private constructor prevents
    /// any other instance from being created.
    /// </summary>
    internal class DocumentDataManager
    {
        /// <summary>
        /// Raised by OnDocumentDataSwitched and carries the entry that has just become current.
        /// </summary>
        public class DocumentSwitchedEventArgs : EventArgs
        {
            public DocumentData CurrentDocumentData { get; private set; }

            public DocumentSwitchedEventArgs(DocumentData currentDocumentData)
            {
                this.CurrentDocumentData = currentDocumentData;
            }
        }

        /// <summary>
        /// Entries are added only in SetCurrentDocument, removed in CloseDocument and moved in
        /// ChangeDocumentKey.
        /// </summary>
        private Dictionary<string, DocumentData> documentDataMap;
        /// <summary>
        /// Becomes null when the current document is closed.
        /// </summary>
        private string currentDocumentKey;
        private static DocumentDataManager _Instance;

        private DocumentDataManager()
        {
            this.documentDataMap = new Dictionary<string, DocumentData>();
        }

        public event EventHandler<DocumentSwitchedEventArgs> DocumentSwitched;

        /// <summary>
        /// Returns null when no key is current or the key has no entry, for example when the
        /// license check failed so no data was created for that key.
        /// </summary>
        public DocumentData CurrentDocumentData
        {
            get
            {
                if (!string.IsNullOrEmpty(this.currentDocumentKey)
                    && this.documentDataMap.ContainsKey(this.currentDocumentKey))
                {
                    return this.documentDataMap[this.currentDocumentKey];
                }

                return null;
            }
        }

        /// <summary>
        /// The instance is created lazily on first read, with no locking.
        /// </summary>
        public static DocumentDataManager Instance
        {
            get
            {
                if (_Instance == null)
                {
                    _Instance = new DocumentDataManager();
                }

                return _Instance;
            }
        }

        /// <summary>
        /// Passing true for overrideDocComparison reruns the whole switch even when the document's
        /// key already equals the current key.
        /// </summary>
        public void SetCurrentDocument(Document document, bool overrideDocComparison)
        {
            if (document != null)
            {
                var documentKey = GetDocumentKey(document);

                if (this.currentDocumentKey != documentKey || overrideDocComparison)
                {
                    // Removing each handler before adding it keeps it from being attached twice
                    // when the same document is set current again, so one save stores the data
                    // once.
                    document.DocumentSaving -= document_DocumentSaving;
                    document.DocumentSaving += document_DocumentSaving;
                    document.DocumentSavingAs -= document_DocumentSavingAs;
                    document.DocumentSavingAs += document_DocumentSavingAs;
                    // The key is set before the license check, so an unlicensed switch leaves a
                    // current key with no map entry.
                    this.currentDocumentKey = GetDocumentKey(document);

                    if (ElectricalApplication.ApplicationIsLicensed(true))
                    {
                        // Data is built only once per key, and later switches to the same document
                        // reuse the stored entry.
                        if (!this.documentDataMap.ContainsKey(documentKey))
                        {
                            // construct data for new document
                            var docData = new DocumentData(document);
                            this.documentDataMap[documentKey] = docData;

                            if (docData.ElectricalSchematic != null 
                                && docData.ElectricalSchematic.Project != null)
                            {
                                // Runs before Setup.Instance is replaced further down, so
                                // configurations are matched against the Setup that existed before
                                // this switch.
                                UpdateConfigurationFromSetupForProject(docData.ElectricalSchematic.Project);
                            }

                            // if the document includes values stored for legacy Wire Pull parameter names,
                            // see if those values should be copied to the updated project's parameter names
                            CopyLegacyWirePullParameters(document);
                        }

                        // Subscribers are notified before Setup.Instance is rebuilt and the wire
                        // databases reload.
                        this.OnDocumentDataSwitched(this.documentDataMap[documentKey]);
                        Settings.Setup.Instance = new Setup(document);
                        ElectricalApplication.LoadWireDatabases();
                    }
                }
            }
        }

        /// <summary>
        /// Shows the dialog only when legacy parameters exist, and copies only on Yes. Any
        /// exception, including one from the dialog or the transaction, is logged and swallowed, so
        /// the document switch continues.
        /// </summary>
        private static void CopyLegacyWirePullParameters(Document document)
        {
            try
            {
                var lpm = new WirePull.LegacyParameterManager(document, LogManager.Logger);

                if (lpm.HasLegacyParameters())
                {
                    var confirmDialog = System.Windows.MessageBox.Show("This project contains old Wire Pull parameters." +
                            "\n\nWould you like to copy values from the old parameters to the current parameters?",
                        "Contoso WireWorks", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question);

                    if (confirmDialog == System.Windows.MessageBoxResult.Yes)
                    {
                        // If UpdateParameterValues throws, Commit is skipped and disposing the
                        // open transaction rolls its changes back.
                        using (Transaction t = new Transaction(document, "Contoso WireWorks Copy Wire Pull Parameter Values"))
                        {
                            t.Start();
                            lpm.UpdateParameterValues();
                            t.Commit();

                            ElectricalApplication.ClearIdlingEventData();

                            System.Windows.MessageBox.Show($"Parameter value copy complete.",
                                "Contoso WireWorks", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error(ex, "Unable to copy legacy Wire Pull parameters.");
            }            
        }

        /// <summary>
        /// Unsaved documents have an empty PathName, so their title is used instead. For example,
        /// an unsaved "Project1" is keyed "Project1" until saved to a path, and ChangeDocumentKey
        /// can move its entry.
        /// </summary>
        public static string GetDocumentKey(Document document)
        {
            var pathName = document.PathName;

            if (string.IsNullOrEmpty(pathName))
            {
                pathName = document.Title;
            }

            return pathName;
        }

        /// <summary>
        /// Both save handlers go through SaveDataToDocument.
        /// </summary>
        private void document_DocumentSaving(object sender, Autodesk.Revit.DB.Events.DocumentSavingEventArgs e)
        {
            this.SaveDataToDocument(e.Document);
        }

        private void document_DocumentSavingAs(object sender, Autodesk.Revit.DB.Events.DocumentSavingAsEventArgs e)
        {
            this.SaveDataToDocument(e.Document);
        }

        /// <summary>
        /// Only documents that have a map entry are stored. Failures are logged and do not
        /// interrupt Revit's save.
        /// </summary>
        private void SaveDataToDocument(Document document)
        {
            var documentKey = GetDocumentKey(document);

            if (this.documentDataMap.ContainsKey(documentKey))
            {
                var documentData = this.documentDataMap[documentKey] as DocumentData;

                try
                {                    
                    using (Transaction t = new Transaction(document, "Contoso WireWorks Store Document Data"))
                    {
                        // Setup is written before the transaction starts, so it is outside the
                        // transaction's scope.
                        Setup.Instance.WriteSetupDocumentManager();
                        
                        t.Start();
                        // Both stores share one transaction, so they commit together.
                        documentData.ElectricalSchematic.Store();
                        documentData.PullCalculator.Store();
                        t.Commit();
                    }
                }
                catch (Exception ex)
                {
                    LogManager.Logger.Error(ex, "Unable to store electrical data in document's project information.");
                }
            }
        }

        /// <summary>
        /// Reapplies Setup's feeder configurations to the project of every tracked document, not
        /// only the current one.
        /// </summary>
        internal void UpdateProjectConfigurationsFromSetup()
        {            
            foreach(var docData in this.documentDataMap.Values)
            {
                if (docData != null && docData.ElectricalSchematic != null && docData.ElectricalSchematic.Project != null)
                {
                    UpdateConfigurationFromSetupForProject(docData.ElectricalSchematic.Project);
                }
            }
        }

        /// <summary>
        /// Matches by Name, and the break keeps the first match. A source document whose
        /// configuration is null or has no matching name keeps its existing object.
        /// </summary>
        private void UpdateConfigurationFromSetupForProject(Calrerel.MepSystems.Electrical.System.Project project)
        {
            if (project != null)
            {
                foreach (var sd in project.SourceDocuments)
                {
                    if (sd.Configuration != null
                        && Setup.Instance != null
                        && Setup.Instance.FeederConfigurations != null )
                    {
                        foreach (var config in Setup.Instance.FeederConfigurations)
                        {
                            if (sd.Configuration.Name == config.Name)
                            {
                                sd.Configuration = config;
                                break;
                            }
                        }
                    }
                }
            }
        }

        private void OnDocumentDataSwitched(DocumentData documentData)
        {
            // With no subscribers, nothing is raised.
            if (this.DocumentSwitched != null)
            {
                this.DocumentSwitched(this, new DocumentSwitchedEventArgs(documentData));
            }
        }

        /// <summary>
        /// Removing an unknown key does nothing, and the current key is cleared only when it is the
        /// one being closed.
        /// </summary>
        internal void CloseDocument(string documentKey)
        {
            this.documentDataMap.Remove(documentKey);

            if (this.currentDocumentKey == documentKey)
            {
                this.currentDocumentKey = null;
            }
        }

        /// <summary>
        /// If previousKey has no entry, nothing changes, not even the current key. An existing
        /// entry under newKey is overwritten by the indexer.
        /// </summary>
        internal void ChangeDocumentKey(string previousKey, string newKey)
        {
            if (this.documentDataMap.ContainsKey(previousKey))
            {
                var previousDocumentData = this.documentDataMap[previousKey];
                this.documentDataMap.Remove(previousKey);
                this.documentDataMap[newKey] = previousDocumentData;

                if (this.currentDocumentKey == previousKey)
                {
                    this.currentDocumentKey = newKey;
                }
            }
        }
    }
}

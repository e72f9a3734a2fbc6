using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Calrerel.Electrical.Revit.Settings;
using Calrerel.MepSystems.Electrical.System;

namespace Calrerel.Electrical.Revit.Schematic
{
    /// <summary>
    /// The electrical schematic of one document: the document and its project. Loading and
    /// storing the project in the document is in SchematicControl.Storage.cs.
    /// </summary>
    public partial class SchematicControl : INotifyPropertyChanged
    {
        private Document _document;
        private Project _project;

        /// <summary>
        /// The "Proximity Checks" 3D view, open while a load or an update runs.
        /// </summary>
        private View3D _rayTracingView;

        /// <summary>
        /// Unique ids of the elements seen, by element id, so deleted elements can still be found
        /// in the project.
        /// </summary>
        private Dictionary<int, string> _elementIdToUniqueIdMap = new Dictionary<int, string>();

        private int _percentComplete;

        public event PropertyChangedEventHandler PropertyChanged;

        public SchematicControl(Document document)
        {
            _document = document;
            LoadProject();
            if (_project == null)
            {
                _project = new Project();
            }
            UpdateElementIdToUniqueIdMap();
        }

        public Document Document
        {
            get { return _document; }
        }

        public Project Project
        {
            get { return _project; }
        }

        /// <summary>
        /// The view showing the schematic, when one is open; it redraws and removes diagram items.
        /// </summary>
        public ISchematicView Dialog { get; set; }

        /// <summary>
        /// How much of the project the model and the feeder schedule agree on (0 to 100).
        /// </summary>
        public int PercentComplete
        {
            get { return _percentComplete; }
            set
            {
                _percentComplete = value;
                NotifyPropertyChanged(nameof(PercentComplete));
            }
        }

        /// <summary>
        /// Writes the project into the document; runs inside the caller's transaction.
        /// </summary>
        public void Store()
        {
            StoreProject();
        }

        /// <summary>
        /// The first 3D view family type of the document.
        /// </summary>
        internal static ElementId FindViewTypeId(Document document, ViewFamily viewFamily)
        {
            ViewFamilyType viewFamilyType = new FilteredElementCollector(document).OfClass(typeof(ViewFamilyType)).Cast<ViewFamilyType>().FirstOrDefault(x => x.ViewFamily == viewFamily);
            return viewFamilyType != null ? viewFamilyType.Id : ElementId.InvalidElementId;
        }

        /// <summary>
        /// The schematic name of a panel, junction box or room: the first Setup panel name
        /// parameter with a value, else the Setup junction name parameter, else for a room its
        /// number and name. Empty for anything else and for null.
        /// </summary>
        internal static string GetPanelOrJunctionBoxName(Element element)
        {
            if (element == null || Setup.Instance == null)
            {
                return string.Empty;
            }

            string value;
            foreach (SetupParameter setupParameter in Setup.Instance.SelectedParametersPanel)
            {
                if (Calrerel.Revit.Common.ParameterHelper.LookupParameterValue(element, setupParameter.Name, out value) && !string.IsNullOrWhiteSpace(value))
                {
                    return value.Trim();
                }
            }

            if (Setup.Instance.JunctionNameParameter != null && !string.IsNullOrEmpty(Setup.Instance.JunctionNameParameter.Name)
                && Calrerel.Revit.Common.ParameterHelper.LookupParameterValue(element, Setup.Instance.JunctionNameParameter.Name, out value) && !string.IsNullOrWhiteSpace(value))
            {
                return value.Trim();
            }

            Room room = element as Room;
            if (room != null)
            {
                return (room.Number + " " + room.Name).Trim();
            }

            return string.Empty;
        }

        /// <summary>
        /// The host document or the loaded link whose path is the project source document's
        /// name; the host document when none matches.
        /// </summary>
        internal Document GetDocumentForProjectSourceDocument(string documentPath)
        {
            if (string.IsNullOrEmpty(documentPath) || string.Equals(_document.PathName, documentPath, StringComparison.OrdinalIgnoreCase))
            {
                return _document;
            }

            foreach (RevitLinkInstance link in new FilteredElementCollector(_document).OfClass(typeof(RevitLinkInstance)).Cast<RevitLinkInstance>())
            {
                Document linkDocument = link.GetLinkDocument();
                if (linkDocument != null && string.Equals(linkDocument.PathName, documentPath, StringComparison.OrdinalIgnoreCase))
                {
                    return linkDocument;
                }
            }

            return _document;
        }

        /// <summary>
        /// The id of the first unique id still in the document, else InvalidElementId.
        /// </summary>
        internal ElementId GetFirstValidElementIdFromUniqueIds(List<string> uniqueIds)
        {
            foreach (string uniqueId in uniqueIds)
            {
                Element element = _document.GetElement(uniqueId);
                if (element != null && element.IsValidObject)
                {
                    return element.Id;
                }
            }

            return ElementId.InvalidElementId;
        }

        /// <summary>
        /// Records the element id of every model element the project refers to, so a later
        /// delete event can be traced back to its unique id.
        /// </summary>
        internal void UpdateElementIdToUniqueIdMap()
        {
            if (_document == null || _project == null)
            {
                return;
            }

            IEnumerable<string> uniqueIds = _project.AllEquipmentNodes.Values.SelectMany(x => x.RevitSourceInformation)
                .Concat(_project.AllEquipmentConnectors.Values.SelectMany(x => x.RevitSourceInformation))
                .SelectMany(x => x.UniqueIds);
            foreach (string uniqueId in uniqueIds.Distinct())
            {
                Element element = _document.GetElement(uniqueId);
                if (element != null)
                {
                    _elementIdToUniqueIdMap[element.Id.IntegerValue] = uniqueId;
                }
            }
        }

        partial void LoadProject();
        partial void StoreProject();

        private void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

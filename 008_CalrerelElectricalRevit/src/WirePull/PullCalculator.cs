/*
 * Holds one document's pull results project and keeps it as JSON in an extensible-storage entity
 * on the document's project information. The constructor reads any stored project, else starts an
 * empty one, so Project is never null after construction. Replacing Project raises
 * PropertyChanged, which lets bound views refresh. Store writes the current project back and needs
 * a transaction the caller has already opened. Load and GetSchema find the storage through the
 * same schema GUID and field name.
 */
using System;
using System.ComponentModel;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Calrerel.Electrical.Revit.Settings;
using Calrerel.MepSystems.Electrical;
using Calrerel.MepSystems.Logging;

namespace Calrerel.Electrical.Revit.WirePull
{
    /// <summary>
    /// The pull calculator of one document: its results project, kept as JSON in the document's
    /// project information. The calculation itself (UpdateProjectFromRevitModel) is in
    /// PullCalculator.Calculate.cs.
    /// </summary>
    public partial class PullCalculator : INotifyPropertyChanged
    {
        /// <summary>
        /// Load and GetSchema both find the storage by this GUID, so a different value would leave
        /// projects already stored in documents unread, and Load would return null.
        /// </summary>
        private static readonly Guid _PullCalculatorProjectSchemaGuid = new Guid("6D1F3A52-8C47-4E0B-9A31-2B7E5C4D9F10");
        private static readonly string _PullCalculatorProjectSchemaJSONField = "JSON";

        private readonly Document _document;
        private ConduitPullProject _project;

        public event PropertyChangedEventHandler PropertyChanged;

        public PullCalculator(Document document)
        {
            _document = document;
            // When no project is stored, or the stored one fails to read, the calculator starts
            // from an empty project rather than null.
            _project = Load(document) ?? new ConduitPullProject();
        }

        public Document Document
        {
            get { return _document; }
        }

        /// <summary>
        /// The pane binds Project.Results, so a new project is announced.
        /// </summary>
        public ConduitPullProject Project
        {
            get { return _project; }
            set
            {
                _project = value;
                // The event is raised after the field is set, so handlers read the new project; it
                // fires even when the same instance is assigned again.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Project)));
            }
        }

        /// <summary>
        /// Writes the project as JSON onto the project information; runs inside the caller's
        /// transaction.
        /// </summary>
        public void Store()
        {
            if (_document == null || _project == null || _document.ProjectInformation == null)
            {
                return;
            }

            Schema schema = GetSchema();
            var entity = new Entity(schema);
            // Each Store puts a new entity with the whole project's JSON on the project
            // information, taking the place of the JSON stored before.
            entity.Set<string>(_PullCalculatorProjectSchemaJSONField, _project.GetJSON());
            _document.ProjectInformation.SetEntity(entity);
        }

        /// <summary>
        /// The project stored in the document, or null when none is stored or it cannot be read.
        /// </summary>
        private static ConduitPullProject Load(Document document)
        {
            // A lookup or JSON parse that throws is logged and treated as no stored project, so
            // construction still succeeds.
            try
            {
                if (document == null || document.ProjectInformation == null)
                {
                    return null;
                }

                Schema schema = Schema.Lookup(_PullCalculatorProjectSchemaGuid);
                if (schema == null)
                {
                    return null;
                }

                Entity entity = document.ProjectInformation.GetEntity(schema);
                if (entity == null || !entity.IsValid())
                {
                    return null;
                }

                string json = entity.Get<string>(_PullCalculatorProjectSchemaJSONField);
                return string.IsNullOrEmpty(json) ? null : ConduitPullProject.CreateFromJsonString(json);
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error(ex, "Unable to read the pull calculator data stored in the document.");
                return null;
            }
        }

        private static Schema GetSchema()
        {
            // The schema is built only when the lookup finds none for the GUID; it has one string
            // field, readable and writable at the public access level.
            Schema schema = Schema.Lookup(_PullCalculatorProjectSchemaGuid);
            if (schema == null)
            {
                var schemaBuilder = new SchemaBuilder(_PullCalculatorProjectSchemaGuid);
                schemaBuilder.SetSchemaName("WireWorksPullCalculatorProject");
                schemaBuilder.SetReadAccessLevel(AccessLevel.Public);
                schemaBuilder.SetWriteAccessLevel(AccessLevel.Public);
                schemaBuilder.AddSimpleField(_PullCalculatorProjectSchemaJSONField, typeof(string));
                schema = schemaBuilder.Finish();
            }

            return schema;
        }
    }
}

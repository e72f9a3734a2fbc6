/*
 * Keeps the schematic project across sessions by storing it as one JSON string in an extensible
 * storage entity on the document's project information. LoadProject finds the schema by its GUID,
 * reads the entity's JSON field and replaces _project with what it deserializes; any exception is
 * logged, and _project is left as it was. StoreProject serializes _project into a new entity with
 * the same field, first finding the schema or building it if none is registered, and caches it in
 * _ElectricalSystemProjectSchema. Both use the same serializer settings, so what one writes the
 * other can read back.
 */
using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Calrerel.Electrical.Revit.Settings;
using Calrerel.MepSystems.Electrical.System;
using Calrerel.MepSystems.Logging;
using Newtonsoft.Json;

namespace Calrerel.Electrical.Revit.Schematic
{
    /// <summary>
    /// The project kept as JSON on the document's project information, under the schema declared
    /// in SchematicControl.SupplyConnections.cs.
    /// </summary>
    public partial class SchematicControl
    {
        /// <summary>
        /// Connectors name their origin and destination nodes and nodes list their connectors, so
        /// objects are written once and referenced after; source information is kept by its type.
        /// </summary>
        private static readonly JsonSerializerSettings _JsonSerializerSettings = new JsonSerializerSettings
        {
            PreserveReferencesHandling = PreserveReferencesHandling.Objects,
            TypeNameHandling = TypeNameHandling.Auto
        };

        partial void LoadProject()
        {
            try
            {
                if (_document == null || _document.ProjectInformation == null)
                {
                    return;
                }

                Schema schema = Schema.Lookup(_ElectricalSystemProjectSchemaGuid);
                // With no schema registered under this GUID, nothing has been stored yet, so the
                // current _project stays.
                if (schema == null)
                {
                    return;
                }

                Entity entity = _document.ProjectInformation.GetEntity(schema);
                if (entity != null && entity.IsValid())
                {
                    string json = entity.Get<string>(_ElectricalSystemProjectSchemaJSONField);
                    if (!string.IsNullOrEmpty(json))
                    {
                        // _project is replaced only when the stored string is non-empty; an empty
                        // field keeps the project already in memory.
                        _project = JsonConvert.DeserializeObject<Project>(json, _JsonSerializerSettings);
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error(ex, "Unable to read the electrical data stored in the document.");
            }
        }

        partial void StoreProject()
        {
            if (_document == null || _project == null || _document.ProjectInformation == null)
            {
                return;
            }

            if (_ElectricalSystemProjectSchema == null)
            {
                _ElectricalSystemProjectSchema = Schema.Lookup(_ElectricalSystemProjectSchemaGuid);
            }

            if (_ElectricalSystemProjectSchema == null)
            {
                // The schema's field name and type must match what LoadProject reads with
                // entity.Get<string>, or stored data cannot be read back.
                var schemaBuilder = new SchemaBuilder(_ElectricalSystemProjectSchemaGuid);
                schemaBuilder.SetSchemaName("WireWorksElectricalSystemProject");
                schemaBuilder.SetReadAccessLevel(AccessLevel.Public);
                schemaBuilder.SetWriteAccessLevel(AccessLevel.Public);
                schemaBuilder.AddSimpleField(_ElectricalSystemProjectSchemaJSONField, typeof(string));
                _ElectricalSystemProjectSchema = schemaBuilder.Finish();
            }

            // A fresh entity replaces whatever the project information held under this schema.
            // Setting it changes the document, so Revit needs a transaction open around this call.
            var entity = new Entity(_ElectricalSystemProjectSchema);
            entity.Set<string>(_ElectricalSystemProjectSchemaJSONField, JsonConvert.SerializeObject(_project, _JsonSerializerSettings));
            _document.ProjectInformation.SetEntity(entity);
        }
    }
}

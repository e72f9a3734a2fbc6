/*
 * Keeps a feeder schedule in a document as one JSON string inside an extensible-storage entity on
 * the project information. Load and Save both get their schema from GetSchema, which returns the
 * registered schema with that GUID or builds it on first use. Save writes the whole schedule as
 * one string and commits it in its own transaction, and Load turns the string back into an object.
 */
using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Calrerel.ConduitStudio.Revit.Models;
using Newtonsoft.Json;

namespace Calrerel.ConduitStudio.Revit.Helpers
{
    /// <summary>
    /// Keeps the document's feeder schedule as JSON in extensible storage on its project
    /// information, so the schedule travels with the model.
    /// </summary>
    internal static class FeederScheduleStorage
    {
        /// <summary>
        /// Lookup finds the schema by this GUID, so entities stored under another GUID are not read
        /// by Load.
        /// </summary>
        private static readonly Guid SchemaGuid = new Guid("6A1E2F4C-8B3D-4E5A-9C7F-1D2B3A4C5E6F");
        private const string SchemaName = "ConduitStudioFeederSchedule";
        private const string FieldName = "FeederSchedule";

        /// <summary>
        /// The stored schedule, or null when the document holds none.
        /// </summary>
        internal static FeederSchedule Load(Document document)
        {
            if (document.ProjectInformation == null)
            {
                return null;
            }

            // The entity returned for a schema never set on the element is not valid, so the
            // IsValid check is what reports a missing schedule.
            Entity entity = document.ProjectInformation.GetEntity(GetSchema());
            if (entity == null || !entity.IsValid())
            {
                return null;
            }

            string json = entity.Get<string>(FieldName);
            // A stored empty string also counts as no schedule.
            return string.IsNullOrEmpty(json) ? null : JsonConvert.DeserializeObject<FeederSchedule>(json);
        }

        /// <summary>
        /// Stores the schedule in its own transaction; null removes the stored one.
        /// </summary>
        internal static void Save(Document document, FeederSchedule feederSchedule)
        {
            Schema schema = GetSchema();
            // Save starts its own transaction, so it must be called while no other transaction is
            // open on the document.
            using (Transaction transaction = new Transaction(document, "Save Feeder Schedule"))
            {
                transaction.Start();
                if (feederSchedule == null)
                {
                    document.ProjectInformation.DeleteEntity(schema);
                }
                else
                {
                    Entity entity = new Entity(schema);
                    entity.Set(FieldName, JsonConvert.SerializeObject(feederSchedule));
                    // SetEntity replaces the earlier entity of this schema, so each save
                    // overwrites the whole stored schedule.
                    document.ProjectInformation.SetEntity(entity);
                }
                transaction.Commit();
            }
        }

        private static Schema GetSchema()
        {
            Schema schema = Schema.Lookup(SchemaGuid);
            if (schema != null)
            {
                return schema;
            }

            SchemaBuilder builder = new SchemaBuilder(SchemaGuid);
            builder.SetSchemaName(SchemaName);
            builder.SetReadAccessLevel(AccessLevel.Public);
            builder.SetWriteAccessLevel(AccessLevel.Public);
            // The one string field holds the entire serialized schedule.
            builder.AddSimpleField(FieldName, typeof(string));
            return builder.Finish();
        }
    }
}

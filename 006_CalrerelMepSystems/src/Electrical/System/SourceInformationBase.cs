using System.Collections.Generic;
using Newtonsoft.Json;

namespace Calrerel.MepSystems.Electrical.System
{
    /// <summary>
    /// What one source (a model document or a spreadsheet) says about a node or a connector.
    /// </summary>
    public abstract class SourceInformationBase
    {
        protected SourceInformationBase()
        {
            UniqueIds = new List<string>();
        }

        /// <summary>
        /// The node or connector this information belongs to.
        /// </summary>
        [JsonIgnore]
        public EquipmentBase Owner { get; set; }

        public SourceType SourceType { get; set; }

        /// <summary>
        /// Index into the owning project's SourceDocuments.
        /// </summary>
        public int SourceDocumentIndex { get; set; }

        /// <summary>
        /// Unique ids of the model elements (or the spreadsheet record index) this information
        /// was read from.
        /// </summary>
        public List<string> UniqueIds { get; set; }
    }
}

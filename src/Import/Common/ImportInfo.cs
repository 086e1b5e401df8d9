using System;
using System.Collections.Generic;

namespace DentalDB.Import.Common
{
    /// <summary>
    /// One entry of an importer's notification list: a project that arrived, where it came from and
    /// went to, how far its import got, and the action that resolves a conflict or retries.
    /// </summary>
    public class ImportInfo
    {
        /// <summary>
        /// Identifies the project in its list; a new entry of the same id may replace the older one.
        /// </summary>
        public virtual string Id
        {
            get { return ProjectId; }
        }

        public string ProjectId { get; set; }

        /// <summary>
        /// The scanner's project folder (or file) the import read.
        /// </summary>
        public string OriginProjectPath { get; set; }

        /// <summary>
        /// The file whose arrival started the import.
        /// </summary>
        public string ImportProjectOriginalFullTriggerFileName { get; set; }

        /// <summary>
        /// The job's folder in the data storage.
        /// </summary>
        public string ProjectPath { get; set; }

        public List<string> TransferedFiles { get; set; }

        public long TreatmentId { get; set; }

        public ImportState ImportState { get; set; }

        public ProjectState ProjectState { get; set; }

        public string Error { get; set; }

        /// <summary>
        /// Resolves the conflict or retries the failed step; run by the list's resolve command.
        /// </summary>
        public Action ConflictResolveAction { get; set; }
    }
}

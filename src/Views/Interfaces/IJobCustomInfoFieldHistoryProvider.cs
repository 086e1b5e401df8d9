using System.Collections.Generic;
using DentalDB.Base.WorkParameters.Model.Treatment;

namespace DentalDB.Views.Interfaces
{
    /// <summary>
    /// Gives the values entered earlier in a custom info field (most recent first), for the
    /// field's drop-down list and its preset in new jobs.
    /// </summary>
    public interface IJobCustomInfoFieldHistoryProvider
    {
        IEnumerable<string> GetHistory(JobCustomInfoField field);

        /// <summary>
        /// The most recent entry, or null when the field has no history.
        /// </summary>
        string GetLastUsedValue(JobCustomInfoField field);
    }
}

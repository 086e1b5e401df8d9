using System.Collections.Generic;
using DentalDB.Base.WorkParameters.Model.Treatment;

namespace DentalDB.Views.Interfaces
{
    /// <summary>
    /// Earlier values entered into a custom info field, for its drop-down and its default.
    /// </summary>
    public interface IJobCustomInfoFieldHistoryProvider
    {
        /// <summary>
        /// The earlier values, most recent first; empty when the field keeps no history.
        /// </summary>
        IEnumerable<string> GetHistory(JobCustomInfoField field);

        /// <summary>
        /// The most recent value, null when there is none.
        /// </summary>
        string GetLastUsedValue(JobCustomInfoField field);
    }
}

using System.Collections.ObjectModel;

namespace DentalDB.Views.TreatmentPreview
{
    /// <summary>
    /// The status indicators of a treatment's project folder, shown by the folder watchdog
    /// (TreatmentWatchDog); <see cref="UpdateStatus"/> brings each up to date.
    /// </summary>
    public class StatusIndicatorList : ObservableCollection<StatusIndicator>
    {
        /// <summary>
        /// The steps of an order whose data files show in its folder: scan, model, construction.
        /// </summary>
        public StatusIndicatorList()
        {
            Add(new StatusIndicator("Scan", "{0}*.scanInfo"));
            Add(new StatusIndicator("Model", "{0}*.modelInfo"));
            Add(new StatusIndicator("Construction", "{0}*.constructionInfo"));
        }

        /// <summary>
        /// Updates every indicator from the files of the project folder.
        /// </summary>
        public void UpdateStatus(string path, string projectName)
        {
            foreach (var indicator in this)
            {
                indicator.UpdateStatus(path, projectName);
            }
        }
    }
}

using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using DBDentalShareConnector;
using DBDentalShareConnector.Model;
using DentalDB.DataAccess;
using DentalDB.DataAccess.Model.Treatment;
using log4net;

namespace DentalDB.Utils
{
    /// <summary>
    /// The transfers that the DentalShare download client sent from this computer: each one's
    /// .transfermetadata is filed into the folder of the job it belongs to (found by its project
    /// GUID), where it joins the job's conversations and reports its status.
    /// </summary>
    public static class DentalShareDirWatcher
    {
        private static readonly ILog _log = LogManager.GetLogger("DentalShareImport");
        private static FileSystemWatcher _watcher;

        /// <summary>
        /// The download client's folder of sent items, created when missing.
        /// </summary>
        public static Task<string> DetermineDentalShareDownloadClientSentItems()
        {
            return Task.Run(() =>
            {
                string dir = DBDentalShareConnector.Config.ApplicationSettings.SentItemsDir;
                Directory.CreateDirectory(dir);
                return dir;
            });
        }

        /// <summary>
        /// Runs the continuation with the folder lookup, on the calling thread's context.
        /// </summary>
        public static void DetermineDentalShareDownloadClientSentItems(Action<Task<string>> continuation)
        {
            TaskScheduler scheduler = SynchronizationContext.Current != null ? TaskScheduler.FromCurrentSynchronizationContext() : TaskScheduler.Default;
            DetermineDentalShareDownloadClientSentItems().ContinueWith(continuation, scheduler);
        }

        /// <summary>
        /// Files the sent items there now and then each one that appears.
        /// </summary>
        public static void ProcessSentItems(string dir)
        {
            if (string.IsNullOrEmpty(dir) || !Directory.Exists(dir))
            {
                return;
            }
            foreach (string file in Directory.GetFiles(dir, "*" + DentalshareTransferMetadata.Extension))
            {
                ProcessSentItem(file);
            }
            if (_watcher != null)
            {
                _watcher.Dispose();
            }
            SynchronizationContext context = SynchronizationContext.Current;
            _watcher = new FileSystemWatcher(dir, "*" + DentalshareTransferMetadata.Extension);
            _watcher.Created += (sender, e) =>
            {
                if (context != null)
                {
                    context.Post(state => ProcessSentItem(e.FullPath), null);
                }
                else
                {
                    ProcessSentItem(e.FullPath);
                }
            };
            _watcher.EnableRaisingEvents = true;
        }

        /// <summary>
        /// A sent item of no known job stays where it is.
        /// </summary>
        private static void ProcessSentItem(string file)
        {
            try
            {
                DentalshareTransferMetadata metadata = DentalshareTransferMetadata.Load(file);
                Treatment treatment = metadata == null || metadata.ProjectGUID == Guid.Empty ? null : DAOFactory.TreatmentDAO.GetTreatmentByProjectGUID(metadata.ProjectGUID);
                if (treatment == null)
                {
                    return;
                }
                string projectPath = treatment.GetProjectAbsolutePath();
                Directory.CreateDirectory(projectPath);
                string target = Path.Combine(projectPath, Path.GetFileName(file));
                File.Copy(file, target, true);
                File.Delete(file);
                ConversationManager.Instance.AddOrCreateConversation(DentalshareTransferMetadata.Load(target), projectPath, treatment.GetProjectId(), false);
            }
            catch (Exception ex)
            {
                _log.Error("The sent item " + file + " could not be filed", ex);
            }
        }
    }
}

// Replacement for the maker's DBDentalShareConnector library (not to be had): the upload of a
// project to DentalShare, here into the folder that stands in for the server.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using DentalConfig.FileFilters;
using DBDentalShareConnector.Model;
using log4net;

namespace DBDentalShareConnector
{
    public static class DentalShareUpload
    {
        private static readonly ILog _log = LogManager.GetLogger("DBDentalShareConnector");
        private static readonly object _lock = new object();
        private static Task _queue = Task.FromResult(0);
        private static int _running;

        /// <summary>
        /// The id of this device (the dongle's serial), sent with every transfer.
        /// </summary>
        public static string DID { get; set; }

        /// <summary>
        /// The upload configuration: <c>&lt;DentalShareUpload&gt;&lt;Recipient&gt;user@domain&lt;/Recipient&gt;&lt;RequestedService&gt;…&lt;/RequestedService&gt;&lt;/DentalShareUpload&gt;</c>,
        /// both optional (no recipient: any partner of the share).
        /// </summary>
        public static string ConfigFile { get; set; }

        public static IFilterCustomFunctionHandlerFactory ImplantPlanningFileHelper { get; set; }

        /// <summary>
        /// Whether an upload is still running; another one is then not started.
        /// </summary>
        public static bool CheckDentalShareUploadVersionIsRunning()
        {
            return Volatile.Read(ref _running) > 0;
        }

        /// <summary>
        /// Queues the upload of the project folder; false when there is no such folder or no
        /// DentalShare login. When done, the project's conversation reports the status "Sent"
        /// ("UploadFailed" on failure) through <see cref="ConversationManager.StatusUpdated"/>.
        /// </summary>
        public static bool QueueTreatmentForUpload(Guid? projectGuid, string projectDir)
        {
            if (string.IsNullOrEmpty(projectDir) || !Directory.Exists(projectDir) || !DentalShareHelper.Instance.EnsureLoggedIn())
            {
                return false;
            }
            Guid guid = projectGuid.GetValueOrDefault();
            SynchronizationContext context = SynchronizationContext.Current;
            Interlocked.Increment(ref _running);
            ConversationManager.Instance.BeginTask(guid);
            lock (_lock)
            {
                _queue = _queue.ContinueWith(previous => Upload(guid, projectDir, context), TaskScheduler.Default);
            }
            return true;
        }

        private static void Upload(Guid projectGuid, string projectDir, SynchronizationContext context)
        {
            DentalshareTransferMetadata record = null;
            string projectName = Path.GetFileName(projectDir.TrimEnd('\\', '/'));
            try
            {
                string projectFile = Directory.GetFiles(projectDir, "*.dentalProject").FirstOrDefault();
                if (projectFile != null)
                {
                    projectName = Path.GetFileNameWithoutExtension(projectFile);
                }
                XElement config = ConfigFile != null && File.Exists(ConfigFile) ? XDocument.Load(ConfigFile).Root : new XElement("DentalShareUpload");
                Conversation conversation = ConversationManager.Instance.FindLatest(projectGuid);
                string folder = TransferFolder.Create(Config.ApplicationSettings.ServerDir, projectName);
                List<string> files = TransferFolder.RelativeFiles(projectDir).Where(f => !f.EndsWith(DentalshareTransferMetadata.Extension, StringComparison.OrdinalIgnoreCase)).ToList();
                foreach (string file in files)
                {
                    string destination = Path.Combine(folder, file);
                    Directory.CreateDirectory(Path.GetDirectoryName(destination));
                    File.Copy(Path.Combine(projectDir, file), destination);
                }
                record = new DentalshareTransferMetadata
                {
                    ThreadGUID = conversation != null ? conversation.ThreadGuid : Guid.NewGuid(),
                    ProjectGUID = projectGuid,
                    ProjectName = projectName,
                    Sender = DentalShareHelper.Instance.Partner,
                    Recipient = (string)config.Element("Recipient"),
                    Date = DateTime.Now,
                    IsSentUsingBidirectionalFormat = true,
                    RequestedService = (string)config.Element("RequestedService"),
                    StatusUpdate = "Sent",
                    FileList = files
                };
                string fileName = Path.GetFileName(folder) + DentalshareTransferMetadata.Extension;
                record.Save(Path.Combine(projectDir, fileName));
                record.Save(Path.Combine(folder, fileName));
            }
            catch (Exception ex)
            {
                _log.Error("Upload of " + projectDir + " failed", ex);
                record = null;
            }
            finally
            {
                ConversationManager.Instance.EndTask(projectGuid);
                Interlocked.Decrement(ref _running);
            }
            Action report = record != null
                ? (Action)(() => ConversationManager.Instance.AddOrCreateConversation(record, projectDir, projectName, false))
                : () => ConversationManager.Instance.RaiseStatusUpdated(projectGuid, "UploadFailed");
            if (context != null)
            {
                context.Post(state => report(), null);
            }
            else
            {
                report();
            }
        }
    }
}

/*
 * Tests the sharing path. The first test logs in through UseShare, saves a project, queues it for
 * upload to a temporary server folder, and waits for the status update. A handler writes that
 * update to the treatment's database row. The second test checks that a folder watcher reports a
 * transfer metadata file written after Start. Both tests wait on an event for at most ten seconds.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using DBDentalShareConnector;
using DBDentalShareConnector.Model;
using DentalDB.Controllers;
using DentalDB.DataAccess;
using DentalDB.DataAccess.Model;
using DentalDB.DataAccess.Model.Treatment;
using DentalDB.DentalObjects;
using DentalDB.Persister.Persisters;
using DentalDB.Utils;
using Xunit;

namespace DentalDB.Tests
{
    [Collection("Database")]
    public class SharingTests
    {
        /// <summary>
        /// Puts two accounts with the same password and the domain north into the static share
        /// settings, then logs in. The sender recorded later is user@domain.
        /// </summary>
        private static void UseShare(string user)
        {
            DentalShareSettings settings = DBDentalShareConnector.Config.ApplicationSettings;
            settings.Accounts["lab"] = "pw";
            settings.Accounts["clinic"] = "pw";
            settings.Domain = "north";
            DentalShareHelper.Instance.Login(user, "pw");
        }

        [Fact]
        public void SavedProjectIsUploadedToTheShareAndItsStatusChanges()
        {
            // Projects and the share server each get a fresh folder, so the single transfer folder
            // found later belongs to this test.
            Config.ApplicationSettings.DataStoragePath = TestFiles.Folder();
            DBDentalShareConnector.Config.ApplicationSettings.ServerDir = TestFiles.Folder();
            UseShare("lab");
            var model = new LabModel();
            string error;
            var lab = new Laboratory { LaboratoryName = "Lab " + Guid.NewGuid() };
            model.AddLaboratory(lab, out error);
            var practice = new Practice { PracticeName = "Smile" };
            model.AddPractice(lab, practice, out error);
            var job = new Treatment { Practice = practice, Patient = model.AddPatient(practice, "Ann", "Lee", out error), TrayNo = 9, ProjectGUID = Guid.NewGuid() };
            // The project is written to disk and the treatment saved to the database before the
            // upload is queued. The status update looks the row up by ProjectGUID.
            Assert.True(new DentalProjectPersister(job, "2026-12-13", "DentalDB").Save().Success);
            Assert.True(new DBTreatmentSaver().Save(job, out error), error);

            var statusChanged = new ManualResetEventSlim();
            // What the treatment controller does with a status update (Instance_ProjectStatusUpdated).
            ProjectStatusUpdatedHandler handler = (guid, status) =>
            {
                DAOFactory.TreatmentDAO.UpdateDentalshareStatus(guid, status);
                statusChanged.Set();
            };
            DentalShareHelper.Instance.ProjectStatusUpdated += handler;
            try
            {
                Assert.True(DentalShareUpload.QueueTreatmentForUpload(job.ProjectGUID, job.GetProjectAbsolutePath()));
                // Waits at most ten seconds for the status update raised by the upload.
                Assert.True(statusChanged.Wait(10000));
            }
            finally
            {
                // DentalShareHelper.Instance is shared, so the handler is removed even when an
                // assert fails.
                DentalShareHelper.Instance.ProjectStatusUpdated -= handler;
            }

            Assert.Equal("Sent", DAOFactory.TreatmentDAO.GetTreatmentByProjectGUID(job.ProjectGUID.Value).DentalshareStatus);
            // Exactly one transfer folder is expected, holding the project file and one metadata
            // file.
            string transfer = Directory.GetDirectories(DBDentalShareConnector.Config.ApplicationSettings.ServerDir).Single();
            Assert.True(File.Exists(Path.Combine(transfer, Path.GetFileName(job.GetProjectFullName()))));
            DentalshareTransferMetadata sent = DentalshareTransferMetadata.Load(Directory.GetFiles(transfer, "*.transfermetadata").Single());
            Assert.Equal(job.ProjectGUID.Value, sent.ProjectGUID);
            Assert.Equal("lab@north", sent.Sender);
            // The conversation manager records the send too, with Sent as the last status of its
            // single conversation.
            Assert.True(ConversationManager.Instance.IsSentToPartner(job.ProjectGUID.Value));
            Assert.Equal("Sent", ConversationManager.Instance.GetConversations(job.ProjectGUID.Value, job.GetProjectAbsolutePath(), job.GetProjectId(), null).Single().LastStatus);
        }

        [Fact]
        public void TransferMetadataArrivingInTheProjectFolderIsNoticed()
        {
            string dir = TestFiles.Folder();
            var noticed = new ManualResetEventSlim();
            string file = null;
            var watcher = new LocalDentalshareWatcher(dir);
            watcher.ProjectUpdated += path => { file = path; noticed.Set(); };
            watcher.Start();
            Guid thread = Guid.NewGuid();
            // The file is written after Start, and the watcher hands its path to the handler.
            new DentalshareTransferMetadata { ThreadGUID = thread, StatusUpdate = "InProduction", IsResponse = true }.Save(Path.Combine(dir, "P1_1.transfermetadata"));
            Assert.True(noticed.Wait(10000));
            watcher.Stop();
            DentalshareTransferMetadata metadata = DentalshareTransferMetadata.Load(file);
            Assert.Equal(thread, metadata.ThreadGUID);
            // After loading, StatusUpdateSpecified is true, so the status is read back as present.
            Assert.True(metadata.StatusUpdateSpecified);
        }
    }
}

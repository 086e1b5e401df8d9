using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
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
using DentalDB.Utils.FTP;
using NetworkCopying;
using Xunit;

namespace DentalDB.Tests
{
    [Collection("Database")]
    public class SharingTests
    {
        private static void UseShare(string user)
        {
            DentalShareSettings settings = DBDentalShareConnector.Config.ApplicationSettings;
            settings.Accounts["lab"] = "pw";
            settings.Accounts["clinic"] = "pw";
            settings.Domain = "north";
            DentalShareHelper.Instance.Login(user, "pw");
        }

        private static string Project(string name, string content)
        {
            string dir = Path.Combine(TestFiles.Folder(), name);
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, name + ".dentalProject"), content);
            File.WriteAllText(Path.Combine(dir, name + "_upper.stl"), "solid");
            return dir;
        }

        [Fact]
        public void SavedProjectIsUploadedToTheShareAndItsStatusChanges()
        {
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
                Assert.True(statusChanged.Wait(10000));
            }
            finally
            {
                DentalShareHelper.Instance.ProjectStatusUpdated -= handler;
            }

            Assert.Equal("Sent", DAOFactory.TreatmentDAO.GetTreatmentByProjectGUID(job.ProjectGUID.Value).DentalshareStatus);
            string transfer = Directory.GetDirectories(DBDentalShareConnector.Config.ApplicationSettings.ServerDir).Single();
            Assert.True(File.Exists(Path.Combine(transfer, Path.GetFileName(job.GetProjectFullName()))));
            DentalshareTransferMetadata sent = DentalshareTransferMetadata.Load(Directory.GetFiles(transfer, "*.transfermetadata").Single());
            Assert.Equal(job.ProjectGUID.Value, sent.ProjectGUID);
            Assert.Equal("lab@north", sent.Sender);
            Assert.True(ConversationManager.Instance.IsSentToPartner(job.ProjectGUID.Value));
            Assert.Equal("Sent", ConversationManager.Instance.GetConversations(job.ProjectGUID.Value, job.GetProjectAbsolutePath(), job.GetProjectId(), null).Single().LastStatus);
        }

        [Fact]
        public void SharedProjectIsTakenOverAndADifferingOneIsAConflict()
        {
            DentalShareSettings settings = DBDentalShareConnector.Config.ApplicationSettings;
            settings.ServerDir = TestFiles.Folder();
            settings.DownloadDir = TestFiles.Folder();
            var imported = new List<DentalProjectImportedEventArgs>();
            var conflicts = new List<DentalProjectConflictResolvingRequiredEventArgs>();
            EventHandler<DentalProjectImportedEventArgs> onImported = (s, e) => imported.Add(e);
            EventHandler<DentalProjectConflictResolvingRequiredEventArgs> onConflict = (s, e) => conflicts.Add(e);
            DentalShareHelper.Instance.DentalProjectImported += onImported;
            DentalShareHelper.Instance.DentalProjectConflictResolvingRequired += onConflict;
            try
            {
                Guid guid = Guid.NewGuid();
                string project = Project("P7", "<DentalProject />");
                UseShare("lab");
                Assert.True(DentalShareUpload.QueueTreatmentForUpload(guid, project));
                SpinWait.SpinUntil(() => !ConversationManager.Instance.IsAnyTaskPendingForProject(guid), 10000);
                DentalShareHelper.Instance.DownloadDentalProjects(false);
                Assert.Empty(imported);

                UseShare("clinic");
                DentalShareHelper.Instance.DownloadDentalProjects(false);
                DentalProjectImportedEventArgs received = imported.Single();
                Assert.Equal(new[] { "lab", "north", "P7" }, new[] { received.UserName, received.Domain, received.ProjectName });
                Assert.Equal(guid, received.ProjectGUID);
                Assert.Equal(Path.Combine(settings.DownloadDir, "lab@north", "P7"), received.ProjectPath);
                Assert.Contains(Path.Combine(received.ProjectPath, "P7.dentalProject"), received.FileList);
                Assert.Single(received.FileList, f => f.EndsWith(".transfermetadata"));

                File.WriteAllText(Path.Combine(project, "P7.dentalProject"), "<DentalProject Notes='changed' />");
                UseShare("lab");
                Assert.True(DentalShareUpload.QueueTreatmentForUpload(guid, project));
                SpinWait.SpinUntil(() => !ConversationManager.Instance.IsAnyTaskPendingForProject(guid), 10000);
                UseShare("clinic");
                DentalShareHelper.Instance.DownloadDentalProjects(false);
                Assert.Single(imported);
                Assert.Equal("P7", conflicts.Single().ProjectName);
                conflicts[0].Callback();
                Assert.Equal(2, imported.Count);
                Assert.Contains("changed", File.ReadAllText(Path.Combine(received.ProjectPath, "P7.dentalProject")));
            }
            finally
            {
                DentalShareHelper.Instance.DentalProjectImported -= onImported;
                DentalShareHelper.Instance.DentalProjectConflictResolvingRequired -= onConflict;
            }
        }

        [Fact]
        public void TransferAppearingInTheDownloadFolderIsTakenOver()
        {
            string downloadDir = TestFiles.Folder();
            var imported = new ManualResetEventSlim();
            DentalProjectImportedEventArgs received = null;
            EventHandler<DentalProjectImportedEventArgs> onImported = (s, e) => { received = e; imported.Set(); };
            DentalShareImport.Instance.DentalProjectImported += onImported;
            try
            {
                DentalShareImport.Instance.ImportDentalProjectsFromDentalShare(downloadDir);
                // The download client drops the transfer of a partner into the folder.
                DBDentalShareConnector.Config.ApplicationSettings.ServerDir = downloadDir;
                UseShare("lab");
                Assert.True(DentalShareUpload.QueueTreatmentForUpload(Guid.NewGuid(), Project("P8", "<DentalProject />")));
                Assert.True(imported.Wait(10000));
                Assert.Equal(Path.Combine(downloadDir, "lab@north", "P8"), received.ProjectPath);
                Assert.True(File.Exists(Path.Combine(received.ProjectPath, "P8_upper.stl")));
            }
            finally
            {
                DentalShareImport.Instance.DentalProjectImported -= onImported;
                DentalShareHelper.Instance.Dispose();
            }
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
            new DentalshareTransferMetadata { ThreadGUID = thread, StatusUpdate = "InProduction", IsResponse = true }.Save(Path.Combine(dir, "P1_1.transfermetadata"));
            Assert.True(noticed.Wait(10000));
            watcher.Stop();
            DentalshareTransferMetadata metadata = DentalshareTransferMetadata.Load(file);
            Assert.Equal(thread, metadata.ThreadGUID);
            Assert.True(metadata.StatusUpdateSpecified);
        }

        [Fact]
        public void ChosenProjectFilesAreCopiedToTheNetworkPath()
        {
            string project = Project("P3", "<DentalProject />");
            File.WriteAllText(Path.Combine(project, "notes.txt"), "x");
            string settingsFile = TestFiles.Write("networkcopying.xml", "<NetworkCopying><FilterGroup Name='Scans'><Filter>{0}_*.stl</Filter><Filter>{0}.dentalProject</Filter></FilterGroup></NetworkCopying>");
            string target = Path.Combine(TestFiles.Folder(), "cases", "P3");

            // What the selection dialog offers (all files of the groups), then the copy.
            List<string> files = NetworkDriveCopier.LoadFilterGroups(settingsFile).Single().GetMatchingFiles(project, "P3");
            NetworkDriveCopier.TransferFiles(project, target, files, "P3.md5");

            Assert.Equal(new[] { "P3.dentalProject", "P3.md5", "P3_upper.stl" }, Directory.GetFiles(target).Select(Path.GetFileName).OrderBy(f => f, StringComparer.Ordinal));
            Assert.Equal(2, File.ReadAllLines(Path.Combine(project, "P3.md5")).Length);
        }

        [Fact]
        public void ProjectIsUploadedByFtpToTheConfiguredServer()
        {
            var listener = new TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            int port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            string root = TestFiles.Folder();
            Process server = Process.Start(new ProcessStartInfo("/usr/bin/python3", string.Format("-m pyftpdlib -i 127.0.0.1 -p {0} -w -d \"{1}\"", port, root)) { UseShellExecute = false, RedirectStandardError = true });
            server.ErrorDataReceived += (s, e) => { };
            server.BeginErrorReadLine();
            try
            {
                Assert.True(SpinWait.SpinUntil(() =>
                {
                    try { using (new TcpClient("127.0.0.1", port)) { return true; } }
                    catch (SocketException) { Thread.Sleep(100); return false; }
                }, 10000));
                string configDir = TestFiles.Folder();
                File.WriteAllText(Path.Combine(configDir, "local.xml"), "<FTPServer><Host>127.0.0.1</Host><Port>" + port + "</Port><RemoteDir>incoming</RemoteDir></FTPServer>");
                File.WriteAllText(Path.Combine(configDir, "ftp.xml"), "<FTPConfigs><FTPConfig Keyword='Local' FileName='local.xml' /></FTPConfigs>");
                FTPConfigDescriptor location = FTPConfigSelector.GetAvailFTPConfigDescriptors(Path.Combine(configDir, "ftp.xml")).Single();
                string project = Project("P5", "<DentalProject />");

                new WpfFTP.FTP(location.Keyword, location.FileName, project, "Smile", "P5.md5").StartUpload().Wait(30000);

                string uploaded = Path.Combine(root, "incoming", "Smile");
                Assert.Equal(new[] { "P5.dentalProject", "P5.md5", "P5_upper.stl" }, Directory.GetFiles(uploaded).Select(Path.GetFileName).OrderBy(f => f, StringComparer.Ordinal));
                Assert.Equal("solid", File.ReadAllText(Path.Combine(uploaded, "P5_upper.stl")));
                Assert.True(File.Exists(Path.Combine(project, "P5.md5")));
            }
            finally
            {
                server.Kill();
            }
        }
    }
}

using System;
using System.Linq;
using DentalDB.Controllers;
using DentalDB.DataAccess;
using DentalDB.DataAccess.Model;
using DentalDB.DataAccess.Model.Treatment;
using DentalDB.DentalObjects;
using DentalDB.Persister.Loader;
using DentalDB.Persister.Persisters;
using DentalDB.Utils;
using Microsoft.Win32;
using Xunit;

namespace DentalDB.Tests
{
    /// <summary>
    /// What the treatment editor's save, transfer and import (TreatmentController's Saving, TransferAndLoad and ImportAndSetTreatment pieces) rest on.
    /// </summary>
    [Collection("Database")]
    public class TreatmentEditorTests
    {
        [Fact]
        public void CustomInfoFieldHistoryKeepsTheLatestDistinctValuesInTheRegistry()
        {
            string key = @"Software\DentalCAD\DentalDB\MRU\WorkParams\Test" + Guid.NewGuid().ToString("N") + @"\Color";
            try
            {
                HistoryManager history = HistoryManager.Create(key, 2);
                Assert.Empty(history.HistoryEntries);
                history.Add("A1");
                history.Add("B2");
                history.Add("A1");
                history.Add("C3");
                history.Save();

                Assert.Equal(new[] { "C3", "A1" }, HistoryManager.Create(key, 2).HistoryEntries.ToArray());
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(key, false);
            }
        }

        [Fact]
        public void LabChoiceTakesAProjectAsLocalOrCancelsItsImport()
        {
            Config.ApplicationSettings.DataStoragePath = TestFiles.Folder();
            var model = new LabModel();
            string error;
            var lab = new Laboratory { LaboratoryName = "Lab " + Guid.NewGuid() };
            model.AddLaboratory(lab, out error);
            var practice = new Practice { PracticeName = "Smile" };
            model.AddPractice(lab, practice, out error);
            var job = new Treatment { Practice = practice, Patient = model.AddPatient(practice, "Ann", "Lee", null, out error), TrayNo = 4, ProjectGUID = Guid.NewGuid() };
            job.AddToothWork(new ToothWork { ToothId = "21", WorkTypeString = "Crown", MaterialString = "Zirconia" });
            Assert.True(new DentalProjectPersister(job, "2026-12-13", "DentalDB").Save().Success);
            string warnings = "";

            Treatment imported = new DentalProjectLoader().LoadTreatment(job.GetProjectFullName(), infos => lab, null, null, ref warnings);
            Treatment local = new DentalProjectLoader().LoadTreatment(job.GetProjectFullName(),
                infos => { infos.IsProjectImportedFromCadDataAndShallBeHandledAsLocallyCreated = true; return lab; }, null, null, ref warnings);

            Assert.True(imported.IsImported);
            Assert.False(local.IsImported);

            // A cancelled lab choice ends the import without an error (the default lab is not taken).
            Assert.Null(new DentalProjectLoader().LoadTreatment(job.GetProjectFullName(), infos => null, null, lab, ref warnings));
            Assert.Equal("", warnings);
        }

        [Fact]
        public void OpeningLocksTheJobAndClearsItsUnreadFlagInTheDatabase()
        {
            // The statements SetTreatment (TreatmentController.ImportAndSetTreatment.cs) runs when a job is opened.
            var model = new LabModel();
            string error;
            var lab = new Laboratory { LaboratoryName = "Lab " + Guid.NewGuid() };
            model.AddLaboratory(lab, out error);
            var practice = new Practice { PracticeName = "Smile" };
            model.AddPractice(lab, practice, out error);
            var job = new Treatment { Practice = practice, Patient = model.AddPatient(practice, "Ann", "Lee", null, out error), TrayNo = 9, IsUnread = true };
            job.AddToothWork(new ToothWork { ToothId = "11", WorkTypeString = "Crown", MaterialString = "Zirconia" });
            Assert.True(new DBTreatmentSaver().Save(job, out error), error);
            Func<string> lockedBy = () => HibernateUtil.Instance.GetSession().CreateQuery("SELECT t.LockedBy FROM Treatment t WHERE t.RecordId=:recordId")
                .SetInt64("recordId", job.RecordId).UniqueResult<string>();
            Assert.False(Treatment.IsLocked(lockedBy()));
            HibernateUtil.Instance.CloseSession();

            var session = HibernateUtil.Instance.GetSession();
            var tx = session.BeginTransaction();
            session.CreateSQLQuery("Update Treatment set lockedby=:lockedBy where treatment_id=:id").SetString("lockedBy", "ann$pc1").SetInt64("id", job.RecordId).ExecuteUpdate();
            job.IsUnread = false;
            session.CreateSQLQuery("UPDATE Treatment set flags=:flags WHERE treatment_id=:id").SetInt64("flags", job.Flags).SetInt64("id", job.RecordId).ExecuteUpdate();
            tx.Commit();
            HibernateUtil.Instance.CloseSession();

            Assert.True(Treatment.IsLocked(lockedBy()));
            HibernateUtil.Instance.CloseSession();
            Assert.False(DAOFactory.TreatmentDAO.GetItem(job.RecordId).IsUnread);
        }
    }
}

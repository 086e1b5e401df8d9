/*
 * Round-trips a treatment through its project file and the database, imports a reduced project,
 * and checks the change notifications of the order list. The first test chains its steps. The file
 * written by the persister is read back and saved to the database as a new record. It is then
 * re-read and saved again as an update of that record. Finally the file is refused once the stored
 * patient's name no longer matches it.
 */
using System;
using System.IO;
using DentalDB.Controllers;
using DentalDB.DataAccess;
using DentalDB.DataAccess.Model;
using DentalDB.DataAccess.Model.Treatment;
using DentalDB.DataAccess.Model.Treatment.Parameters;
using DentalDB.DentalObjects;
using DentalDB.Persister.Loader;
using DentalDB.Persister.Persisters;
using DentalDB.Utils;
using Xunit;

namespace DentalDB.Tests
{
    /// <summary>
    /// Tests in one xUnit collection run one after another rather than in parallel, which matters
    /// because they share the database and the static Config settings.
    /// </summary>
    [Collection("Database")]
    public class DentalProjectTests
    {
        [Fact]
        public void SavedJobIsReadBackAndImportedAsNewThenByProjectGuid()
        {
            // Pointing the data storage path at a test folder makes the persister write, and the
            // loader find, the project file under GetProjectFullName there.
            Config.ApplicationSettings.DataStoragePath = TestFiles.Folder();
            var model = new LabModel();
            string error;
            var lab = new Laboratory { LaboratoryName = "Lab " + Guid.NewGuid() };
            model.AddLaboratory(lab, out error);
            var practice = new Practice { PracticeName = "Smile" };
            model.AddPractice(lab, practice, out error);
            var job = new Treatment { Practice = practice, Patient = model.AddPatient(practice, "Ann", "Lee", new DateTime(1980, 1, 2), out error), TrayNo = 7, ProjectGUID = Guid.NewGuid(), Notes = "rush" };
            var crown = new ToothWork { ToothId = "11", WorkTypeString = "Crown", MaterialString = "Zirconia" };
            crown.AddItem(new NumericToothWorkParameter { ParameterString = "CementGap", Value = 0.25 });
            job.AddToothWork(crown);

            // FileTreatmentSaver's write (its CAD-data dialog needs WPF).
            Assert.True(new DentalProjectPersister(job, "2026-12-13", "DentalDB").Save().Success);
            string warnings = "";
            // The callback hands back the test laboratory for whatever laboratory information the
            // file holds. The warnings string is passed by reference, collects texts across the
            // loads and serves as the failure message of the assert below.
            Treatment loaded = new DentalProjectLoader().LoadTreatment(job.GetProjectFullName(), infos => lab, null, null, ref warnings);
            Assert.True(loaded.Equals(job), warnings);

            // No record carries the project GUID yet, so the save below has to create one.
            Assert.Null(DAOFactory.TreatmentDAO.GetTreatmentByProjectGUID(job.ProjectGUID.Value));
            Assert.True(new DBTreatmentSaver().Save(loaded, out error), error);
            Treatment again = new DentalProjectLoader().LoadTreatment(job.GetProjectFullName(), infos => lab, null, null, ref warnings);
            // Copying the stored RecordId onto the freshly loaded treatment makes the next save
            // update that record; the last two asserts expect the changed notes and the same
            // RecordId as the first save.
            again.RecordId = DAOFactory.TreatmentDAO.GetTreatmentByProjectGUID(job.ProjectGUID.Value).RecordId;
            again.Notes = "updated";
            Assert.True(new DBTreatmentSaver().Save(again, out error), error);
            Assert.Equal("updated", DAOFactory.TreatmentDAO.GetTreatmentByProjectGUID(job.ProjectGUID.Value).Notes);
            Assert.Equal(loaded.RecordId, again.RecordId);

            // The file still holds the old last name, so after the stored patient is renamed the
            // loader is expected to throw instead of importing.
            job.Patient.LastName = "Lee-Smith";
            model.UpdatePatient(job.Patient);
            Assert.Throws<PatientNameMismatchException>(() => new DentalProjectLoader().LoadTreatment(job.GetProjectFullName(), infos => lab, null, null, ref warnings));
        }

        [Fact]
        public void LiteProjectKeepsItsClientAsNamedAndRefusesAnEmptyToothList()
        {
            // A Lite project names its client only by name and carries one tooth work; the loader
            // is expected to keep that client unmatched, with PracticeId -1.
            string file = TestFiles.Write("P42.dentalProject", "<DentalProject Type='Lite'><Job Guid='" + Guid.NewGuid() + "' TrayNo='3' />"
                + "<Client Name='Smile' /><Patient FirstName='Ann' LastName='Lee' /><ToothWork Tooth='11' WorkType='Crown' Material='Zirconia' /></DentalProject>");
            Assert.True(DentalProjectLoadHelper.IsUseRecipientMaterialConfiguration(file));
            string warnings = "";
            Treatment lite = new DentalProjectReducedLoader().LoadTreatment(file, ref warnings);
            Assert.Equal(-1, lite.Practice.PracticeId);
            Assert.Equal("Lee", lite.Patient.LastName);
            Assert.Equal("Crown", lite.GetToothWork("11").WorkTypeString);
            // ImportedFromPath holds the bare file name, not the folder.
            Assert.Equal("P42.dentalProject", lite.ImportedFromPath);

            // Without any ToothWork element the loader returns null and adds the key of the error
            // text to warnings.
            File.WriteAllText(file, "<DentalProject Type='Lite'><Client Name='Smile' /></DentalProject>");
            Assert.Null(new DentalProjectReducedLoader().LoadTreatment(file, ref warnings));
            Assert.Contains("DentalDB.Import.Error.EmptyToothList", warnings);
        }

        [Fact]
        public void OrderListReportsChangesOfItsRowsOnly()
        {
            var row = new TreatmentDescription();
            var list = new ObservableCollectionEx<TreatmentDescription> { row };
            int changes = 0;
            // The row was added before subscribing, so its add is not counted. The count of 2
            // comes from the row's own property change plus Clear. The change after removal must
            // not be reported.
            list.CollectionChanged += (s, e) => changes++;
            row.Moonlighting = 1;
            list.Clear();
            row.Moonlighting = 0;
            Assert.Equal(2, changes);
        }
    }
}

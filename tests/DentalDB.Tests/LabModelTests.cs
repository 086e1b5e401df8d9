/*
 * Exercises the lab model and its controllers against the shared database: adding, validating,
 * updating and removing laboratories, practices, patients and technicians, plus the practices for
 * scan imports and chairside work. Each test makes its own laboratory under a GUID-based name,
 * because rows stay in the database from test to test and names or per-laboratory ids would
 * otherwise collide. Results are checked on the in-memory objects and again by reading back
 * through DAOFactory or a new LabModel.
 */
using System;
using System.Linq;
using DentalDB.Controllers;
using DentalDB.DataAccess;
using DentalDB.DataAccess.Model;
using DentalDB.DentalObjects;
using DentalDB.DentalObjects.Controllers;
using Xunit;

namespace DentalDB.Tests
{
    /// <summary>
    /// Shares the "Database" collection with the other database tests, so none of them run at the
    /// same time.
    /// </summary>
    [Collection("Database")]
    public class LabModelTests
    {
        /// <summary>
        /// xUnit creates a new instance of the class for each test, so every test gets a fresh
        /// model.
        /// </summary>
        private readonly LabModel _model = new LabModel();

        /// <summary>
        /// Adds a laboratory and fails the test at once on any error; throughout these tests an
        /// empty error string means success.
        /// </summary>
        private Laboratory NewLab(string name)
        {
            var controller = new LaboratoryController(_model);
            var lab = new Laboratory { LaboratoryName = name };
            string error;
            controller.AddLaboratory(lab, out error);
            Assert.Equal("", error);
            return lab;
        }

        [Fact]
        public void LaboratoryIsAddedFoundAndUpdatedAndNeedsANameAndAFreeId()
        {
            var controller = new LaboratoryController(_model);
            string error;
            // A name of blanks only counts as missing.
            controller.AddLaboratory(new Laboratory { LaboratoryName = " " }, out error);
            Assert.NotEqual("", error);

            Laboratory lab = NewLab("North " + Guid.NewGuid());
            Assert.NotNull(_model.DefaultLaboratory);
            Assert.True(lab.LaboratoryId > 0);
            // The added object itself, not a copy, is expected at the end of the controller's
            // list.
            Assert.Same(lab, controller.LaboratoryList.Last());

            // Reusing the id of an existing laboratory is refused even under another name.
            controller.AddLaboratory(new Laboratory { LaboratoryId = lab.LaboratoryId, LaboratoryName = "Twin" }, out error);
            Assert.NotEqual("", error);

            string name = "South " + Guid.NewGuid();
            lab.LaboratoryName = name;
            controller.CurrentLaboratory = lab;
            controller.SaveCurrent();
            Assert.Equal(lab.LaboratoryId, DAOFactory.LaboratoryDAO.FindByName(name).Single().LaboratoryId);
            // A new LabModel loads its list from the database, so finding the new name there shows
            // the rename was stored.
            Assert.Contains(new LabModel().LabList, l => l.LaboratoryName == name);
        }

        [Fact]
        public void PracticeIsAddedUpdatedAndFound()
        {
            Laboratory lab = NewLab("Lab " + Guid.NewGuid());
            var controller = new PracticeController(lab, _model);
            string error;
            controller.AddPractice(new Practice { PracticeName = "" }, out error);
            Assert.NotEqual("", error);

            var practice = new Practice { PracticeName = " Smile " };
            practice.PracticeAddress.City = "Bern";
            controller.AddPractice(practice, out error);
            Assert.Equal("", error);
            // Practice ids count per laboratory: the first practice of a new laboratory gets 1,
            // and its row is later found by laboratory id plus that number. The name is trimmed on
            // add.
            Assert.Equal(1, practice.PracticeId);
            Assert.Equal("Smile", practice.PracticeName);
            Assert.Same(practice, controller.CurrentPractice);
            // Id 1 is already taken in this laboratory, so this add fails.
            controller.AddPractice(new Practice { PracticeId = 1, PracticeName = "Other" }, out error);
            Assert.NotEqual("", error);

            // The trailing blank is trimmed on save, and the address set before the add is stored
            // with the practice.
            practice.PracticeName = "Bright ";
            controller.SaveCurrent();
            Practice stored = DAOFactory.PracticeDAO.GetItem(new PracticeIdentifier(lab.LaboratoryId, 1));
            Assert.Equal("Bright", stored.PracticeName);
            Assert.Equal("Bern", stored.PracticeAddress.City);
            Assert.Equal(lab.LaboratoryId, stored.Laboratory.LaboratoryId);
            Assert.Single(DAOFactory.PracticeDAO.FindByName(lab, "Bright"));
        }

        [Fact]
        public void PatientIsAddedWithTrimmedNamesUpdatedAndNeedsAName()
        {
            Laboratory lab = NewLab("Lab " + Guid.NewGuid());
            var practice = new Practice { PracticeName = "Smile" };
            string error;
            _model.AddPractice(lab, practice, out error);
            var controller = new PatientController(practice, _model);

            // An empty last name and a blank first name are refused with null and an error text.
            Assert.Null(controller.AddPatient(" ", "", new DateTime(1970, 1, 2), out error));
            Assert.NotEqual("", error);
            Patient ann = controller.AddPatient(" Ann ", "Lee", new DateTime(1970, 1, 2), out error);
            Assert.Equal("", error);
            Assert.Equal("Ann", ann.FirstName);
            // This overload takes an explicit patient id; a second patient with the same id is
            // refused.
            Patient bo = controller.AddPatient(7, "Bo", "Kim", out error);
            Assert.Equal(7, bo.PatientId);
            Assert.Null(controller.AddPatient(7, "Cy", "Kim", out error));
            Assert.NotEqual("", error);

            ann.LastName = "Park";
            controller.CurrentPatient = ann;
            controller.SaveCurrent();
            Practice stored = DAOFactory.PracticeDAO.GetItem(practice.Id);
            // Ordered by id, rename first, so the generated id of the first patient must be below
            // 7; the rename reached the database and the date of birth was kept.
            Assert.Equal(new[] { "Park", "Kim" }, stored.PatientList.OrderBy(p => p.PatientId).Select(p => p.LastName));
            Assert.Equal(new DateTime(1970, 1, 2), stored.PatientList.First(p => p.PatientId == ann.PatientId).DateOfBirth);
        }

        [Fact]
        public void TechnicianIsAddedUpdatedAndNeedsAFreeId()
        {
            Laboratory lab = NewLab("Lab " + Guid.NewGuid());
            var controller = new TechnicianController(lab, _model);
            string error;
            var tom = new Technician { FirstName = "Tom", LastName = "Ray" };
            controller.AddTechnician(tom, out error);
            Assert.Equal("", error);
            // The first technician of a new laboratory gets id 1, and that id cannot be taken
            // again.
            Assert.Equal(1, tom.TechnicianId);
            controller.AddTechnician(new Technician { TechnicianId = 1, FirstName = "Tim" }, out error);
            Assert.NotEqual("", error);

            tom.LastName = " Roy ";
            // CurrentTechnician is never set here, so the test relies on the add having made the
            // new technician current; the last name is stored trimmed.
            controller.SaveCurrent();
            Assert.Equal("Roy", DAOFactory.LaboratoryDAO.GetItem(lab.LaboratoryId).TechnicianList.Single().LastName);
            Assert.True(controller.TechnicianWithNameExists("Tom", "Roy"));
        }
    
        [Fact]
        public void PatientTechnicianAndPracticeAreRemovedWithTheirRows()
        {
            // The controllers' Remove* ask through message boxes (WPF) first; the model below them does the removal.
            Laboratory lab = NewLab("Lab " + Guid.NewGuid());
            string error;
            var practice = new Practice { PracticeName = "Smile" };
            _model.AddPractice(lab, practice, out error);
            Patient ann = _model.AddPatient(practice, "Ann", "Lee", out error);
            Patient bo = _model.AddPatient(practice, "Bo", "Kim", out error);
            var tom = new Technician { FirstName = "Tom" };
            _model.AddTechnician(lab, tom, out error);

            // The patient passed in is a separately loaded object, yet the entry in the in-memory
            // list has to go as well.
            _model.RemovePatient(practice, DAOFactory.PatientDAO.GetItem(ann.Id));
            Assert.Equal(new[] { bo }, practice.PatientList);
            Assert.Null(DAOFactory.PatientDAO.GetItem(ann.Id));
            _model.RemoveTechnician(lab, DAOFactory.TechnicianDAO.GetItem(tom.Id));
            Assert.Empty(lab.TechnicianList);
            Assert.Empty(DAOFactory.LaboratoryDAO.GetItem(lab.LaboratoryId).TechnicianList);
            // Removing the practice also deletes the patient still in it.
            _model.RemovePractice(lab, practice);
            Assert.Empty(lab.PracticeList);
            Assert.Null(DAOFactory.PracticeDAO.GetItem(practice.Id));
            Assert.Null(DAOFactory.PatientDAO.GetItem(bo.Id));
        }

        [Fact]
        public void ScanImport04PracticeIsCreatedInTheOwnLabAndChairsidePracticeFollowsItsSetting()
        {
            string error;
            // The scan-import practice lives on in the shared database, so it is created only when
            // it is not there yet.
            if (!_model.ScanImport04DummyPracticeExists())
            {
                Assert.True(_model.CreateScanImport04DummyPractice(out error));
            }
            Practice e4d = _model.ScanImport04Practice;
            // It belongs to the default laboratory, and a freshly loaded model lists it there too.
            Assert.Same(_model.DefaultLaboratory, e4d.Laboratory);
            Assert.Contains(new LabModel().DefaultLaboratory.PracticeList, p => p.PracticeId == e4d.PracticeId);

            // Expected null while ChairsideClientId is 0. Setting the id makes the model return
            // the very same practice, and the setting is reset in finally because it is static.
            Assert.Null(_model.ChairSidePractice);
            Config.ApplicationSettings.ChairsideClientId = e4d.PracticeId;
            try
            {
                Assert.Same(e4d, _model.ChairSidePractice);
            }
            finally
            {
                Config.ApplicationSettings.ChairsideClientId = 0;
            }
        }
}
}

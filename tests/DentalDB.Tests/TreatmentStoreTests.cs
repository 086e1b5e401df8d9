/*
 * Stores fully populated treatments through the database layer and reads them back, and checks
 * that practice-specific work defaults can be removed. The main test saves a treatment whose crown
 * carries numeric, textual, dependent and material parameters, together with a treatment parameter
 * and a custom info field. It then reads that treatment by record id, by project GUID and by date,
 * tray and laboratory. It goes on to check the tray numbers given to treatments saved without one,
 * that saving a clone updates the existing record, and the error raised for an unknown id. Both
 * tests start from a laboratory and practice made by NewPractice through the LabModel field.
 */
using System;
using System.Linq;
using DentalDB.Base.WorkParameters.Model.Materials;
using DentalDB.Controllers;
using DentalDB.DataAccess;
using DentalDB.DataAccess.Model;
using DentalDB.DataAccess.Model.Treatment;
using DentalDB.DataAccess.Model.Treatment.MaterialParameters;
using DentalDB.DataAccess.Model.Treatment.Parameters;
using DentalDB.DataAccess.Model.Treatment.TreatmentParameters;
using DentalDB.DentalObjects;
using DentalDB.DentalObjects.Utils;
using DentalDB.Persister.Common.DBPersister;
using NHibernate;
using Xunit;

namespace DentalDB.Tests
{
    [Collection("Database")]
    public class TreatmentStoreTests
    {
        /// <summary>
        /// xUnit creates a new class instance per test, so each test gets its own LabModel.
        /// </summary>
        private readonly LabModel _model = new LabModel();

        /// <summary>
        /// The GUID-based laboratory name means every call creates a new laboratory, so records
        /// saved by other runs are not found through it.
        /// </summary>
        private Practice NewPractice()
        {
            var lab = new Laboratory { LaboratoryName = "Lab " + Guid.NewGuid() };
            var practice = new Practice { PracticeName = "Smile" };
            // The error outputs are not checked here. A failure shows up later as a failed save or
            // lookup.
            string error;
            _model.AddLaboratory(lab, out error);
            _model.AddPractice(lab, practice, out error);
            return practice;
        }

        [Fact]
        public void TreatmentIsStoredAndReadBackByIdAndByProjectGuid()
        {
            Practice practice = NewPractice();
            string error;
            // Tray 4 and IsUnread are checked after the reload. Tray 4 is also the highest tray in
            // this laboratory when the trayless treatments are saved below.
            var treatment = new Treatment { WorkParamsInfo = WorkParamsInfoHelper.FromFileReadOnly(Config.ApplicationSettings.WorkParamsDB, true), Practice = practice, Patient = _model.AddPatient(practice, "Ann", "Lee", out error), TrayNo = 4, ProjectGUID = Guid.NewGuid(), IsUnread = true };
            var crown = new ToothWork { ToothId = "11", WorkTypeString = "Crown", MaterialString = "Zirconia", MesialConnector = true };
            // Values exact as float too: Mono's SQLite provider reads REAL columns as float.
            crown.AddItem(new NumericToothWorkParameter { ParameterString = "CementGap", Value = 0.25 });
            var margin = new TextualToothWorkParameter { ParameterString = "Margin", ValueString = "Chamfer" };
            // The dependent value Wide hangs under the Margin parameter and is checked after the
            // reload through its DependentParameterList.
            margin.AddDependentParameter(new TextualDependentToothWorkParameter { DependentParameterString = "Margin.Width", DependentParamValueString = "Wide" });
            crown.AddItem(margin);
            crown.MaterialParameterList.Add(new ValuedTextualMaterialParameter { ShortName = "Shade", ValueString = "A3" });
            treatment.AddToothWork(crown);
            treatment.TreatmentParameterList.Add(new ValuedTextualTreatmentParameter { ParameterString = "ToothColor", ValueString = "A2" });
            treatment.CustomInfoFieldList.Add(new ValuedJobCustomInfoField { FieldId = "Order", Value = "A-17" });

            // Saving sets treatment.RecordId, which every lookup below uses.
            TreatmentDBWriter.GetInstance().Save(treatment);

            Treatment byId = DAOFactory.TreatmentDAO.GetItem(treatment.RecordId);
            // Compares the loaded treatment with the saved one, leaving out the date and notes.
            Assert.True(byId.IsSameExceptDateAndNotes(treatment));
            Assert.True(byId.IsUnread);
            Assert.Equal("Wide", byId.GetToothWork("11").GetTextualParameter("Margin").DependentParameterList.Single().DependentParamValueString);
            Assert.Equal(0.25, byId.GetToothWork("11").Items.OfType<NumericToothWorkParameter>().Single().Value);
            // After this call, the checks below read resolved objects from the work parameters:
            // the material's full name and the descriptions of the values.
            byId.UpdateWorkParams();
            Assert.Equal("Zirconia", byId.GetToothWork("11").Material.FullName);
            Assert.Equal("Chamfer", byId.GetToothWork("11").GetTextualParameter("Margin").Value.Description);
            Assert.Equal("A3", ((TextualMaterialParameterValue)((ValuedTextualMaterialParameter)byId.GetToothWork("11").MaterialParameterList.Single()).Value).Description);
            // The description comes from the configuration, which is why it differs from the key
            // ToothColor.
            Assert.Equal("Tooth colour", byId.GetTreatmentParam("ToothColor").Description);
            Treatment byGuid = DAOFactory.TreatmentDAO.GetTreatmentByProjectGUID(treatment.ProjectGUID.Value);
            Assert.Equal(treatment.RecordId, byGuid.RecordId);
            long found = 0;
            // Finds the record by its date, tray number 4 and laboratory id, and returns its id
            // through found.
            Assert.True(DAOFactory.TreatmentDAO.TreatmentExists(treatment.Date, 4, practice.Id.LaboratoryId, ref found));
            Assert.Equal(treatment.RecordId, found);
            var first = new Treatment { Practice = practice };
            var second = new Treatment { Practice = practice };
            // Neither treatment has a tray number, so saving assigns them numbers.
            Assert.True(new DBTreatmentSaver().Save(first, out error) && new DBTreatmentSaver().Save(second, out error), error);
            // Traced: the highest tray is 4, so the two saves get 5 and then 6.
            Assert.Equal(new[] { 5L, 6L }, new[] { first.TrayNo, second.TrayNo });
            // Different tray numbers give different storage paths.
            Assert.NotEqual(first.StoragePath(), second.StoragePath());
            first.TrayNo = 0;
            // A tray number of 0 on a treatment that is already saved counts as unset. Saving
            // therefore gives it the next number, 7, not its old 5.
            Assert.True(new DBTreatmentSaver().Save(first, out error), error);
            Assert.Equal(7L, first.TrayNo);
            Assert.NotEqual(first.StoragePath(), second.StoragePath());

            var copy = (Treatment)byId.Clone();
            copy.GetToothWork("11").MaterialString = "Gold";
            // The clone keeps the RecordId, so this save changes the existing record.
            TreatmentDBWriter.GetInstance().Save(copy);
            // Single shows that the tooth work was updated in place rather than added a second
            // time.
            Assert.Equal("Gold", DAOFactory.TreatmentDAO.GetItem(treatment.RecordId).ToothList.Single().MaterialString);

            // No row exists for an id 1000 above the saved one, and the error arrives wrapped in
            // another exception.
            Exception missing = Assert.ThrowsAny<Exception>(() => DAOFactory.TreatmentDAO.GetItem(treatment.RecordId + 1000));
            // The inner exception carries NHibernate's message for a missing row.
            Assert.StartsWith("No row with the given identifier exists", missing.InnerException.Message);
        }

        [Fact]
        public void ClientSpecificDefaultsOfAPracticeAreRemoved()
        {
            Practice practice = NewPractice();
            // Tying the definition to the practice makes it a default for this client only.
            var definition = new CustomWorkDefinition { Practice = practice, WorkTypeString = "Crown", MaterialString = "Zirconia" };
            definition.ParamList.Add(new NumericToothWorkParameter { ParameterString = "CementGap", Value = 0.5 });
            DAOFactory.CustomWorkDefinitionDAO.Save(definition);
            // Looked up by work type, material and practice, the definition returns the stored gap
            // of 0.5.
            Assert.Equal(0.5, ((NumericToothWorkParameter)CustomWorkDefinition.FindNumericParameter("CementGap",
                DAOFactory.CustomWorkDefinitionDAO.GetCustomWorkDefinition("Crown", "Zirconia", practice).ParamList)).Value);

            DAOFactory.CustomWorkDefinitionDAO.RemoveClientSpecificDefaults(practice);

            // After the removal, the same lookup finds nothing and returns null.
            Assert.Null(DAOFactory.CustomWorkDefinitionDAO.GetCustomWorkDefinition("Crown", "Zirconia", practice));
        }
    }
}

/*
 * Saves an order to the database after the wrapped saver, if there is one, has run, and reports
 * whether both steps worked, with their messages joined. A failure of the wrapped saver does not
 * stop the database write. A DataException from the persister becomes a message and a false
 * result, while any other exception leaves Save.
 */
using System;
using DentalDB.DataAccess.Model.Treatment;
using DentalDB.Persister.Common;

namespace DentalDB.Controllers
{
    public class DBTreatmentSaver : TreatmentSaver
    {

        public DBTreatmentSaver() { }

        public DBTreatmentSaver(TreatmentSaver treatmentSaver)
            : base(treatmentSaver) { }

        public override Boolean Writes2FileSystem
        {
            get
            {
                // Only a wrapped saver can write files, so without one this is false.
                return saverDecorator != null ? saverDecorator.Writes2FileSystem : false;
            }
        }

        public override Boolean Save(Treatment t, out String errorMessage)
        {
            errorMessage = "";
            Boolean success = true;

            if (saverDecorator != null)
            {
                String errorMessageDeco = "";
                success = success && saverDecorator.Save(t, out errorMessageDeco);

                errorMessage = errorMessage + Environment.NewLine + errorMessageDeco;
            }

            ITreatmentPersister treatmentPersister = DentalDB.Persister.Common.DBPersister.TreatmentDBWriter.GetInstance();
            try
            {
                treatmentPersister.Save(t);
            }
            catch (NHibernate.Exceptions.DataException dataEx)
            {
                errorMessage = errorMessage + Environment.NewLine + DentalDB.DentalObjects.Utils.Utils.ExpandExceptionMessage(dataEx);
                success = false;
            }

            return success;
        }
    }
}

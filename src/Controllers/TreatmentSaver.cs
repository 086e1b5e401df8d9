/*
 * Base of the order savers, which wrap one another: in the savers shown, a saver built on another
 * runs that one first in Save and then does its own storage.
 */
using System;
using DentalDB.DataAccess.Model.Treatment;

namespace DentalDB.Controllers
{
    public abstract class TreatmentSaver
    {
        protected TreatmentSaver saverDecorator = null;

        public abstract Boolean Save(Treatment t, out String errorMessage);
        
        public abstract Boolean Writes2FileSystem { get; }

        public TreatmentSaver() { }

        public TreatmentSaver(TreatmentSaver decoratedTreatmentSaver)
        {
            saverDecorator = decoratedTreatmentSaver;
        }
    }
}

/*
 * Wraps a LabModel for the UI: it exposes the model's laboratory, country and language
 * collections, re-raises the model's LaboratoryList change, and tracks a current laboratory that
 * is announced to colleagues through Mediator and written back through the laboratory DAO.
 */
using System;
using System.Collections.ObjectModel;
using DentalDB.DataAccess.Model;
using DentalDB.DentalObjects;
using DentalDB.DentalObjects.Controllers;
using DentalConfig;
using DentalDB.DataAccess;


namespace DentalDB.Controllers
{
    public class LaboratoryController : AbstractController
    {
        public delegate void NotifyEmptyList();
        public event NotifyEmptyList NotifyEmptyListEvent;
        private LabModel _model;
        public ObservableCollection<Laboratory> LaboratoryList
        {
            get
            {
                return _model.LabList;
            }
        }
        private void OnNotifyEmptyList()
        {
            if (NotifyEmptyListEvent != null)
            {
                NotifyEmptyListEvent();
            }
        }

       /// <summary>
       /// Subscribes to the model's PropertyChanged at construction, so the model must not be null.
       /// </summary>
       public LaboratoryController(LabModel model)
        {
            _model = model;
            this._model.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(_model_PropertyChanged);
        }

        private Laboratory _currentLaboratory;
        public Laboratory CurrentLaboratory
        {
            get
            {
                return _currentLaboratory;
            }
            set
            {
                _currentLaboratory = value;
                OnPropertyChanged("CurrentLaboratory");
            }
        }

        /// <summary>
        /// Forwards only the LaboratoryList change; other model property names are not re-raised.
        /// </summary>
        void _model_PropertyChanged(object o, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "LaboratoryList") OnPropertyChanged("LaboratoryList");
        }

        /// <summary>
        /// The model reports failure through the out string. Any value other than String.Empty,
        /// null included, stops here and leaves CurrentLaboratory unchanged; on success the new lab
        /// becomes current and is broadcast.
        /// </summary>
        public void AddLaboratory(Laboratory lab, out string exception)
        {
            exception = String.Empty;
            _model.AddLaboratory(lab, out exception);
            if (exception != String.Empty) return;
            CurrentLaboratory = lab;
            PropagateLaboratory();
        }

        /// <summary>
        /// Sends the "selectLaboratory" message carrying the current lab; nothing is sent while
        /// CurrentLaboratory is null.
        /// </summary>
        internal void PropagateLaboratory()
        {
            if(CurrentLaboratory != null) Mediator.NotifyColleagues("selectLaboratory", CurrentLaboratory);
        }


        internal void SaveCurrent()
        {
            DAOFactory.LaboratoryDAO.Update(CurrentLaboratory);
        }

        public ObservableCollection<Country> Countries
        {
            get
            {
                return _model.CountryList;
            }
        }
        public ObservableCollection<Language> Languages
        {
            get { return _model.LanguageList; }
        }
    }
}

/*
 * Describes one locally stored material configuration file and exposes its machine filters for
 * selection in the view. The constructor loads the file into an XDocument. Any load failure is
 * recorded in ErrorMessage, which drives IsInitializationFailed and the warning icon. MachineList
 * lazily reads the embedded filter definition from that document and wraps each MaterialFilter in
 * a MachineInfoViewModel. It seeds each selection from the shared preference store, and each later
 * change of a machine's IsSelected is written back to that store under an id derived from the file
 * name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;
using System.IO;

using System.Xml.Linq;
using System.Xml;
using System.Xml.Serialization;


using DentalConfig;
using DentalConfig.Utils;
using DentalDB.DentalObjects;
using DentalDB.DentalObjects.Utils;
using DentalDB.Views;
using DentalDB.DataAccess.Model;
using GalaSoft.MvvmLight;

namespace DentalDB.ViewModels
{
    public class LocalWorkParamDescriptor
    {
        public string Key { get; set; }
        /// <summary>
        /// Looked up from Key through the application settings on every read; nothing is cached.
        /// </summary>
        public string Description { get { return Config.ApplicationSettings.WorkParamsDBTranslateProviderName(Key); } }   
      
        public string FileName { get; set; }
        /// <summary>
        /// Derived from FileName on each read and used as the key for this file's machine choices
        /// in _mfs.
        /// </summary>
        private string UserPreferenceId { get { return WorkParamsHelper.GetNameFromFileName(FileName); } }
        
        private List<MachineInfoViewModel> _machineList = new List<MachineInfoViewModel>();
        public List<MachineInfoViewModel> MachineList {
            get
            {
                // The filter list is parsed lazily, once, on first access; a parse failure leaves
                // _mfd null and the list empty, so later reads retry the parse.
                if (HasMaterialFilterEmbedded && _mfd == null)
                {
                   
					System.Xml.XmlReader reader = null;
                    try
                    {
						reader = WorkParamsInfo.GetFilterXmlReader(_xmlDoc);

                        if (reader != null)
                        {
                            using (reader)
                            {
								_mfd = MaterialFilterDefinition.Load(reader);
                                
                           
                            }
                            if (_mfd != null)
                            {
                                foreach (MaterialFilter mf in _mfd.MaterialFilterList)
                                {
                                    MachineInfoViewModel vm = new MachineInfoViewModel(mf);
                                    _machineList.Add(vm);
                                    // Optional filters take the stored user choice; non-optional
                                    // ones are selected exactly when they are enabled for user
                                    // selection. The handler is attached only after this
                                    // assignment, so seeding the value does not write it back to
                                    // the preference store.
                                    vm.IsSelected = (mf.IsOptional && _mfs.GetValue(UserPreferenceId, mf)) ||
                                        (!mf.IsOptional && mf.IsEnabledForUserSelection);
                                    
                                    vm.PropertyChanged += mivm_PropertyChanged;
                                }
                            }
                        }
                   
                    
                    }
                    catch (Exception ex)
                    {
                        // Any parse error yields an empty machine list instead of an exception
                        // from a property getter bound to the view; the error is recorded.
                        _mfd = null;
                        _machineList.Clear();
                        ErrorReporting.AddSessionEvent(string.Format("Error reading the machines of material configuration file {0}:\r\n{1}", FileName, ex.GetExceptionMessageIncludingInnerExceptions()));
                    }
                }
                return _machineList;
            }
        }

        /// <summary>
        /// Persists a user's toggle of a machine immediately; other property changes are ignored.
        /// </summary>
        private void mivm_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsSelected")
            {
                MachineInfoViewModel vm = sender as MachineInfoViewModel;
                _mfs.UpdateSetting(UserPreferenceId, vm.Model, vm.IsSelected);                
            }
        }

        public bool IsMachineSelectionPossible
        {
            // False when the file has no embedded filter or every filter is mandatory, since then
            // there is nothing for the user to toggle.
            get { return HasMaterialFilterEmbedded && MachineList.Any(m => m.IsOptional); }
        }

        public bool AnyMachineSelected
        {
            // Reading this can trigger the lazy parse in MachineList; with no filters it is false.
            get { return MachineList.Any(m => m.IsSelected); }
        }        
        
        private DentalDB.DentalObjects.MaterialFilterDefinition _mfd;
        private bool? _hasMaterialFilterEmbedded;
        private WorkParamsMachinePreferenceList _mfs;
		XDocument _xmlDoc;
		/// <summary>
		/// False when the file could not be loaded; otherwise the document is queried once and the
		/// answer cached in _hasMaterialFilterEmbedded.
		/// </summary>
		private bool HasMaterialFilterEmbedded
        {
            get
            {
				if (_xmlDoc == null)
					return false;

                if(_hasMaterialFilterEmbedded == null)
                {
						_hasMaterialFilterEmbedded = WorkParamsInfo.GetIsMaterialFilterEmbedded(_xmlDoc);
                }
                return _hasMaterialFilterEmbedded.Value;
            }
        }

        public bool IsInitializationFailed { get { return !string.IsNullOrEmpty(this.ErrorMessage); } }

        public string ErrorMessage { get; private set; }

        

        public System.Windows.Media.ImageSource IconForDisplay {
            get
            {
                // Null when loading succeeded, so the view shows no icon.
                if (IsInitializationFailed)
                    return ConfigBase.Icon["ExclamationIcon"];
                else
                    return null;
            }
        }


        /// <summary>
        /// Does not throw for an unreadable or malformed file: the failure is kept in ErrorMessage
        /// and _xmlDoc stays null, which makes HasMaterialFilterEmbedded false and MachineList
        /// empty.
        /// </summary>
        public LocalWorkParamDescriptor(string key, string fileName, WorkParamsMachinePreferenceList mfs)
        {
            this.Key = key;
            this.FileName = fileName;
            this._mfs = mfs;
			try
			{
                // The reader is disposed as soon as the document is parsed, so the file is not
                // held open afterwards.
                using (StreamReader sreader = new StreamReader(fileName))
                {
                    _xmlDoc = XDocument.Load(sreader);
                }   
            }
            catch (Exception ex)
			{
                ErrorMessage = ConfigBase.Translation.StringFormat("MaterialConfiguration.LocalLoadFailed", fileName, ex.GetExceptionMessageIncludingInnerExceptions());
                ErrorReporting.AddSessionEvent(string.Format("Error loading material configuration file {0} while creating WorkParamDescriptor:\r\n{1}", fileName, ex.GetExceptionMessageIncludingInnerExceptions()));
            }
		}
    }    

    /// <summary>
    /// Selectable wrapper around one MaterialFilter; MvvmLight's Set raises PropertyChanged for
    /// IsSelected only when the value actually changes, and LocalWorkParamDescriptor listens for
    /// that event.
    /// </summary>
    public class MachineInfoViewModel : ViewModelBase
    {
        public MaterialFilter Model
        { get { return _materialFilter; } }

        public bool IsOptional { get { return _materialFilter.IsOptional; } }
        
        private MaterialFilter _materialFilter;
        private bool _isSelected;
                
        public string Name { get { return _materialFilter.Keyword; } }
        public string Description { get { return _materialFilter.Description; } }
        public bool IsSelected { get { return _isSelected; } 
            set { Set(() => this.IsSelected, ref this._isSelected, value); } }

         public MachineInfoViewModel(MaterialFilter mf)
         {
             _materialFilter = mf;
         }
    }  

}

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using DentalConfig.Utils;
using DentalDB.DataAccess;

namespace DentalDB.Import.Common
{
    /// <summary>
    /// The notification list of an importer: the entries of the projects that arrived, the columns
    /// its popup shows, and the actions on the selected (active) entry.
    /// </summary>
    public abstract class AImportNotificationController : IImportNotificationController
    {
        protected AImportNotificationController()
        {
            Projects = new ObservableCollection<ImportInfo>();
            ColumnsInPopup = new ObservableCollection<ColumnInfo>();
            InitColumns();
        }

        /// <summary>
        /// The importer's name as shown.
        /// </summary>
        public abstract string ScanImportName { get; }

        /// <summary>
        /// The importer id the list is registered under in <see cref="ImportManager"/>.
        /// </summary>
        protected abstract string GetImporterId();

        public virtual DataTemplate ImportInfoTemplate
        {
            get { return Application.Current.TryFindResource("ImportInfoTemplate") as DataTemplate; }
        }

        public virtual ImageSource Icon
        {
            get { return DentalConfig.ConfigBase.Icon[GetImporterId() + "Icon"]; }
        }

        public ITreatmentPresenter Controller { get; set; }

        public ObservableCollection<ImportInfo> Projects { get; private set; }

        public ObservableCollection<ColumnInfo> ColumnsInPopup { get; private set; }

        /// <summary>
        /// The entry selected in the popup.
        /// </summary>
        public ImportInfo ActiveProject { get; set; }

        /// <summary>
        /// The command of an action on the active entry.
        /// </summary>
        protected virtual ICommand this[CommandAction action]
        {
            get
            {
                switch (action)
                {
                    case CommandAction.Load:
                        return new RelayCommand(o => LoadActiveProject());
                    case CommandAction.Locate:
                        return new RelayCommand(o => OpenDentalProjectInExporer());
                    case CommandAction.ConflictOverride:
                    case CommandAction.ConflictResolve:
                        return new RelayCommand(o => ResolveConflictActiveProject());
                    case CommandAction.ShowChanges:
                        return new RelayCommand(o => OpenFolderInExplorerAndSelectItems());
                    default:
                        return new RelayCommand(o => { if (ActiveProject != null) Projects.Remove(ActiveProject); });
                }
            }
        }

        /// <summary>
        /// The command of each action on the active entry by the action's name, for the view.
        /// </summary>
        public IDictionary<string, ICommand> Commands
        {
            get { return Enum.GetValues(typeof(CommandAction)).Cast<CommandAction>().ToDictionary(a => a.ToString(), a => this[a]); }
        }

        protected virtual bool PutNewEntryOnTop
        {
            get { return false; }
        }

        protected virtual bool CleanupPreviousInfoWhenNewArrives
        {
            get { return false; }
        }

        protected virtual void InitColumns()
        {
            ColumnsInPopup.Add(new ColumnInfo("ScanImportCommon.ProjectId", "ProjectId"));
            ColumnsInPopup.Add(new ColumnInfo("ScanImportCommon.State", "ImportState"));
            ColumnsInPopup.Add(new ColumnInfo("ScanImportCommon.Error", "Error"));
        }

        public void AddProject(ImportInfo importInfo)
        {
            if (CleanupPreviousInfoWhenNewArrives)
            {
                foreach (ImportInfo old in Projects.Where(p => p != importInfo && p.Id == importInfo.Id).ToList())
                {
                    Projects.Remove(old);
                }
            }
            Projects.Remove(importInfo);
            if (PutNewEntryOnTop)
            {
                Projects.Insert(0, importInfo);
            }
            else
            {
                Projects.Add(importInfo);
            }
        }

        public void ShowError(string error)
        {
            AddProject(new ImportInfo { ImportState = ImportState.Error, Error = error });
        }

        /// <summary>
        /// Opens the active entry's job.
        /// </summary>
        public void LoadActiveProject()
        {
            ImportInfo p = ActiveProject;
            if (p == null || p.TreatmentId <= 0 || Controller == null)
            {
                return;
            }
            Controller.SetTreatment(DAOFactory.TreatmentDAO.GetItem(p.TreatmentId));
        }

        /// <summary>
        /// Runs the active entry's resolve action and drops the entry; the action queues a new one.
        /// </summary>
        public void ResolveConflictActiveProject()
        {
            ImportInfo p = ActiveProject;
            if (p == null)
            {
                return;
            }
            Projects.Remove(p);
            if (p.ConflictResolveAction != null)
            {
                p.ConflictResolveAction();
            }
        }

        public void OpenDentalProjectInExporer()
        {
            ImportInfo p = ActiveProject;
            string dir = p == null ? null : p.ProjectPath ?? p.OriginProjectPath;
            if (dir != null && Directory.Exists(dir))
            {
                Process.Start("explorer.exe", "\"" + dir + "\"");
            }
        }

        /// <summary>
        /// Opens the job's folder with the first transferred file selected.
        /// </summary>
        public void OpenFolderInExplorerAndSelectItems()
        {
            ImportInfo p = ActiveProject;
            if (p == null || p.TransferedFiles == null || p.TransferedFiles.Count == 0)
            {
                OpenDentalProjectInExporer();
                return;
            }
            Process.Start("explorer.exe", "/select,\"" + p.TransferedFiles[0] + "\"");
        }
    }
}

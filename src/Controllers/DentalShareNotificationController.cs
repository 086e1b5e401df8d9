/*
 * Connects DentalShare import notifications to WPF commands. The indexer maps each base-class
 * CommandAction to one of the static RoutedUICommands, and the constructor binds those same
 * commands to handler methods on this instance. The handlers work on the base class's
 * ActiveProject and Projects members, either calling base-class helpers or removing the active
 * entry from Projects. The remaining overrides give the base class this importer's id, display
 * name, info template, icon, popup columns and two flags.
 */
using DentalDB.DentalShareCommands;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using DentalDB.Import.Common;

namespace DentalDB.Controllers
{
    public class DentalShareNotificationController : AImportNotificationController
    {
        public override string ScanImportName { get { return "Dentalshare"; } }

        /// <summary>
        /// Id handed to the base class; note it is a different string from ScanImportName.
        /// </summary>
        protected override string GetImporterId()
        {
            return "DentalShareImport";
        }


        /// <summary>
        /// TryFindResource yields null when the key is absent, and the as-cast yields null when the
        /// resource is not a DataTemplate, so this property can return null.
        /// </summary>
        public override DataTemplate ImportInfoTemplate
        {
            get
            {
                return Application.Current.TryFindResource("DentalShareImportInfoTemplate") as DataTemplate;
            }
        }

        public override ImageSource Icon
        {
            get
            {
                return DentalConfig.ConfigBase.Icon["DentalShareUploadIcon"];
            }
        }

        /// <summary>
        /// Translates a generic CommandAction into this importer's command, e.g. Locate becomes
        /// OpenInExplorerDentalShare; any action without a case leaves ans null, so null is
        /// returned.
        /// </summary>
        protected override ICommand this[CommandAction action]
        {
            get
            {
                ICommand ans = null;
                switch (action)
                {
                    case CommandAction.Load:
                        ans = DentalShareCommands.DentalShareCommands.OpenProjectDentalShare;
                        break;
                    case CommandAction.Locate:
                        ans = DentalShareCommands.DentalShareCommands.OpenInExplorerDentalShare;
                        break;
                    case CommandAction.ConflictOverride:
                        ans = DentalShareCommands.DentalShareCommands.OverrideProjectDentalShare;
                        break;
                    case CommandAction.Remove:
                        ans = DentalShareCommands.DentalShareCommands.RemoveProjectDentalShare;
                        break;
                    case CommandAction.ConflictKeep:
                        ans = DentalShareCommands.DentalShareCommands.KeepProjectDentalShare;
                        break;
                    case CommandAction.ConflictResolve:
                        ans = DentalShareCommands.DentalShareCommands.ResolveConflictDentalShare;
                        break;
                    case CommandAction.ShowChanges:
                        ans = DentalShareCommands.DentalShareCommands.ShowChangesDentalShare;
                        break;
                }
                return ans;
            }
        }

        /// <summary>
        /// Constant true given to the base class for this importer; the base class decides what the
        /// flag changes.
        /// </summary>
        protected override bool PutNewEntryOnTop
        {
            get
            {
                return true;
            }
        }

        protected override bool CleanupPreviousInfoWhenNewArrives
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Each binding is registered for the Control class, so when one of these seven commands is
        /// raised from any Control, it is handled by the methods of this controller instance; each
        /// command bound here is also one the indexer returns.
        /// </summary>
        public DentalShareNotificationController()
        {
            CommandManager.RegisterClassCommandBinding(typeof(Control),
                new CommandBinding(DentalShareCommands.DentalShareCommands.OpenProjectDentalShare, ExecuteLoadTreatment, CanExecuteLoadTreatment));
            CommandManager.RegisterClassCommandBinding(typeof(Control),
                new CommandBinding(DentalShareCommands.DentalShareCommands.RemoveProjectDentalShare, ExecuteRemoveTreatment, CanExecuteRemoveTreatment));
            CommandManager.RegisterClassCommandBinding(typeof(Control),
                new CommandBinding(DentalShareCommands.DentalShareCommands.OverrideProjectDentalShare, ExecuteOverrideTreatment, CanExecuteOverrideTreatment));
            CommandManager.RegisterClassCommandBinding(typeof(Control),
                new CommandBinding(DentalShareCommands.DentalShareCommands.KeepProjectDentalShare, ExecuteKeepTreatment, CanExecuteKeepTreatment));
            CommandManager.RegisterClassCommandBinding(typeof(Control),
                new CommandBinding(DentalShareCommands.DentalShareCommands.ResolveConflictDentalShare, ExecuteResolveConflict, CanExecuteResolveConflict));
            CommandManager.RegisterClassCommandBinding(typeof(Control),
                new CommandBinding(DentalShareCommands.DentalShareCommands.OpenInExplorerDentalShare, ExecuteOpenInExplorer, CanExecuteOpenInExplorer));
            CommandManager.RegisterClassCommandBinding(typeof(Control),
                new CommandBinding(DentalShareCommands.DentalShareCommands.ShowChangesDentalShare, ExecuteShowChanges, CanExecuteShowChanges));
        }


        /// <summary>
        /// Adds four popup columns in a fixed order, each pairing a "DentalShare."-prefixed string
        /// with a bare name.
        /// </summary>
        protected override void InitColumns()
        {
            ColumnsInPopup.Add(new ColumnInfo("DentalShare.UpdateTime", "UpdateTime"));
            ColumnsInPopup.Add(new ColumnInfo("DentalShare.UserName", "UserName"));
            ColumnsInPopup.Add(new ColumnInfo("DentalShare.Domain", "Domain"));
            ColumnsInPopup.Add(new ColumnInfo("DentalShare.ProjectName", "ProjectName"));
        }

        private void ExecuteLoadTreatment(object sender, ExecutedRoutedEventArgs e)
        {
            LoadActiveProject();
        }

        /// <summary>
        /// Every CanExecute handler in this class sets true unconditionally, so the commands stay
        /// enabled whenever they reach these bindings; the Execute handlers that touch
        /// ActiveProject guard against null themselves.
        /// </summary>
        private void CanExecuteLoadTreatment(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// Removes the active entry from Projects; when there is no active entry nothing happens.
        /// </summary>
        private void ExecuteRemoveTreatment(object sender, ExecutedRoutedEventArgs e)
        {
            ImportInfo p = ActiveProject;
            if (p == null)
                return;

            Projects.Remove(p);
        }


        private void CanExecuteRemoveTreatment(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// The entry's ConflictResolveAction runs, when set, before Remove, so if the callback
        /// throws, the entry stays in Projects.
        /// </summary>
        private void ExecuteOverrideTreatment(object sender, ExecutedRoutedEventArgs e)
        {
            ImportInfo p = ActiveProject;
            if (p == null)
                return;

            if (p.ConflictResolveAction != null)
                p.ConflictResolveAction();

            Projects.Remove(p);
        }

        private void CanExecuteOverrideTreatment(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// Unlike the override handler, this never invokes ConflictResolveAction; it only drops the
        /// entry, so Keep and Remove behave the same here.
        /// </summary>
        private void ExecuteKeepTreatment(object sender, ExecutedRoutedEventArgs e)
        {
            ImportInfo p = ActiveProject;
            if (p == null)
                return;

            Projects.Remove(p);
        }

        private void CanExecuteKeepTreatment(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// Conflict resolution is left entirely to the base-class helper for the active project.
        /// </summary>
        private void ExecuteResolveConflict(object sender, ExecutedRoutedEventArgs e)
        {
            ResolveConflictActiveProject();
        }

        private void CanExecuteResolveConflict(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// Reached both through this command and through CommandAction.Locate via the indexer.
        /// </summary>
        private void ExecuteOpenInExplorer(object sender, ExecutedRoutedEventArgs e)
        {
            OpenDentalProjectInExporer();
        }

        private void CanExecuteOpenInExplorer(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// ShowChanges is handled by the base-class helper that opens a folder and selects items.
        /// </summary>
        private void ExecuteShowChanges(object sender, ExecutedRoutedEventArgs e)
        {
            OpenFolderInExplorerAndSelectItems();
        }

        private void CanExecuteShowChanges(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

    }
}

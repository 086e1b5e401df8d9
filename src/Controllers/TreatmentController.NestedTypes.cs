/*
 * Holds the treatment controller's nested import and workflow types, its import loggers, and two
 * asynchronous handlers. One handler refreshes the default DentalShare work parameters when the
 * service reports that they have changed. It saves them, records their URI in application
 * settings, updates the in-memory default and then shows a notification. The other handler waits a
 * configurable delay after an iTero project arrives, then passes the event to the core import
 * routine.
 */
using System;
using System.Text;
using System.Xml.Serialization;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;
using DentalConfig.Utils;
using DentalDB.DataAccess.Model;
using DentalDB.DataAccess.Model.Treatment;
using DentalDB.ToothWorkSelection.Controllers;
using DentalGUIHelper;
using System.Windows;
using DentalConfig;
using DentalDB.DentalObjects;
using DentalDB.DentalObjects.Controllers;
using DentalDB.Import.iTero;
using DentalDB.Import.Common;
using DentalDB.Persister.Persisters;
using WPFToothSelectionControlv2;
using log4net;
using DentalDB.Persister.Common;
using DentalDB.DentalObjects.Utils;
using DentalDB.ThreeM;
using System.Threading.Tasks;
using MultiDiePlugin.Common;
using DentalDB.Utils.Duplicate;
using DentalDB.Trios;
using System.Printing;
using DentalConfig.FileFilters;

namespace DentalDB.Controllers
{
    public partial class TreatmentController : 
        AbstractController, 
        IToothWorkSelectionController,
        DentalDB.Import.Common.ITreatmentPresenter,
        DentalDB.Views.Interfaces.IJobCustomInfoFieldHistoryProvider,
        IFilterCustomFunctionHandlerFactory
    {
        #region Logger's

        private static log4net.ILog _logDSI = LogManager.GetLogger("DentalShareImport");
        private static log4net.ILog _logImport = LogManager.GetLogger("DentalProjectImport");
        private static readonly String REGISTRY_DENTALSHARE_DOWNLOAD_BASEKEY = @"Software\DentalShare\DentalShareDownload";
        private static readonly log4net.ILog _logSI01 = LogManager.GetLogger("ScanImport01");
        private static readonly log4net.ILog _logSI02 = LogManager.GetLogger("ScanImport02");
        private static readonly log4net.ILog _logSI04 = LogManager.GetLogger("ScanImport04");
        private static readonly log4net.ILog _logDPAI = LogManager.GetLogger("DentalProjectAutoImport");

        #endregion
        public class DentalShareImportInfo : ImportInfo
        {
            public String UserName { get; internal set; }
            public String Domain { get; internal set; }
            public String ProjectName { get; internal set; }
            public Guid? ProjectGUID { get; internal set; }
            public DateTime UpdateTime { get; internal set; }
            /// <summary>
            /// Joins the three parts with '@'; for example UserName "u", Domain "d" and ProjectName
            /// "p" give "u@d@p". A null part is formatted as an empty string.
            /// </summary>
            public override string Id { get { return String.Format("{0}@{1}@{2}", UserName, Domain, ProjectName); } }
            /// <summary>
            /// Reads and writes the inherited Error value, so both names always show the same text.
            /// </summary>
            public String ErrorsAndWarnings { get { return Error; } set { Error = value; } }
            public String LastStatus { get; internal set; }
        }

        /// <summary>
        /// Carries options through an import: delegates that pick or create a Practice for a
        /// laboratory and LabModel, and flags for resolving, auto-import and interaction.
        /// PostponeInteraction starts as true unless the caller sets it.
        /// </summary>
        private class ImportStateObjectInfo
        {
            public Func<DentalDB.DataAccess.Model.Laboratory, LabModel, Practice> PracticeSelectorDel;
            public Func<DentalDB.DataAccess.Model.Laboratory, LabModel, String, String, Practice> PracticeCreatorDel;
            public Boolean ImmediatePracticeResolving;
            public Boolean AutoImport;
            public Boolean PostponeInteraction = true;
        }

        private enum FileTransferTypes
        {
            FTP,
            Network,
            DentalShare
        }
        private enum WorkFlowStep
        {
            /// <summary>
            /// Only the first value is set explicitly, so the following steps number 1 through 8 in
            /// declaration order.
            /// </summary>
            SelectCustomer = 0,
            SelectJobDetails,
            SelecteTechnician,
            SelectTreatmentParams,
            SelectToothWork,
            SaveJob,
            SelectAction,
            ResaveJobToSwitchToRegJaws,
            FillCustomInfoFields
        }
        public enum CopyRange { SINGLE, RANGE }

        /// <summary>
        /// Declared async void, so callers cannot await it or catch its exceptions. It does nothing
        /// unless the current default work parameters are the DentalShare kind.
        /// </summary>
        private async void ImportDentalShareDownloadClient()
        {
            WorkParamsInfoDentalShare wp = WorkParamsInfo.Default as WorkParamsInfoDentalShare;
            if (wp == null)
                return;

            Boolean changed = false;
            try
            {
                changed = DBDentalShareConnector.DentalShareHelper.Instance.IsWorkParamChanged(wp.Username, WorkParamsInfo.Default.Hash);
            }
            catch { }
            if (changed)
            {
                    // The fetched parameters are converted with the current username and display
                    // name; a result that is not the DentalShare kind ends the method.
                    var newParams = DentalObjects.Utils.WorkParamsInfoHelper.FromDentalShare(await DBDentalShareConnector.DentalShareHelper.Instance.GetWorkParamsAsync(wp.Username, wp.DisplayName), wp.Username, wp.DisplayName);
                    WorkParamsInfoDentalShare dentalShareWorkParams = newParams as WorkParamsInfoDentalShare;
                    if (dentalShareWorkParams == null)
                        return;
                    try
                    {
                        DentalObjects.Utils.WorkParamsInfoHelper.Persist(dentalShareWorkParams);
                        Config.ApplicationSettings.DefaultWorkParamsUri = dentalShareWorkParams.ToUriString();
                    }
                    catch { }
                    DentalObjects.Utils.WorkParamsInfoHelper.UpdateDefaultWorkParams(dentalShareWorkParams);
                    DentalGUIHelper.SolverenNotification.Show("DentalShare.WorkParamsUpdated", "DentalShare.WorkParamsUpdated.Title");
            }
        }

        private async void OnIteroProjectArrived(object sender, ProjectArrivedEventArgs e)
        {
            int sleepMs = Config.ApplicationSettings.ScanImport01SleepForMsBeforeImport;
            _logSI01.DebugFormat("sleep {0} ms before importing scanimport01 project {1}", sleepMs, e.ProjectFileName);
            // A setting of zero or less skips the wait and imports immediately.
            if (sleepMs > 0)
            {
                await Task.Delay(sleepMs);
            }
            _logSI01.DebugFormat("calling OnIteroProjectArrivedCore {0}", e.ProjectFileName);
            // Runs only after the optional delay, so the import starts that many milliseconds
            // after the arrival event.
            OnIteroProjectArrivedCore(e);
        }
    }
}

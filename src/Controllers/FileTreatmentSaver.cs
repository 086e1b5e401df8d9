/*
 * Writes an order's project to the storage folder after running the wrapped saver, and after a
 * change of storage path offers to copy the old project's CAD files under the new name. The
 * wrapped saver always runs first, because success starts true. Its message is kept unless the
 * project write fails, in which case the translated write error replaces it. The file copy runs
 * whatever the earlier results were.
 */
using System;
using System.IO;
using DentalConfig;
using DentalConfig.FileFilters;
using DentalDB.DataAccess.Model.Treatment;
using DentalDB.Persister.Persisters;
using DentalDB.Utils.Duplicate;

namespace DentalDB.Controllers
{
    public class FileTreatmentSaver : TreatmentSaver
    {

        private String _oldPath;
        private String _oldName;
        /// <summary>
        /// This is true only through the four-argument constructor, which alone sets the old path,
        /// old name and filter groups that the copy step reads.
        /// </summary>
        private Boolean _askForCADDataCopy;
        private DuplicateFilterGroupDescription _duplicateFilterGroups;
        public FileTreatmentSaver() { }
        public FileTreatmentSaver(TreatmentSaver treatmentSaver)
            : base(treatmentSaver) { }

        public FileTreatmentSaver(TreatmentSaver treatmentSaver, String oldPath, String oldName, DuplicateFilterGroupDescription duplicateFilterGroups)
            : base(treatmentSaver)
        {
            _oldName = oldName;
            _oldPath = oldPath;
            _duplicateFilterGroups = duplicateFilterGroups;
            _askForCADDataCopy = true;
        }


        public override Boolean Writes2FileSystem
        {
            get
            {
                return true;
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

                errorMessage = errorMessage + errorMessageDeco;
            }

            DentalProjectPersister projectPersister = new DentalProjectPersister(t, VersionUtil.BuildDate, VersionUtil.ProductName);
            OpResult<String> inputFileStoragePath = projectPersister.Save();

            success = success && inputFileStoragePath.Success;

            if (!inputFileStoragePath.Success)
            {
                errorMessage = ConfigBase.Translation.StringFormat("DentalDB.UI.DentalProjectWriteError",
                    inputFileStoragePath.GetErrorMessage()
                    );
            }

            // Only savers built with the old path and name ask about copying CAD data, and only
            // when the storage path changed, as after a rename. The other constructors leave
            // _duplicateFilterGroups null, which this branch would need.
            if (_askForCADDataCopy && _oldPath != t.StoragePath())
            {
                String oldProjectDir = "";
                String oldName = "";
                if (!t.IsImported)
                {
                    oldProjectDir = Config.ApplicationSettings.DataStoragePath + "\\" + _oldPath;
                    oldName = _oldName;
                }
                // For an imported order the dialog gets an empty folder and name; otherwise it
                // gets the folder under the storage root named by the old path.
                var ret = FilterGroupSelectionDialog.Show("SelectFilesToRenameOnProjectNameChange", _duplicateFilterGroups.DuplicateFilters, oldProjectDir, oldName);
                // A null result copies nothing.
                if (ret != null)
                {
                    foreach (var sourceFileName in ret)
                    {
                        // Each chosen file goes to the new storage folder, with the old name in
                        // its file name swapped for the new one: Smith_01.stl becomes Smith_02.stl
                        // when the name changes from Smith_01 to Smith_02. An existing target is
                        // overwritten, and a copy error is not caught here.
                        var targetFileName = Config.ApplicationSettings.DataStoragePath
                                             + "\\"
                                             + t.StoragePath()
                                             + "\\"
                                             + Path.GetFileName(sourceFileName).Replace(_oldName, t.StorageName());
                        File.Copy(sourceFileName, targetFileName, true);
                    }
                }
            }

            return success;
        }
    }
}

/*
 * Gathers a project's DICOM data into one zip archive in the project directory. GetFilesRequired
 * picks the highest-sorting DICOM info file for the project and loads it. If the info was written
 * on this machine, it lists the files the info records; when no info file exists, it falls back to
 * an existing project archive. It leaves the chosen info file, the loaded info and a zipped flag
 * in fields, which GetFinalFiles reads after calling it first. GetFinalFiles then uses a listed
 * zip, copying it into the project archive when it came from the info file, or zips the listed
 * files via ZipDataAsync and deletes the info file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using DentalConfig;
using DentalConfig.Utils;
using Ionic.Zip;
using Ionic.Zlib;

namespace DentalDB.Utils.ImplantPlanning
{
    public class DicomHelper : DentalConfig.FileFilters.IFilterCustomFunctionHandler
    {
        /// <summary>
        /// Placeholder that GetFilesRequired returns when no usable file is found; GetFinalFiles
        /// compares against it and then returns an empty list.
        /// </summary>
        public const string INVALID_FILE_NAME = "foobar||barfoo";

        /// <summary>
        /// Set by DetermimeDicomInfoFile2Use and kept across calls until GetFinalFiles deletes the
        /// file after zipping.
        /// </summary>
        private string _dicomInfoFileUsed = null;
        private DicomInfo _dicomInfo = null;
        /// <summary>
        /// True when the info file lists a zip, false when the project archive itself was found,
        /// null otherwise; reset on each GetFilesRequired call.
        /// </summary>
        private bool? _isZippedDicomFileFromDicomInfo = null;

        //see http://dotnetzip.codeplex.com/wikipage?title=CS-Progressive-Reporting-And-Cancel
        //http://blog.rangle.io/async-generators-with-csharp/
        public static Task ZipDataAsync(string outFile, IEnumerable<string> files, string makeRelativeTo, CompressionLevel compression, IProgress<double> progress, CancellationToken ct)
        {
            // Runs on the thread pool. Cancellation is checked before each file and around
            // deleting the old output; when it fires, the task ends quietly without writing and
            // without throwing.
            var task = Task.Run(() =>
            {
                using (ZipFile zip = new ZipFile())
                {
                    string entryDir = null;
                    string entryFilename;

                    foreach (string file in files)
                    {
                        if (ct.IsCancellationRequested)
                            return;
                        // Each file goes into the archive under its own folder with the
                        // makeRelativeTo text removed. For file C:\d\scan\s1\a.dcm and
                        // makeRelativeTo C:\d\scan\, the folder C:\d\scan\s1 becomes \s1 and then
                        // s1, so the entry is s1/a.dcm. makeRelativeTo must not be null, as
                        // string.Replace throws on a null search value.
                        entryDir = GetPathTrimmedEnd(Path.GetDirectoryName(file));
                        entryFilename = GetPathTrimmedBoth(entryDir.Replace(GetPathTrimmedEnd(makeRelativeTo), ""));
                        zip.AddFile(file, entryFilename);
                    }

                    zip.CompressionLevel = compression;
                    if (progress != null)
                        zip.SaveProgress += (s, e) => ComputeAndReportProgressIfRequired(s, e, progress, ct);

                    if (ct.IsCancellationRequested)
                        return;
                    if (File.Exists(outFile))
                        DelegateHelper.ExecuteActionUntilCompleteOrTriesExceeded(() => { File.Delete(outFile); }, "DicomInfoHelper.DeleteDicomZip");
                    if (ct.IsCancellationRequested)
                        return;

                    zip.Save(outFile);
                }
            });
            return task;
        }

        /// <summary>
        /// Removes trailing separators of both kinds, so C:\d\scan\ and C:\d\scan give the same
        /// text for the Replace in ZipDataAsync; null passes through.
        /// </summary>
        private static string GetPathTrimmedEnd(string path)
        {
            if (path == null)
                return path;
            return path.TrimEnd(new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar });
        }

        private static string GetPathTrimmedStart(string path)
        {
            if (path == null)
                return path;
            return path.TrimStart(new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar });
        }

        private static string GetPathTrimmedBoth(string path)
        {
            return GetPathTrimmedStart(GetPathTrimmedEnd(path));
        }

        /// <summary>
        /// Cancelling the token sets e.Cancel so DotNetZip stops the save. Progress is the fraction
        /// of entries already saved when an entry is about to be written, e.g. 3 of 10 reports 0.3.
        /// </summary>
        private static void ComputeAndReportProgressIfRequired(object sender, SaveProgressEventArgs e, IProgress<double> progress, CancellationToken ct)
        {
            if (ct.IsCancellationRequested)
                e.Cancel = true;
            if (ZipProgressEventType.Saving_BeforeWriteEntry == e.EventType && progress != null)
                progress.Report(((double) e.EntriesSaved)/((double) e.EntriesTotal));
        }

        /// <summary>
        /// Set once by the constructor; both feed the archive name and the info file search.
        /// </summary>
        private string ProjectDir { get; set; }
        private string ProjectId { get; set; }

        public DicomHelper(string projectDir, string projectId)
        {
            ProjectDir = projectDir;
            ProjectId = projectId;
        }

        /// <summary>
        /// The info file is chosen on the first call and again after zipping deleted it, and its
        /// contents are reloaded every time, so the zip flag always matches the latest load.
        /// </summary>
        public IEnumerable<string> GetFilesRequired()
        {
            // Clearing the loaded info and flag first means a failed load, a foreign machine name
            // or a missing info file leaves no values from an earlier call.
            DetermimeDicomInfoFile2Use();
            _dicomInfo = null;
            _isZippedDicomFileFromDicomInfo = null;

            List<string> filesRequired = new List<string>();
            List<string> dicomFilePaths = null;
            string dicomArchiveFullPath = null;
            if (_dicomInfoFileUsed != null)
            {
                var loadResult = DicomInfo.Load(_dicomInfoFileUsed);
                if (loadResult.Success)
                {
                    _dicomInfo = loadResult.Result;
                    // Info recorded on another machine is skipped, as are failed loads; the list
                    // then stays empty and the placeholder is returned. The project archive is
                    // checked only when no info file was chosen at all.
                    if (string.Equals(_dicomInfo.MachineName, Environment.MachineName))
                    {
                        // Only the first listed path's extension decides whether the source is
                        // already zipped.
                        if ((dicomFilePaths = _dicomInfo.DicomFullDataAbsolutePaths()) != null)
                        {
                            filesRequired.AddRange(dicomFilePaths);
                            if (filesRequired.Count > 0 && ".zip".Equals(Path.GetExtension(filesRequired[0]), StringComparison.InvariantCultureIgnoreCase))
                                _isZippedDicomFileFromDicomInfo = true;
                        }
                        else
                            filesRequired.Add(INVALID_FILE_NAME);
                    }
                }
            }
            else if (File.Exists(dicomArchiveFullPath = GetDicomArchiveName()))
            {
                filesRequired.Add(dicomArchiveFullPath);
                _isZippedDicomFileFromDicomInfo = false;
            }

            if (filesRequired.Count == 0)
                filesRequired.Add(INVALID_FILE_NAME);

            return filesRequired;
        }

        public async Task<List<string>> GetFinalFiles(CancellationToken ct, IProgress<double> progress)
        {
            List<string> finalFilesUsed = new List<string>();
            // Rerunning GetFilesRequired refreshes the fields this method reads below.
            List<string> finalFilesReq = System.Linq.Enumerable.ToList(GetFilesRequired());

          
            // With the placeholder nothing is copied or zipped, and an empty list is returned.
            if (finalFilesReq.Count>0 && finalFilesReq[0] != INVALID_FILE_NAME)
            {
                var checkZipExtensionRequired = finalFilesReq[0];
                if (".zip".Equals(Path.GetExtension(checkZipExtensionRequired), StringComparison.InvariantCultureIgnoreCase))
                {
                    var zipFileName = checkZipExtensionRequired;
                    // A zip named by the info file (or a null flag) is copied, overwriting, to the
                    // project archive name, and that name is returned. The project archive found
                    // directly is returned where it lies.
                    if (_isZippedDicomFileFromDicomInfo ?? true)
                    {
                        string solverenProjectDicomZipName = Path.Combine(ProjectDir, GetDicomArchiveName());

                        OpResult op = await DelegateHelper.ExecuteActionUntilCompleteOrTriesExceededAsync(() => File.Copy(zipFileName, solverenProjectDicomZipName, true), "DicomInfoHelper.CopyZipFromDicomInfo");
                        if (!op.Success)
                            op.ThrowFirstError();
                        zipFileName = solverenProjectDicomZipName;
                    }

                    finalFilesUsed.Add(zipFileName);
                }
                else
                {
                    // Loose files are zipped into the project archive at the fastest compression
                    // level, with entry folders relative to the info's DicomSelectedParentFolder.
                    var finalZip = GetDicomArchiveName();



                    // The placeholder names no file and is left out above, so an info file has
                    // loaded here.
                    await ZipDataAsync(finalZip, finalFilesReq, _dicomInfo.DicomSelectedParentFolder, Ionic.Zlib.CompressionLevel.BestSpeed, progress, ct);
                    // On cancellation the info file is kept and an empty list is returned, so a
                    // later call starts over from the same info file.
                    if (ct.IsCancellationRequested)
                        return finalFilesUsed;

                    if (_dicomInfoFileUsed != null) //delete the auto saved DICOM information file if it exists
                    {
                        DelegateHelper.ExecuteActionUntilCompleteOrTriesExceeded(() => File.Delete(_dicomInfoFileUsed), "DicomInfoHelper.DeleteDicomInfo");
                        finalFilesUsed.Add(finalZip);
                        // The next call chooses again and so finds the archive.
                        _dicomInfoFileUsed = null;
                    }

                }
            }

            return finalFilesUsed;
        }

        /// <summary>
        /// For ProjectDir C:\p and ProjectId 42 this yields C:\p\42-dicomData.zip. That path is
        /// both the zip target and the fallback GetFilesRequired looks for.
        /// </summary>
        private string GetDicomArchiveName()
        {
            return Path.Combine(ProjectDir, string.Format("{0}-dicomData.zip", ProjectId));
        }

        /// <summary>
        /// Searches only while no info file is chosen, matching the pattern *ProjectId*extension.
        /// Sorting names descending picks the last one, e.g. 42-2 over 42-1. Directory.GetFiles
        /// throws if ProjectDir does not exist.
        /// </summary>
        private void DetermimeDicomInfoFile2Use()
        {
            if (_dicomInfoFileUsed == null)
            {
                List<string> dicomInfoFiles = Directory.GetFiles(ProjectDir, string.Format("*{0}*{1}", ProjectId, KnownExtensions.DicomInfoExtension)).OrderByDescending(n => n).ToList();
                if (dicomInfoFiles.Count > 0)
                    _dicomInfoFileUsed = dicomInfoFiles[0];
            }
        }
    }
}

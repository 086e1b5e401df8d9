// Replacement for the maker's DBDentalShareConnector library (not to be had): the transfers as
// folders: made on upload, taken over on download.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using DBDentalShareConnector.Model;

namespace DBDentalShareConnector
{
    internal static class TransferFolder
    {
        private static readonly object _lock = new object();

        /// <summary>
        /// A new, empty transfer folder "&lt;name&gt;_&lt;time stamp&gt;" in the directory.
        /// </summary>
        internal static string Create(string directory, string name)
        {
            Directory.CreateDirectory(directory);
            string folder;
            int counter = 0;
            do
            {
                string stamp = DateTime.Now.ToString("yyyyMMddHHmmssfff");
                folder = Path.Combine(directory, Safe(name) + "_" + stamp);
                if (Directory.Exists(folder))
                {
                    if (Config.ApplicationSettings.WaitUntilNewTimeStampIsGenerated)
                    {
                        Thread.Sleep(1);
                    }
                    else
                    {
                        folder += "_" + (++counter);
                    }
                }
            }
            while (Directory.Exists(folder));
            Directory.CreateDirectory(folder);
            return folder;
        }

        internal static string Safe(string name)
        {
            return string.Concat((name ?? "").Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c));
        }

        /// <summary>
        /// The files below the folder, relative to it.
        /// </summary>
        internal static List<string> RelativeFiles(string folder)
        {
            return Directory.GetFiles(folder, "*", SearchOption.AllDirectories)
                .Select(f => f.Substring(folder.Length).TrimStart('\\', '/')).ToList();
        }

        internal static DentalshareTransferMetadata LoadMetadata(string folder)
        {
            string file = Directory.GetFiles(folder, "*" + DentalshareTransferMetadata.Extension).OrderBy(f => f).FirstOrDefault();
            return file == null ? null : DentalshareTransferMetadata.Load(file);
        }

        /// <summary>
        /// Takes over every received transfer (a folder with a .transfermetadata) directly in the
        /// download folder.
        /// </summary>
        internal static void ImportAll(string downloadDir, ITransferEvents events)
        {
            if (!Directory.Exists(downloadDir))
            {
                return;
            }
            foreach (string folder in Directory.GetDirectories(downloadDir))
            {
                Import(downloadDir, folder, events);
            }
        }

        /// <summary>
        /// Moves the transfers for the partner ("user@domain") from the share folder into the
        /// download folder: those another partner sent to him or to no one in particular.
        /// </summary>
        internal static void Fetch(string serverDir, string downloadDir, string partner)
        {
            if (!Directory.Exists(serverDir))
            {
                return;
            }
            foreach (string folder in Directory.GetDirectories(serverDir))
            {
                DentalshareTransferMetadata metadata = LoadMetadata(folder);
                if (metadata != null && !string.Equals(metadata.Sender, partner, StringComparison.OrdinalIgnoreCase)
                    && (string.IsNullOrEmpty(metadata.Recipient) || string.Equals(metadata.Recipient, partner, StringComparison.OrdinalIgnoreCase)))
                {
                    Directory.Move(folder, Path.Combine(downloadDir, Path.GetFileName(folder)));
                }
            }
        }

        /// <summary>
        /// Runs the action on the context the events were subscribed on, if called from another thread.
        /// </summary>
        internal static void Raise(SynchronizationContext context, Action action)
        {
            if (context != null && SynchronizationContext.Current != context)
            {
                context.Post(state => action(), null);
            }
            else
            {
                action();
            }
        }

        /// <summary>
        /// Moves a received transfer into &lt;download folder&gt;\&lt;sender&gt;\&lt;project name&gt;, the
        /// project's folder, and reports it. When it carries a project file that differs from the
        /// one received there before, a conflict is reported instead; its callback takes it over.
        /// </summary>
        internal static void Import(string downloadDir, string folder, ITransferEvents events)
        {
            DentalshareTransferMetadata metadata;
            string target;
            lock (_lock)
            {
                if (!Directory.Exists(folder) || !Directory.GetFiles(folder, "*" + DentalshareTransferMetadata.Extension).Any())
                {
                    return;
                }
                metadata = LoadMetadata(folder);
                if (metadata == null)
                {
                    events.OnFailed(new DentalProjectImportFailedEventArgs { Error = "The transfer " + folder + " has no readable transfer metadata." });
                    return;
                }
                target = Path.Combine(downloadDir, Safe(metadata.Sender), Safe(metadata.ProjectName));
            }
            string[] partner = DentalshareTransferMetadata.SplitPartner(metadata.Sender);
            bool conflict = Directory.GetFiles(folder, "*.dentalProject").Any(f =>
            {
                string old = Path.Combine(target, Path.GetFileName(f));
                return File.Exists(old) && !File.ReadAllBytes(old).SequenceEqual(File.ReadAllBytes(f));
            });
            Action takeOver = () => TakeOver(folder, target, metadata, partner, events);
            if (conflict)
            {
                events.OnConflict(new DentalProjectConflictResolvingRequiredEventArgs { UserName = partner[0], Domain = partner[1], ProjectName = metadata.ProjectName, Callback = takeOver });
            }
            else
            {
                takeOver();
            }
        }

        private static void TakeOver(string folder, string target, DentalshareTransferMetadata metadata, string[] partner, ITransferEvents events)
        {
            var files = new List<string>();
            try
            {
                lock (_lock)
                {
                    foreach (string relative in RelativeFiles(folder))
                    {
                        string destination = Path.Combine(target, relative);
                        Directory.CreateDirectory(Path.GetDirectoryName(destination));
                        File.Copy(Path.Combine(folder, relative), destination, true);
                        files.Add(destination);
                    }
                    Directory.Delete(folder, true);
                }
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                events.OnFailed(new DentalProjectImportFailedEventArgs { Error = string.Format("The project {0} from {1} could not be taken over: {2}", metadata.ProjectName, metadata.Sender, ex.Message) });
                return;
            }
            events.OnImported(new DentalProjectImportedEventArgs
            {
                FileList = files,
                UserName = partner[0],
                Domain = partner[1],
                ProjectName = metadata.ProjectName,
                ProjectPath = target,
                ProjectGUID = metadata.ProjectGUID == Guid.Empty ? (Guid?)null : metadata.ProjectGUID
            });
        }
    }
}

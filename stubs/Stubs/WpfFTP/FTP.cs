// Replacement for the maker's WpfFTP library (not to be had): uploads a project folder to an FTP
// server through System.Net's FTP client.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using DentalConfig;
using DentalGUIHelper;

namespace WpfFTP
{
    public class FTP
    {
        private static Translation _translation;
        private static CancellationTokenSource _cancellation = new CancellationTokenSource();
        private readonly string _keyword;
        private readonly string _ftpConfigFile;
        private readonly string _localDir;
        private readonly string _remoteSubPath;
        private readonly string _checksumFileName;

        /// <summary>
        /// The translation of the messages an upload shows.
        /// </summary>
        public static void Initialize(Translation translation)
        {
            _translation = translation;
            _cancellation = new CancellationTokenSource();
        }

        /// <summary>
        /// Stops the uploads still running (after the file in transfer).
        /// </summary>
        public static void Destroy()
        {
            _cancellation.Cancel();
        }

        /// <param name="keyword">The upload location's keyword (for the messages).</param>
        /// <param name="ftpConfigFile">The server's settings file (<see cref="FTPServerSettings"/>).</param>
        /// <param name="localDir">The project folder to upload.</param>
        /// <param name="remoteSubPath">The folder below the server's RemoteDir; none: the project folder's name.</param>
        /// <param name="checksumFileName">The checksum file written into the project folder and uploaded last.</param>
        public FTP(string keyword, string ftpConfigFile, string localDir, string remoteSubPath, string checksumFileName)
        {
            _keyword = keyword;
            _ftpConfigFile = ftpConfigFile;
            _localDir = localDir;
            _remoteSubPath = remoteSubPath;
            _checksumFileName = checksumFileName;
        }

        /// <summary>
        /// Starts the upload of every file of the project folder; the checksum file ("MD5 *name"
        /// per file) is written and uploaded last, so its presence on both sides marks a complete
        /// upload. The result is shown when the upload was started from the WPF UI thread.
        /// </summary>
        public Task StartUpload()
        {
            SynchronizationContext context = SynchronizationContext.Current;
            CancellationToken token = _cancellation.Token;
            return Task.Run(() => Upload(token)).ContinueWith(task =>
            {
                if (context is System.Windows.Threading.DispatcherSynchronizationContext)
                {
                    string text = task.IsFaulted
                        ? Translate("FTP.UploadFailed", _keyword, task.Exception.GetBaseException().Message)
                        : Translate("FTP.UploadFinished", _keyword, _localDir);
                    context.Post(state => ShowResult(text, task.IsFaulted), null);
                }
                task.Wait();
            });
        }

        private static void ShowResult(string text, bool failed)
        {
            SolverenNotification.Show(text, "FTP", failed ? MessageBoxImage.Error : MessageBoxImage.Information, !failed);
        }

        private static string Translate(string key, params object[] args)
        {
            return _translation != null ? _translation.StringFormat(key, args) : key;
        }

        private void Upload(CancellationToken token)
        {
            FTPServerSettings server = FTPServerSettings.Load(_ftpConfigFile);
            var credentials = new NetworkCredential(server.User, server.Password);
            string remote = string.Join("/", new[] { server.RemoteDir, _remoteSubPath ?? Path.GetFileName(_localDir.TrimEnd('\\', '/')) }
                .SelectMany(p => (p ?? "").Split('\\', '/')).Where(p => p.Length > 0));
            string baseUri = string.Format("ftp://{0}:{1}/", server.Host, server.Port);
            string current = baseUri;
            foreach (string part in remote.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                current += Uri.EscapeDataString(part) + "/";
                MakeDirectory(current, server, credentials);
            }
            string checksumFile = Path.Combine(_localDir, _checksumFileName);
            List<string> files = Directory.GetFiles(_localDir, "*", SearchOption.AllDirectories)
                .Where(f => !string.Equals(Path.GetFullPath(f), Path.GetFullPath(checksumFile), StringComparison.OrdinalIgnoreCase)).ToList();
            var lines = new List<string>();
            using (MD5 md5 = MD5.Create())
            {
                foreach (string file in files)
                {
                    token.ThrowIfCancellationRequested();
                    string relative = file.Substring(_localDir.TrimEnd('\\', '/').Length + 1).Replace('\\', '/');
                    string directory = current;
                    foreach (string part in relative.Split('/').Reverse().Skip(1).Reverse())
                    {
                        directory += Uri.EscapeDataString(part) + "/";
                        MakeDirectory(directory, server, credentials);
                    }
                    UploadFile(file, current + string.Join("/", relative.Split('/').Select(Uri.EscapeDataString)), server, credentials);
                    lines.Add(string.Concat(md5.ComputeHash(File.ReadAllBytes(file)).Select(b => b.ToString("x2"))) + " *" + relative);
                }
            }
            File.WriteAllLines(checksumFile, lines);
            UploadFile(checksumFile, current + Uri.EscapeDataString(_checksumFileName), server, credentials);
        }

        private static FtpWebRequest Request(string uri, string method, FTPServerSettings server, NetworkCredential credentials)
        {
            var request = (FtpWebRequest)WebRequest.Create(uri);
            request.Method = method;
            request.Credentials = credentials;
            request.UsePassive = server.Passive;
            request.UseBinary = true;
            request.KeepAlive = false;
            return request;
        }

        /// <summary>
        /// A folder that is there already is fine.
        /// </summary>
        private static void MakeDirectory(string uri, FTPServerSettings server, NetworkCredential credentials)
        {
            try
            {
                using (Request(uri, WebRequestMethods.Ftp.MakeDirectory, server, credentials).GetResponse())
                {
                }
            }
            catch (WebException ex) when (ex.Response is FtpWebResponse && ((FtpWebResponse)ex.Response).StatusCode == FtpStatusCode.ActionNotTakenFileUnavailable)
            {
            }
        }

        private static void UploadFile(string file, string uri, FTPServerSettings server, NetworkCredential credentials)
        {
            FtpWebRequest request = Request(uri, WebRequestMethods.Ftp.UploadFile, server, credentials);
            byte[] content = File.ReadAllBytes(file);
            request.ContentLength = content.Length;
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(content, 0, content.Length);
            }
            using (request.GetResponse())
            {
            }
        }
    }
}

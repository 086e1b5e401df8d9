using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DentalDB.Base.WorkParameters.DAO;
using log4net;

namespace DentalDB.DentalObjects.Utils
{
    /// <summary>
    /// Keeps the content of every material configuration used, by its hash, so that a treatment
    /// can be opened with the configuration it was made with. The copies are files
    /// <c>&lt;hash&gt;.xml</c> in <see cref="CacheDir"/>.
    /// </summary>
    public static class WorkParamsInfoCache
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(WorkParamsInfoCache));
        private static readonly Dictionary<string, byte[]> _contents = new Dictionary<string, byte[]>();

        public static string CacheDir
        {
            get { return Path.Combine(Config.ApplicationSettings.DataStoragePath, "WorkParamsCache"); }
        }

        /// <summary>
        /// Stores a content and returns its hash. A copy that cannot be written to disk is kept
        /// for this run only.
        /// </summary>
        public static string Put(byte[] content)
        {
            string hash = WorkParamsInfoHelper.ComputeHash(content);
            lock (_contents)
            {
                _contents[hash] = content;
            }
            string file = Path.Combine(CacheDir, hash + ".xml");
            try
            {
                if (!File.Exists(file))
                {
                    Directory.CreateDirectory(CacheDir);
                    File.WriteAllBytes(file, content);
                }
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                _log.Warn("Could not store material configuration " + hash + " in the cache", ex);
            }
            return hash;
        }

        /// <summary>
        /// The content of that hash, or null when it is not cached (or the copy no longer matches).
        /// </summary>
        public static byte[] Get(string hash)
        {
            if (string.IsNullOrEmpty(hash))
            {
                return null;
            }
            lock (_contents)
            {
                byte[] content;
                if (_contents.TryGetValue(hash, out content))
                {
                    return content;
                }
            }
            string file = Path.Combine(CacheDir, hash + ".xml");
            if (!File.Exists(file))
            {
                return null;
            }
            byte[] stored = File.ReadAllBytes(file);
            return WorkParamsInfoHelper.ComputeHash(stored) == hash ? stored : null;
        }

        /// <summary>
        /// Rebuilds the cache: copies whose content no longer matches their hash are removed, the
        /// configured configuration files are added, and configurations already read are read anew.
        /// False when the cache folder cannot be used.
        /// </summary>
        public static bool UpdateCache()
        {
            try
            {
                Directory.CreateDirectory(CacheDir);
                foreach (string file in Directory.GetFiles(CacheDir, "*.xml"))
                {
                    if (WorkParamsInfoHelper.ComputeHash(File.ReadAllBytes(file)) != Path.GetFileNameWithoutExtension(file))
                    {
                        File.Delete(file);
                    }
                }
                lock (_contents)
                {
                    _contents.Clear();
                }
                DAOFactory.ClearCache();
                ApplicationSettingsDB settings = Config.ApplicationSettings;
                IEnumerable<string> files = new[] { settings.WorkParamsDB, settings.WorkParamsDBFileToUse };
                if (settings.LocalWorkParamsDBList != null)
                {
                    files = files.Concat(settings.LocalWorkParamsDBList.Values);
                }
                foreach (string file in files.Where(File.Exists).Distinct())
                {
                    Put(File.ReadAllBytes(file));
                }
                return true;
            }
            catch (Exception ex)
            {
                _log.Error("Could not update the material configuration cache", ex);
                return false;
            }
        }
    }
}

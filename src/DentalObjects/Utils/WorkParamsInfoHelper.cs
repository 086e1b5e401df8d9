using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Xml;
using System.Xml.Linq;
using DentalConfig;
using DentalDB.Base.WorkParameters.DAO;
using DentalDB.DataAccess.Model;

namespace DentalDB.DentalObjects.Utils
{
    /// <summary>
    /// Reads, checks and remembers material configurations.
    /// A configuration may record the SHA-256 of its content in the root attribute
    /// <c>ContentHash</c> (hex, over the document without the attributes <c>ContentHash</c> and
    /// <c>Signature</c>, written without formatting); it must then match. A configuration signed by
    /// its maker carries a <c>Signature</c> attribute, which needs the maker's key: no such key is
    /// available, so a signed configuration is never accepted. A configuration without a signature
    /// is unsigned and accepted only where unsigned configurations are enabled.
    /// </summary>
    public static class WorkParamsInfoHelper
    {
        public const string ContentHashAttribute = "ContentHash";
        public const string SignatureAttribute = "Signature";

        /// <summary>
        /// SHA-256 of the bytes, lower-case hex.
        /// </summary>
        public static string ComputeHash(byte[] content)
        {
            using (SHA256 sha = SHA256.Create())
            {
                return string.Concat(sha.ComputeHash(content).Select(b => b.ToString("x2")));
            }
        }

        /// <summary>
        /// Parses configuration content as XML; throws <see cref="InvalidWorkParamsDataException"/>
        /// when it is not.
        /// </summary>
        public static XDocument LoadDocument(byte[] content)
        {
            try
            {
                using (MemoryStream stream = new MemoryStream(content))
                {
                    return XDocument.Load(stream, LoadOptions.SetLineInfo);
                }
            }
            catch (XmlException ex)
            {
                throw new InvalidWorkParamsDataException("The content is not an XML document: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// The hash of the document's content as <see cref="ContentHashAttribute"/> records it.
        /// </summary>
        public static string ComputeContentHash(XDocument document)
        {
            XDocument copy = new XDocument(document);
            copy.Root.SetAttributeValue(ContentHashAttribute, null);
            copy.Root.SetAttributeValue(SignatureAttribute, null);
            return ComputeHash(Encoding.UTF8.GetBytes(copy.Root.ToString(SaveOptions.DisableFormatting)));
        }

        /// <summary>
        /// Throws when the content is not a valid material configuration: not XML, not a
        /// configuration, a recorded content hash that does not match
        /// (<see cref="WorkParamsSignatureMismatchException"/>), or missing or wrong entries
        /// (<see cref="InvalidWorkParamsDataException"/>). The message tells why.
        /// </summary>
        public static void VerifyContent(byte[] data)
        {
            if (data == null || data.Length == 0)
            {
                throw new InvalidWorkParamsDataException("The content is empty.");
            }
            XDocument document = LoadDocument(data);
            string recordedHash = (string)document.Root.Attribute(ContentHashAttribute);
            if (recordedHash != null && !string.Equals(recordedHash, ComputeContentHash(document), StringComparison.OrdinalIgnoreCase))
            {
                throw new WorkParamsSignatureMismatchException("The content does not match its recorded hash.");
            }
            DAOFactory.FromContent(data);
        }

        /// <summary>
        /// Throws <see cref="WorkParamsSignatureMismatchException"/> unless the configuration may be
        /// used under the signature rules (see the class summary).
        /// </summary>
        private static void VerifySignature(byte[] data, bool enableUnsigned)
        {
            XDocument document = LoadDocument(data);
            if (document.Root.Attribute(SignatureAttribute) != null)
            {
                throw new WorkParamsSignatureMismatchException("The signature of the material configuration cannot be verified.");
            }
            if (!enableUnsigned)
            {
                throw new WorkParamsSignatureMismatchException("The material configuration is not signed.");
            }
        }

        /// <summary>
        /// Reads a configuration file, checks it and keeps its content in the cache. Unsigned
        /// configurations are accepted as the settings allow.
        /// </summary>
        public static WorkParamsInfo FromFileReadOnly(string file)
        {
            return FromFileReadOnly(file, Config.ApplicationSettings.EnableUnsignedWorkParams);
        }

        public static WorkParamsInfo FromFileReadOnly(string file, bool enableUnsigned)
        {
            byte[] data = File.ReadAllBytes(file);
            VerifyContent(data);
            VerifySignature(data, enableUnsigned);
            XElement root = LoadDocument(data).Root;
            return new WorkParamsInfoLocal
            {
                FullFileName = Path.GetFullPath(file),
                Hash = WorkParamsInfoCache.Put(data),
                Description = (string)root.Attribute("Name") ?? Path.GetFileNameWithoutExtension(file),
                Date = File.GetLastWriteTime(file)
            };
        }

        /// <summary>
        /// The configuration named by a URI from <see cref="WorkParamsInfo.ToUriString"/>; null when
        /// it cannot be found.
        /// </summary>
        public static WorkParamsInfo FromUriString(string uri)
        {
            Uri parsed = new Uri(uri);
            if (parsed.IsFile)
            {
                return File.Exists(parsed.LocalPath) ? FromFileReadOnly(parsed.LocalPath) : null;
            }
            string hash = parsed.Fragment.TrimStart('#');
            if (WorkParamsInfoCache.Get(hash) == null)
            {
                return null;
            }
            if (parsed.Scheme == WorkParamsInfoDentalShare.UriScheme)
            {
                return new WorkParamsInfoDentalShare
                {
                    Username = Uri.UnescapeDataString(parsed.Host),
                    DisplayName = Uri.UnescapeDataString(parsed.AbsolutePath.TrimStart('/')),
                    Hash = hash
                };
            }
            if (parsed.Scheme == WorkParamsInfoLocalImport.UriScheme)
            {
                return new WorkParamsInfoLocalImport { FileName = Uri.UnescapeDataString(parsed.Host), Hash = hash };
            }
            return null;
        }

        /// <summary>
        /// Checks that the configuration's content is there, is the content of its hash, is valid
        /// and passes the signature rules. On a signature mismatch the user is told before the
        /// exception is thrown.
        /// </summary>
        public static void Verify(WorkParamsInfo workParamsInfo)
        {
            byte[] data = workParamsInfo.GetContent();
            if (data == null)
            {
                throw new InvalidWorkParamsDataException("The material configuration's content was not found.");
            }
            if (workParamsInfo.Hash != null && ComputeHash(data) != workParamsInfo.Hash)
            {
                throw new InvalidWorkParamsDataException("The material configuration's content has changed.");
            }
            try
            {
                VerifyContent(data);
                VerifySignature(data, Config.ApplicationSettings.EnableUnsignedWorkParams);
            }
            catch (WorkParamsSignatureMismatchException)
            {
                SolverenMessageBox.Show(ConfigBase.Translation["SignatureVerificationWorkParamsError"],
                    ConfigBase.Translation["WorkParams.VerficationError.Title"], MessageBoxButton.OK, MessageBoxImage.Error);
                throw;
            }
        }

        /// <summary>
        /// Stores the configuration in the database (e.g. a DentalShare configuration, found again
        /// by <see cref="DataAccess.DAO.WorkParamsInfoDAO.GetLatestForUser"/>).
        /// </summary>
        public static void Persist(WorkParamsInfo workParamsInfo)
        {
            DataAccess.DAOFactory.WorkParamsInfoDAO.Save(workParamsInfo);
        }

        /// <summary>
        /// Forgets the user's choice of configuration (settings file and the running settings).
        /// </summary>
        public static void RemoveWorkParamsSettingFromUserSettings()
        {
            WriteDefaultWorkParamsUri(null);
        }

        /// <summary>
        /// Makes the configuration the user's default, now and on the next start; throws when it
        /// cannot be stored.
        /// </summary>
        public static void UpdateDefaultWorkParams(WorkParamsInfo workParamsInfo)
        {
            WriteDefaultWorkParamsUri(workParamsInfo.ToUriString());
            WorkParamsInfo.Default = workParamsInfo;
        }

        /// <summary>
        /// A DentalShare user's published configuration from its content (as
        /// DBDentalShareConnector.DentalShareHelper.GetWorkParamsAsync delivers it): checked like a
        /// configuration file and kept in the cache. Invalid content throws an InvalidDataException
        /// (as the configuration choice catches it).
        /// </summary>
        public static WorkParamsInfo FromDentalShare(byte[] content, string username, string displayName)
        {
            try
            {
                VerifyContent(content);
            }
            catch (InvalidWorkParamsDataException ex)
            {
                throw new InvalidDataException(ex.Message, ex);
            }
            VerifySignature(content, Config.ApplicationSettings.EnableUnsignedWorkParams);
            return new WorkParamsInfoDentalShare { Username = username, DisplayName = displayName, Hash = WorkParamsInfoCache.Put(content), Description = displayName, Date = DateTime.Now };
        }

        private static void WriteDefaultWorkParamsUri(string uri)
        {
            ApplicationSettingsProviderBase.WriteSettings(Config.ApplicationSettings.UserSettingsFileFullName, "DentalDB",
                new Dictionary<string, object> { { "DefaultWorkParamsUri", uri } });
            Config.ApplicationSettings.DefaultWorkParamsUri = uri;
        }
    }
}

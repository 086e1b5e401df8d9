using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using DentalDB.Base.WorkParameters.DAO;
using DentalDB.DentalObjects.Utils;

namespace DentalDB.DataAccess.Model
{
    /// <summary>
    /// Names a material configuration: where its content comes from and the SHA-256 hash of that
    /// content. A treatment stores the one it was made with.
    /// </summary>
    public abstract class WorkParamsInfo : ICloneable
    {
        /// <summary>
        /// Element of a configuration that holds its embedded material (machine) filter.
        /// </summary>
        public const string MaterialFilterElementName = "MaterialFilterDefinition";

        public virtual long Id { get; set; }

        /// <summary>
        /// SHA-256 of the configuration's content, lower-case hex.
        /// </summary>
        public virtual string Hash { get; set; }

        public virtual string Description { get; set; }

        public virtual DateTime Date { get; set; }

        /// <summary>
        /// The configuration in use when a treatment names none.
        /// </summary>
        public static WorkParamsInfo Default { get; set; }

        public static WorkParamsInfo GetDefaultCopy()
        {
            return Default == null ? null : (WorkParamsInfo)Default.Clone();
        }

        /// <summary>
        /// A copy that is not yet stored.
        /// </summary>
        public virtual object Clone()
        {
            WorkParamsInfo copy = (WorkParamsInfo)MemberwiseClone();
            copy.Id = 0;
            return copy;
        }

        /// <summary>
        /// The URI that <see cref="WorkParamsInfoHelper.FromUriString"/> turns back into this object.
        /// </summary>
        public abstract string ToUriString();

        /// <summary>
        /// Name under which the history of custom info field entries is kept for this configuration.
        /// </summary>
        public virtual string HistoryId
        {
            get { return Hash; }
        }

        /// <summary>
        /// The content of the configuration: the cached copy of this hash; null when there is none.
        /// </summary>
        public virtual byte[] GetContent()
        {
            return WorkParamsInfoCache.Get(Hash);
        }

        /// <summary>
        /// The material short names in the order the configuration gives; null when it gives none.
        /// </summary>
        public virtual IList<string> GetMaterialSortOrder()
        {
            Base.WorkParameters.DAO.DAOFactory factory = Base.WorkParameters.DAO.DAOFactory.CreateFromWorkParams(this);
            return factory == null ? null : factory.MaterialSortOrder;
        }

        /// <summary>
        /// A reader on the material filter embedded in a configuration document, null when it has none.
        /// </summary>
        public static XmlReader GetFilterXmlReader(XDocument document)
        {
            XElement filter = document.Root == null ? null : document.Root.Element(MaterialFilterElementName);
            return filter == null ? null : filter.CreateReader();
        }

        public static bool GetIsMaterialFilterEmbedded(XDocument document)
        {
            return document.Root != null && document.Root.Elements(MaterialFilterElementName).Any();
        }

        public override string ToString()
        {
            return Description ?? ToUriString();
        }
    }
}

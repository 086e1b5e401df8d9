/*
 * Turns the bytes of one material configuration into lookup collections for materials, work types,
 * treatment parameters and custom job fields, plus an optional list layout and sort order.
 * FromContent keys a static cache by a hash of the bytes, so different WorkParamsInfo objects with
 * identical content get the same instance. Read walks the root in a fixed order: materials and
 * numeric and textual parameters come first, because work definitions look them up by short name.
 * The helpers Required, Flag, Number and Reference turn attributes into values, and they throw
 * InvalidWorkParamsDataException naming the element and line when a value is missing, not numeric
 * or dangling.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using DentalDB.Base.WorkParameters.Model;
using DentalDB.Base.WorkParameters.Model.Materials;
using DentalDB.Base.WorkParameters.Model.Treatment;
using DentalDB.Base.WorkParameters.Model.Treatment.Parameters;
using DentalDB.DataAccess.Model;
using DentalDB.DentalObjects.Model.Treatment.Parameters.Dependent;
using DentalDB.DentalObjects.Utils;

namespace DentalDB.Base.WorkParameters.DAO
{
    /// <summary>
    /// The content of one material configuration: an XML document with root <c>WorkParams</c>
    /// holding <c>Materials</c>, <c>NumericParameters</c>, <c>TextualParameters</c>, <c>WorkTypes</c>,
    /// <c>TreatmentParameters</c>, <c>JobCustomInfoFields</c> and optionally <c>MaterialListLayout</c>,
    /// <c>MaterialSortOrder</c> and an embedded <c>MaterialFilterDefinition</c>. Each configuration
    /// content is read once and then shared.
    /// </summary>
    public class DAOFactory
    {
        public const string RootElementName = "WorkParams";

        /// <summary>
        /// Maps a content hash to its parsed factory. It is shared by all threads through the lock,
        /// and entries are removed only by ClearCache.
        /// </summary>
        private static readonly Dictionary<string, DAOFactory> _factories = new Dictionary<string, DAOFactory>();

        /// <summary>
        /// Numeric and textual parameters stay private: here they serve only to resolve the
        /// Parameter references of work definitions in ReadWorkType.
        /// </summary>
        private readonly ItemDAO<Material> _materialDAO = new ItemDAO<Material>(m => m.ShortName);
        private readonly ItemDAO<NumericParameter> _numericParameters = new ItemDAO<NumericParameter>(p => p.ShortName);
        private readonly ItemDAO<TextualParameter> _textualParameters = new ItemDAO<TextualParameter>(p => p.ShortName);

        /// <summary>
        /// Private, so instances come only from FromContent, which fills them through Read.
        /// </summary>
        private DAOFactory()
        {
            WorkTypeDAO = new WorkTypeDAO();
            TreatmentParameterDAO = new ItemDAO<TextualTreatmentParameter>(p => p.ShortName);
            JobCustomInfoFieldDAO = new ItemDAO<JobCustomInfoField>(f => f.ShortName);
        }

        public IWorkTypeDAO WorkTypeDAO { get; private set; }

        public ItemDAO<Material> MaterialDAO
        {
            get { return _materialDAO; }
        }

        public ItemDAO<TextualTreatmentParameter> TreatmentParameterDAO { get; private set; }

        public ItemDAO<JobCustomInfoField> JobCustomInfoFieldDAO { get; private set; }

        /// <summary>
        /// Null when the configuration sets no layout.
        /// </summary>
        public MaterialListLayoutDAO MaterialListLayoutDAO { get; private set; }

        /// <summary>
        /// Material short names in the configuration's order; null when it gives none.
        /// </summary>
        public IList<string> MaterialSortOrder { get; private set; }

        /// <summary>
        /// Opens the configuration that the WorkParamsInfo names; null when its content cannot be
        /// found. Throws <see cref="InvalidWorkParamsDataException"/> when the content is not a valid
        /// configuration.
        /// </summary>
        public static DAOFactory CreateFromWorkParams(WorkParamsInfo workParamsInfo)
        {
            // A null WorkParamsInfo or null content gives null rather than an exception; only
            // content that is present gets parsed.
            byte[] content = workParamsInfo == null ? null : workParamsInfo.GetContent();
            return content == null ? null : FromContent(content);
        }

        /// <summary>
        /// Reads configuration content; throws <see cref="InvalidWorkParamsDataException"/> with the
        /// reason when it is not a valid configuration.
        /// </summary>
        public static DAOFactory FromContent(byte[] content)
        {
            // The hash is computed outside the lock; only the cache lookup and the parse are
            // serialized.
            string hash = WorkParamsInfoHelper.ComputeHash(content);
            lock (_factories)
            {
                DAOFactory factory;
                if (!_factories.TryGetValue(hash, out factory))
                {
                    factory = new DAOFactory();
                    factory.Read(WorkParamsInfoHelper.LoadDocument(content).Root);
                    _factories[hash] = factory;
                }
                return factory;
            }
        }

        /// <summary>
        /// Forgets the configurations read so far.
        /// </summary>
        public static void ClearCache()
        {
            lock (_factories)
            {
                _factories.Clear();
            }
        }

        private void Read(XElement root)
        {
            // Only the local name is compared, so the check ignores any namespace on the root.
            if (root.Name.LocalName != RootElementName)
            {
                throw new InvalidWorkParamsDataException(string.Format("The root element is '{0}', not '{1}'.", root.Name.LocalName, RootElementName));
            }
            // This order is required: ReadWorkType resolves materials and parameters against the
            // collections filled here, so reading work types earlier would make every reference
            // fail.
            foreach (XElement e in Items(root, "Materials", "Material"))
            {
                _materialDAO.Add(ReadMaterial(e));
            }
            // Every child element is taken, not just one name; ReadNumericParameter chooses the
            // kind by element name and throws for any other name.
            foreach (XElement e in root.Elements("NumericParameters").Elements())
            {
                _numericParameters.Add(ReadNumericParameter(e));
            }
            foreach (XElement e in Items(root, "TextualParameters", "TextualParameter"))
            {
                _textualParameters.Add(ReadTextualParameter(e));
            }
            foreach (XElement e in Items(root, "WorkTypes", "WorkType"))
            {
                ((WorkTypeDAO)WorkTypeDAO).Add(ReadWorkType(e));
            }
            foreach (XElement e in Items(root, "TreatmentParameters", "TreatmentParameter"))
            {
                TreatmentParameterDAO.Add(ReadTreatmentParameter(e));
            }
            foreach (XElement e in Items(root, "JobCustomInfoFields", "JobCustomInfoField"))
            {
                // HistorySize is 0 when absent. When present, it is parsed as a double and
                // truncated, so "7.9" becomes 7.
                JobCustomInfoFieldDAO.Add(new JobCustomInfoField
                {
                    ShortName = Required(e, "ShortName"),
                    Description = (string)e.Attribute("Description"),
                    IsRequired = Flag(e, "IsRequired"),
                    KeepHistory = Flag(e, "KeepHistory"),
                    HistorySize = e.Attribute("HistorySize") == null ? 0 : (int)Number(e, "HistorySize"),
                    UseLastEnteredAsDefaultValue = Flag(e, "UseLastEnteredAsDefaultValue")
                });
            }
            XElement layout = root.Element("MaterialListLayout");
            if (layout != null)
            {
                MaterialListLayout materialListLayout = new MaterialListLayout();
                // Each layout attribute overwrites the MaterialListLayout default only when it is
                // present.
                if (layout.Attribute("Columns") != null)
                {
                    materialListLayout.Columns = (uint)Number(layout, "Columns");
                }
                if (layout.Attribute("RowHeight") != null)
                {
                    materialListLayout.RowHeight = (uint)Number(layout, "RowHeight");
                }
                if (layout.Attribute("ShowMaterialName") != null)
                {
                    materialListLayout.ShowMaterialName = Flag(layout, "ShowMaterialName");
                }
                MaterialListLayoutDAO = new MaterialListLayoutDAO(materialListLayout);
            }
            XElement sortOrder = root.Element("MaterialSortOrder");
            if (sortOrder != null)
            {
                // Names are taken as written and not checked against the materials. A
                // MaterialSortOrder element with no Material children gives an empty list, not
                // null.
                MaterialSortOrder = sortOrder.Elements("Material").Select(m => m.Value).ToList();
            }
        }

        private static Material ReadMaterial(XElement e)
        {
            // ImageData is the text of the Image child element, or null when there is none.
            Material material = new Material
            {
                ShortName = Required(e, "ShortName"),
                FullName = (string)e.Attribute("FullName"),
                NoBridgeConnectors = Flag(e, "NoBridgeConnectors"),
                ImageData = (string)e.Element("Image")
            };
            foreach (XElement p in e.Elements("MaterialParameter"))
            {
                MaterialParameter parameter = new MaterialParameter
                {
                    ShortName = Required(p, "ShortName"),
                    Material = material,
                    MaterialProperty = new MaterialProperty { ShortName = (string)p.Attribute("Property") ?? (string)p.Attribute("ShortName") }
                };
                foreach (XElement v in p.Elements("Value"))
                {
                    string category = (string)v.Attribute("Category");
                    // The single Category attribute serves as both the category's short name and
                    // its description.
                    parameter.Values.Add(new TextualMaterialParameterValue
                    {
                        ShortName = Required(v, "ShortName"),
                        Description = (string)v.Attribute("Description"),
                        Category = category == null ? null : new Category { ShortName = category, Description = category }
                    });
                }
                // The default is required and must name one of the values added just above, so the
                // values must be read before it.
                parameter.DefaultValue = Reference(p, "Default", parameter.FindValueById, true);
                material.MaterialParameters.Add(parameter);
            }
            return material;
        }

        private static NumericParameter ReadNumericParameter(XElement e)
        {
            NumericParameter parameter;
            if (e.Name == "NumericParameter")
            {
                // Both bounds are required; a missing or non-numeric MinValue or MaxValue throws.
                parameter = new NumericParameterRanged { MinValue = Number(e, "MinValue"), MaxValue = Number(e, "MaxValue") };
            }
            else if (e.Name == "NumericEnumParameter")
            {
                NumericEnumParameter enumParameter = new NumericEnumParameter();
                foreach (XElement v in e.Elements("Value"))
                {
                    enumParameter.Values.Add(new DoubleEnumValue { Value = Number(v, "Value"), Keyword = Required(v, "Keyword") });
                }
                // The default keyword must match a Value read above; with duplicate keywords, the
                // first one wins.
                enumParameter.DefaultValueObject = Reference(e, "Default",
                    k => enumParameter.Values.FirstOrDefault(v => v.Keyword == k), true);
                parameter = enumParameter;
            }
            else
            {
                throw new InvalidWorkParamsDataException(string.Format("Unknown numeric parameter kind '{0}'.", e.Name));
            }
            // Short name and flags are common to both kinds, so they are set after the
            // kind-specific object exists.
            parameter.ShortName = Required(e, "ShortName");
            parameter.HiddenFromUser = Flag(e, "HiddenFromUser");
            parameter.AdvancedParameter = Flag(e, "AdvancedParameter");
            return parameter;
        }

        private static TextualParameter ReadTextualParameter(XElement e)
        {
            TextualParameter parameter = new TextualParameter
            {
                ShortName = Required(e, "ShortName"),
                HiddenFromUser = Flag(e, "HiddenFromUser"),
                AdvancedParameter = Flag(e, "AdvancedParameter"),
                UseLastSelectedValueAsDefaultInProject = Flag(e, "UseLastSelectedValueAsDefaultInProject")
            };
            foreach (XElement v in e.Elements("Value"))
            {
                parameter.Values.Add(new ParamTextValue { ShortName = Required(v, "ShortName"), Description = (string)v.Attribute("Description") });
            }
            parameter.DefaultValue = Reference(e, "Default", parameter.FindValueById, true);
            foreach (XElement d in e.Elements("DependentParameter"))
            {
                parameter.DependentParameterList.Add(ReadDependentParameter(d, parameter.ShortName));
            }
            return parameter;
        }

        private static DependentTextualParameter ReadDependentParameter(XElement e, string parentId)
        {
            DependentTextualParameter parameter = new DependentTextualParameter { ShortName = Required(e, "ShortName") };
            // UniqueId chains the ids of all ancestors. For example, "Shade" with dependent
            // "Tone", which has dependent "Light", gives Shade+sep+Tone for the middle one and
            // Shade+sep+Tone+sep+Light for the innermost, because the recursion below passes
            // UniqueId, not ShortName.
            parameter.UniqueId = parentId + DependentTextualParameter.PathSeparator + parameter.ShortName;
            foreach (XElement values in e.Elements("Values"))
            {
                // "For" is stored as text; it is not checked against the parent's values here.
                DependentValueEntry entry = new DependentValueEntry { ValueReference = Required(values, "For") };
                foreach (XElement v in values.Elements("Value"))
                {
                    entry.ValueList.Add(new DependentParamTextValue { ShortName = Required(v, "ShortName"), Description = (string)v.Attribute("Description") });
                }
                parameter.DependentValues.Add(entry);
            }
            foreach (XElement d in e.Elements("DependentParameter"))
            {
                parameter.DependentParameterList.Add(ReadDependentParameter(d, parameter.UniqueId));
            }
            return parameter;
        }

        /// <summary>
        /// Not static, because it resolves references through this instance's collections.
        /// </summary>
        private WorkType ReadWorkType(XElement e)
        {
            WorkType workType = new WorkType
            {
                ShortName = Required(e, "ShortName"),
                WorkName = (string)e.Attribute("WorkName"),
                AutoConnector = Flag(e, "AutoConnector")
            };
            foreach (XElement d in e.Elements("WorkDefinition"))
            {
                // Each definition needs a Material that exists in this configuration; otherwise
                // Reference throws.
                WorkDefinition definition = new WorkDefinition { Material = Reference(d, "Material", _materialDAO.GetItem, true) };
                // Child elements other than Numeric, NumericEnum and Textual are skipped without
                // error.
                foreach (XElement p in d.Elements())
                {
                    if (p.Name == "Numeric")
                    {
                        // The "as" cast makes a Numeric element that names an enum parameter
                        // resolve to null, so Reference reports it as naming nothing defined.
                        NumericParameterRanged parameter = Reference(p, "Parameter", n => _numericParameters.GetItem(n) as NumericParameterRanged, true);
                        definition.NumericParams.Add(new NumericWorkTypeParameter
                        {
                            Parameter = parameter,
                            Value = Number(p, "Value"),
                            HiddenFromUser = Flag(p, "HiddenFromUser")
                        });
                    }
                    else if (p.Name == "NumericEnum")
                    {
                        // Same for NumericEnum naming a ranged parameter: the cast yields null and
                        // Reference throws.
                        NumericEnumParameter parameter = Reference(p, "Parameter", n => _numericParameters.GetItem(n) as NumericEnumParameter, true);
                        definition.NumericEnumParams.Add(new NumericEnumWorkTypeParameter
                        {
                            Parameter = parameter,
                            Value = Reference(p, "Value", k => parameter.Values.FirstOrDefault(v => v.Keyword == k), false) ?? parameter.DefaultValueObject,
                            HiddenFromUser = Flag(p, "HiddenFromUser")
                        });
                    }
                    else if (p.Name == "Textual")
                    {
                        // The Value below works the same way: an absent value falls back to the
                        // parameter's DefaultValue.
                        TextualParameter parameter = Reference(p, "Parameter", _textualParameters.GetItem, true);
                        definition.TextualParams.Add(new TextualWorkTypeParameter
                        {
                            Parameter = parameter,
                            Value = Reference(p, "Value", parameter.FindValueById, false) ?? parameter.DefaultValue,
                            HiddenFromUser = Flag(p, "HiddenFromUser")
                        });
                    }
                }
                workType.AddWorkDefinition(definition);
            }
            return workType;
        }

        private static TextualTreatmentParameter ReadTreatmentParameter(XElement e)
        {
            TextualTreatmentParameter parameter = new TextualTreatmentParameter
            {
                ShortName = Required(e, "ShortName"),
                Description = (string)e.Attribute("Description")
            };
            foreach (XElement v in e.Elements("Value"))
            {
                parameter.ParameterValueList.Add(new TextualTreatmentParameterValue
                {
                    Parameter = parameter,
                    ShortName = Required(v, "ShortName"),
                    Description = (string)v.Attribute("Description"),
                    DisabledOnSingleJaw = Flag(v, "DisabledOnSingleJaw")
                });
            }
            // Unlike the other parameter kinds, a treatment parameter may have no default; both
            // lookups pass required false.
            parameter.DefaultValue = Reference(e, "Default", parameter.GetValueByKeyword, false);
            // When no separate default for both jaws is given, it reuses DefaultValue, which may
            // itself be null.
            parameter.DefaultValueOnBothJaws = Reference(e, "DefaultOnBothJaws", parameter.GetValueByKeyword, false) ?? parameter.DefaultValue;
            return parameter;
        }

        private static IEnumerable<XElement> Items(XElement root, string listName, string itemName)
        {
            // Items are gathered from every list element with that name, in document order. Item
            // elements placed directly under the root are not seen.
            return root.Elements(listName).Elements(itemName);
        }

        private static string Required(XElement e, string attribute)
        {
            string value = (string)e.Attribute(attribute);
            // An empty attribute counts as missing, so ShortName="" throws like an absent
            // ShortName.
            if (string.IsNullOrEmpty(value))
            {
                throw new InvalidWorkParamsDataException(string.Format("{0} without {1} (line {2}).", e.Name, attribute, Line(e)));
            }
            return value;
        }

        private static bool Flag(XElement e, string attribute)
        {
            string value = (string)e.Attribute(attribute);
            // Only "1" and "true" in any case give true. "yes", "0", other text and an absent
            // attribute all give false.
            return value != null && (value == "1" || value.Equals("true", StringComparison.OrdinalIgnoreCase));
        }

        private static double Number(XElement e, string attribute)
        {
            double value;
            // The invariant culture with NumberStyles.Float accepts "0.5" and "1e3" but rejects
            // "0,5", which throws. A missing attribute throws first through Required.
            if (!double.TryParse(Required(e, attribute), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            {
                throw new InvalidWorkParamsDataException(string.Format("{0} {1} is not a number (line {2}).", e.Name, attribute, Line(e)));
            }
            return value;
        }

        /// <summary>
        /// Looks the attribute's value up; a value that names nothing is an error, and so is a
        /// missing attribute when it is required.
        /// </summary>
        private static T Reference<T>(XElement e, string attribute, Func<string, T> lookup, bool required) where T : class
        {
            // Without required, an absent attribute gives null. An empty value is still passed to
            // lookup and throws if it matches nothing.
            string name = required ? Required(e, attribute) : (string)e.Attribute(attribute);
            if (name == null)
            {
                return null;
            }
            T item = lookup(name);
            if (item == null)
            {
                throw new InvalidWorkParamsDataException(string.Format("{0} {1} '{2}' names nothing defined (line {3}).", e.Name, attribute, name, Line(e)));
            }
            return item;
        }

        private static int Line(XElement e)
        {
            return ((System.Xml.IXmlLineInfo)e).LineNumber;
        }
    }
}

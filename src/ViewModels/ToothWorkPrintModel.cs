/*
 * Turns one tooth work, a bare tooth number, or nothing into print-ready text and flags for a
 * single tooth. The tooth-work constructor feeds the construction, material, colour, implant, die
 * and scan properties, and each of these returns empty text or false when no work is present. The
 * number constructor and the ToothIdLocalized setter only override the tooth label.
 * RestorationInfo joins construction, material and colour, and CompositeProperty adds the implant
 * line beneath it.
 */
using DentalConfig;
using DentalDB.DataAccess.Model.Treatment;
using DentalDB.DataAccess.Model.Treatment.MaterialParameters;
using DentalDB.DataAccess.Model.Treatment.Parameters;
using System;
using System.Linq;

namespace DentalDB.ViewModels
{
public class ToothWorkPrintModel
    {
        /// <summary>
        /// Null when built from a tooth number or given a null work. Every work-derived property
        /// then falls back to empty text or false.
        /// </summary>
        private ToothWork _ToothWork = null;
        /// <summary>
        /// Set only by the int constructor. When present, it wins over the work's own ID in ToothId
        /// and ToothIdLocalized.
        /// </summary>
        private int? _toothIdEnforced = null;
        /// <summary>
        /// Set through the ToothIdLocalized setter and returned unchanged, ahead of every other
        /// source.
        /// </summary>
        private string _enforcedID = null;
        public ToothWorkPrintModel(ToothWork tw)
        {
            _ToothWork = tw;
        }
        public ToothWorkPrintModel(int toothId)
        {
            this._toothIdEnforced = toothId;
        }
        public string Alignment
        {
            get
            {
                // IDs starting with 1 or 4 get RTL, so "14" yields RTL and "23" yields LTR. An
                // empty ToothId yields LTR.
                if (ToothId.StartsWith("1") || ToothId.StartsWith("4"))
                {
                    return "RTL";
                }
                return "LTR";
            }
        }
        public string Construction
        {
            get
            {
                if (_ToothWork == null)
                    return string.Empty;
                // Prefers the linked work type's name and falls back to the stored text when none
                // is linked.
                if (_ToothWork.WorkType != null)
                    return _ToothWork.WorkType.WorkName;
                return _ToothWork.WorkTypeString;
            }
        }
        public string Material
        {
            get
            {
                if (_ToothWork == null)
                    return string.Empty;
                if (_ToothWork.Material != null)
                    return _ToothWork.Material.FullName;
                return _ToothWork.MaterialString;
            }
        }
        public string Color
        {
            get
            {
                if (_ToothWork == null)
                    return string.Empty;
                // Only a textual parameter yields a colour. A "Color" parameter of another subtype
                // gives empty text, the same as having no such parameter.
                ValuedAbstractMaterialParameter colorParameter = _ToothWork.MaterialParameterList.FirstOrDefault(p => p.ShortName == "Color");
                if (colorParameter != null && colorParameter is ValuedTextualMaterialParameter)
                    return ((ValuedTextualMaterialParameter)colorParameter).ValueString;
                return String.Empty;
            }
        }
        public string ImplantType
        {
            get
            {
                if (_ToothWork == null)
                    return string.Empty;
                TextualToothWorkParameter implantTypeParameter = _ToothWork.TextualParameters.FirstOrDefault(p => p.ShortName == "ImplantType");

                // Produces "<translated label> | <value>".
                if (implantTypeParameter != null)
                    return ConfigBase.Translation["PrintView.ImplantType"] + " | " + implantTypeParameter.ValueString;
                return string.Empty;
            }
        }
        public bool IsInTheBridge
        {
            get
            {
                if (_ToothWork == null)
                    return false;
                return _ToothWork.MesialConnector;
            }
        }
        public string DieDescription
        {
            get
            {
                if (_ToothWork == null)
                    return string.Empty;
                // The parameter name comes from application settings. If no parameter of that name
                // exists, empty text is returned.
                TextualToothWorkParameter dieParameter = _ToothWork.GetTextualParameter(Config.ApplicationSettings.DieTextualParameterName);
                if (dieParameter == null)
                    return string.Empty;
                return dieParameter.ValueString;
            }
        }
        public string CompositeProperty
        {
            get
            {
                string construction = this.Construction;
                string material = this.Material;
                string color = this.Color;
                // When construction, material and colour are all empty, the result is empty even
                // if an implant type is set.
                if (string.IsNullOrEmpty(construction) && string.IsNullOrEmpty(material) && string.IsNullOrEmpty(color))
                    return string.Empty;
                var name = this.RestorationInfo;
                // The newline is added only after restoration text. So "Crown" with no implant
                // gives "Crown\n", and an implant alone gives just the implant line.
                if (!string.IsNullOrEmpty(name))
                    name += "\n";
                name += this.ImplantType;
                return name;
            }
        }
        public string RestorationInfo
        {
            get
            {
                string construction = this.Construction;
                string material = this.Material;
                string color = this.Color;
                if (string.IsNullOrEmpty(construction) && string.IsNullOrEmpty(material) && string.IsNullOrEmpty(color))
                    return string.Empty;
                // Separators are added only between non-empty parts. For example, "Crown", "" and
                // "A2" give "Crown, A2", while "", "Zirconia" and "" give "Zirconia".
                string name = construction;
                if (!string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(material))
                    name += " | ";
                name += material;
                if (!string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(color))
                    name += ", ";
                name += color;
                return name;
            }
        }
        public string ToothId
        {
            get
            {
                // Precedence is the enforced number first, then the work's ID, then empty text.
                if (this._toothIdEnforced != null)
                {
                    return this._toothIdEnforced.Value.ToString();
                }
                else if (this._ToothWork != null)
                {
                    return this._ToothWork.ToothId;
                }
                else
                {
                    return string.Empty;
                }
            }
        }
        public string ToothIdLocalized
        {
            get
            {
                // Precedence is the set label first, then the enforced number formatted for
                // display, then the work's ID.
                if (this._enforcedID != null)
                    return this._enforcedID;
                else if (this._toothIdEnforced != null)
                    return DentalConfig.I18nProvider.GetToothNumberForDisplay(this._toothIdEnforced.Value);
                else if (this._ToothWork != null)
                {
                    int parsedToothId = 0;
                    // Non-numeric IDs are shown unchanged. Numeric ones, such as "36" parsed to
                    // 36, go through the display numbering.
                    if (!int.TryParse(this._ToothWork.ToothId.ToString(), out parsedToothId))
                        return this._ToothWork.ToothId;
                    return DentalConfig.I18nProvider.GetToothNumberForDisplay(parsedToothId);
                }
                else
                {
                    return string.Empty;
                }
            }
            set
            {
                this._enforcedID = value;
            }
        }
        public bool IsGingivaScanRequired { 
            get
            {
                if(_ToothWork == null)
                    return false;
                // The value must equal "true" exactly, since == is case-sensitive and "True" does
                // not count. The two scan flags below follow the same rule.
                return this._ToothWork.TextualParameters.Any(p => p.ShortName == "SeparateGingivaScan" && p.ValueString == "true");
            }
        }
        public bool IsPreopScanRequired
        {
            get
            {
                if (_ToothWork == null)
                    return false;
                return this._ToothWork.TextualParameters.Any(p => p.ShortName == "SituScan" && p.ValueString == "true");
            }
        }
        public bool IsWaxupScanRequired
        {
            get
            {
                if (_ToothWork == null)
                    return false;
                return this._ToothWork.TextualParameters.Any(p => p.ShortName == "SeparateWaxupScan" && p.ValueString == "true");
            }
        }
        public bool IsLast { get; set; }
        public override string ToString()
        {
            // Returns empty text for a model with neither a number nor a work.
            return ToothId;
        }
    }
}

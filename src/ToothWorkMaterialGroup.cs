/*
 * Groups tooth work items that share one material short name and keeps at most one entry per tooth
 * id when items are added through Add. An empty material name means the group has no material yet,
 * and the first tooth checked by Add sets it. The image, material, work type and display text are
 * all taken from the stored items, and most of them from the first item only. The constructors
 * store the given items without the material or duplicate checks that Add applies.
 */
using DentalDB.DataAccess.Model.Treatment;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using DentalConfig;
using DentalDB.Configuration;
using DentalDB.Base.WorkParameters.Model.Materials;
using solverenScanManager;
using Model = DentalDB.DataAccess.Model;
using System;

namespace DentalDB
{
    /// <summary>
    /// Holder compound material class to restrict group to contain only teeth order with the same material
    /// </summary>
    public class ToothWorkMaterialGroup
    {
        /// <summary>
        /// All initialized teeth in this group as a list
        /// </summary>
        public IEnumerable<ToothWork> ToothList {
			get
			{
				return _toothWorkList;
			}
		}
		/// <summary>
		/// The list keeps insertion order, which decides which item counts as first for WorkTypeId,
		/// Material and MaterialImage.
		/// </summary>
		protected List<ToothWork> _toothWorkList = new List<ToothWork>();

        protected string _materialShortName = "";

        public ToothWorkMaterialGroup(
            string materialShortName)
        {
            MaterialShortName = materialShortName;
        }

        public ToothWorkMaterialGroup(
            string materialShortName,
            ToothWork tw) : this(materialShortName)
        {
            if (tw != null)
            {
                _toothWorkList.Add(tw);
            }
        }

        public ToothWorkMaterialGroup(
            string materialShortName,
            IEnumerable<ToothWork> twList) : this(materialShortName)
        {
            if (twList != null)
            {
                _toothWorkList.AddRange(twList);
            }
        }

        public IEnumerable<WorkDefinition> RestrictToMaterials { get; set; }

        /// <summary>
        /// Returns material type of tooth. F.e. Krone or Knirschflaeche.
        /// </summary>
        public string WorkTypeId
        {
            get
            {
                // The work type is read from the first item only, and null is returned for an
                // empty group.
                if (this.IsEmpty())
                {
                    return null;
                }
                else
                {
                    return this._toothWorkList.ElementAt(0).WorkTypeString;
                }
            }
        }

        public string MaterialShortName
        {
            get
            {
                return _materialShortName;
            }
            private set
            {
                _materialShortName = value;
            }
        }

        public ImageSource MaterialImage
        {
            get
            {
                // First() throws InvalidOperationException on an empty group, so this getter needs
                // at least one item. The image comes from the first item's material if it has one,
                // otherwise from a generic resource looked up by short name, and otherwise the
                // shared NoImage.
                var material = _toothWorkList.First().Material;
                if (material == null)
                {
                    var matImage = GenericMaterialImages.GetResource(_materialShortName);
                    if (matImage != null) return matImage.GetDecodedBase64ContentAsBitmapImage();

                    return DentalDB.Base.WorkParameters.Model.Materials.MaterialImage.NoImage;
                }
                return material.BitmapImage;
            }
        }

        public DentalDB.Base.WorkParameters.Model.Materials.Material Material
        {
            get
            {
                // Like MaterialImage, this needs a non-empty group because First() throws on an
                // empty list.
                return _toothWorkList.First().Material;
            }
        }

        public WorkDefinition WorkDefinitionToUse { get; set; }

        /// <summary>
        /// Returns a readable tooth list.
        /// </summary>
        public string TeethIDs
        {
            get
            {
				var toothIDs = _toothWorkList
                    .Select(tooth => {
                        // Tooth ids are stored as strings and parsed here, so a non-numeric id
                        // makes int.Parse throw FormatException. Without a converter, the number
                        // is formatted by I18nProvider; with one, the converter maps the die id
                        // instead.
                        int toothId = int.Parse(tooth.ToothId);
                        return DieIdConverter == null ? I18nProvider.GetToothNumberForDisplay(toothId) : DieIdConverter.GetDisplayIdFromDieId(toothId);
                     });

                // For example, two items give their two display ids joined as "X, Y", in list
                // order.
                return string.Join(", ", toothIDs);
            }
        }

        /// <summary>
        /// Attempts to add the given tooth to the group
        /// </summary>
        /// <param name="tooth"></param>
        /// <returns></returns>
        public bool Add(ToothWork tooth)
        {
            if (CheckToothWork(tooth))
            {
                _toothWorkList.Add(tooth);
                return true;
            }

            return false;
        }

        public bool Remove(ToothWork tooth)
        {
            // A null tooth returns false without touching the list. Otherwise List.Remove deletes
            // only the first equal entry.
            return tooth != null && _toothWorkList.Remove(tooth); 
        }

        public void Clear()
        {
            _toothWorkList.Clear();
        }

        public bool IsEmpty()
        {
            return _toothWorkList.Count == 0;
        }

        public bool Valid(ToothWork tooth)
        {
            // Unlike CheckToothWork, this neither adopts a material nor checks for a duplicate
            // tooth id. A group without a material rejects every tooth.
            if (tooth == null || _materialShortName == "")
            {
                return false;
            }

            return tooth.MaterialString.Equals(_materialShortName);
        }

        protected bool CheckToothWork(ToothWork tooth)
        {
            if (tooth == null)
            {
                return false;
            }

            // The material is adopted before the duplicate scan, so it stays set even if this
            // tooth is then rejected as a duplicate. For example, an unset group adding a tooth
            // with material "ZR" becomes a "ZR" group, and a later "PMMA" tooth returns false.
            if (_materialShortName == "")
            {
                _materialShortName = tooth.MaterialString;
            }

            // Duplicates are detected by string equality of ToothId.
            foreach(var w in _toothWorkList)
            {
                if(tooth.ToothId.Equals(w.ToothId))
                {
                    return false;
                }
            }
            return tooth.MaterialString.Equals(_materialShortName);
        }

        /// <summary>
        /// When this is set, TeethIDs uses it instead of I18nProvider to format each id.
        /// </summary>
        public IDieIdToDieDisplayIdConverter DieIdConverter { get; set; }
    }
}

/*
 * Sorts the added tooth works into material groups, using the work-type configuration from the DAO
 * factory. Teeth are first grouped by material string. For each group, the materials allowed by
 * each tooth's work type are intersected. A non-empty intersection yields one group restricted to
 * those materials; otherwise each tooth gets its own group. Call Add for every tooth before
 * BuildGroups.
 */
using DentalDB.Base.WorkParameters.DAO;
using DentalDB.Base.WorkParameters.Model;
using DentalDB.Base.WorkParameters.Model.Materials;
using DentalDB.DataAccess.Model.Treatment;
using System;
using System.Collections.Generic;
using System.Linq;
using solverenScanManager;

namespace DentalDB {
    public class ToothWorkMaterialGroupController {
        private List<ToothWork> _toothList = new List<ToothWork>();
        private IList<ToothWorkMaterialGroup> _materialGroupList = new List<ToothWorkMaterialGroup>();

        private DAOFactory _daoFactory;

        public ToothWorkMaterialGroupController(DAOFactory daoFactory) {
            if (daoFactory == null) {
                throw new ArgumentNullException("daoFactory");
            }

            _daoFactory = daoFactory;
        }

        /// <summary>
        /// Copied onto each group BuildGroups creates, so it must be set before that call.
        /// </summary>
        public IDieIdToDieDisplayIdConverter DieIdConverter { get; set; }

        public IList<ToothWorkMaterialGroup> MaterialGroupList {
            get {
                return _materialGroupList;
            }
        }

        public void Add(ToothWork tooth) {
            if (tooth == null) {
                throw new ArgumentNullException("tooth");
            }

            // Contains uses ToothWork equality, so a tooth added twice is kept once.
            if (!_toothList.Contains(tooth)) {
                _toothList.Add(tooth);
            }
        }

        public void BuildGroups() {
            // GroupBy never yields an empty group, so the Aggregate below always has a first
            // element.
            var groupedByMaterial = _toothList.GroupBy(tw => tw.MaterialString);

            foreach (var materialGroup in groupedByMaterial) {
                var usedMaterialCollection = new List<IEnumerable<WorkDefinition>>();

                foreach (ToothWork tw in materialGroup) {
                    var workType = _daoFactory.WorkTypeDAO.GetItem(tw.WorkTypeString);
                    // A work type the configuration lacks offers no material.
                    usedMaterialCollection.Add(workType != null ? workType.UsedMaterials : Enumerable.Empty<WorkDefinition>());
                }

                // For example, allowed sets {X,Y} and {Y,Z} intersect to {Y}, giving one group
                // restricted to Y; {X} and {Z} intersect to nothing.
                var restrictingMaterials = usedMaterialCollection.Aggregate((prevList, nextList) => {
                    return prevList.Intersect(nextList, new WorkDefinitionEqualityComparer());
                });

                if (restrictingMaterials.Any()) {
                    // group containing restricted materials
                    var group = new ToothWorkMaterialGroup(materialGroup.First().MaterialString, materialGroup);
                    group.RestrictToMaterials = restrictingMaterials;
                    group.DieIdConverter = DieIdConverter;
                    _materialGroupList.Add(group);
                } else {
                    // group containing unrestricted materials
                    foreach (ToothWork tooth in materialGroup) {
                        _materialGroupList.Add(new ToothWorkMaterialGroup(tooth.MaterialString, tooth) { DieIdConverter = DieIdConverter });
                    }
                }
            }
        }
    }
}

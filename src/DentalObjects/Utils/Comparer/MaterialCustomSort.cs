using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DentalDB.Base.WorkParameters.Model.Materials;

namespace DentalDB.DentalObjects.Utils.Comparer
{
    /// <summary>
    /// Orders work definitions by their material's place in a list of material short names;
    /// materials not in the list come last, in their former order.
    /// </summary>
    public class MaterialCustomSort : IComparer
    {
        private readonly List<string> _order;

        private MaterialCustomSort(IEnumerable<string> order)
        {
            _order = order.ToList();
        }

        public static IComparer FromList(IEnumerable<string> materialShortNames)
        {
            return new MaterialCustomSort(materialShortNames);
        }

        /// <summary>
        /// A file with one material short name a line.
        /// </summary>
        public static IComparer FromFile(string file)
        {
            return new MaterialCustomSort(File.ReadAllLines(file).Select(l => l.Trim()).Where(l => l.Length > 0));
        }

        public int Compare(object x, object y)
        {
            return Place(x).CompareTo(Place(y));
        }

        private int Place(object item)
        {
            WorkDefinition definition = item as WorkDefinition;
            int place = definition == null || definition.Material == null ? -1 : _order.IndexOf(definition.Material.ShortName);
            return place < 0 ? int.MaxValue : place;
        }
    }
}

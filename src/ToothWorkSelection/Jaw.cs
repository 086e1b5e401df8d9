using System.Collections.Generic;
using DentalDB.Utils;

namespace DentalDB.ToothWorkSelection
{
    /// <summary>
    /// Tooth ranges along a jaw.
    /// </summary>
    public static class Jaw
    {
        /// <summary>
        /// The tooth ids from <paramref name="fromToothId"/> to <paramref name="toToothId"/> along
        /// the arch, both ends included, in the order walked. Teeth of different jaws (or unknown
        /// ids) have no teeth between them: only the two ends are returned.
        /// </summary>
        public static List<string> TeethRange(string fromToothId, string toToothId)
        {
            var res = new List<string>();
            int from = TeethNumberingHelper.IndexOfTooth(fromToothId);
            int to = TeethNumberingHelper.IndexOfTooth(toToothId);
            bool upper = TeethNumberingHelper.IsUpperTooth(fromToothId);
            if (from < 0 || to < 0 || upper != TeethNumberingHelper.IsUpperTooth(toToothId))
            {
                res.Add(fromToothId);
                res.Add(toToothId);
                return res;
            }
            int step = to >= from ? 1 : -1;
            for (int i = from; i != to + step; i += step)
            {
                res.Add(TeethNumberingHelper.ToothIdAt(upper, i));
            }
            return res;
        }
    }
}

using System.Collections.Generic;
using System.Linq;
using DentalDB.DataAccess.Model.Treatment;

namespace DentalDB.DentalObjects.Utils
{
    /// <summary>
    /// Keeps the bridges of a treatment consistent with its tooth works.
    /// </summary>
    public static class BridgeHelper
    {
        /// <summary>
        /// Dissolves each of the former bridges whose teeth are no longer all there with one common
        /// material that allows connectors: the connectors between its teeth are removed. Returns
        /// the dissolved bridges.
        /// </summary>
        public static IEnumerable<ToothBridge> UpdateAndValidateBridges(Treatment treatment, IList<ToothBridge> bridgesBefore)
        {
            List<ToothBridge> dissolved = new List<ToothBridge>();
            foreach (ToothBridge bridge in bridgesBefore)
            {
                List<ToothWork> teeth = bridge.ToothIdList.Select(treatment.GetToothWork).ToList();
                bool valid = teeth.All(t => t != null)
                    && teeth.Select(t => t.MaterialString).Distinct().Count() == 1
                    && !(teeth[0].Material != null && teeth[0].Material.NoBridgeConnectors);
                if (!valid)
                {
                    foreach (ToothWork tooth in teeth.Where(t => t != null))
                    {
                        tooth.MesialConnector = false;
                    }
                    dissolved.Add(bridge);
                }
            }
            return dissolved;
        }

        /// <summary>
        /// Sets the connectors between the bridge's neighbouring teeth from their materials: joined
        /// when all teeth have one material that allows connectors, else removed (the bridge is
        /// dissolved). A connector is held by the tooth on the distal side of the link.
        /// </summary>
        public static void ProceedConnectorsInBridge(ToothBridge bridge)
        {
            List<ToothWork> teeth = bridge.ToList();
            bool connect = teeth.Select(t => t.MaterialString).Distinct().Count() == 1
                && !teeth.Any(t => t.Material != null && t.Material.NoBridgeConnectors);
            for (int i = 0; i + 1 < teeth.Count; i++)
            {
                int index = DentalDB.Utils.TeethNumberingHelper.IndexOfTooth(teeth[i].ToothId);
                // Positions 0-7 are the right side of the jaw (the connector is on the first tooth
                // of the pair), 8-15 the left side (on the second).
                ToothWork holder = index < 8 ? teeth[i] : teeth[i + 1];
                holder.MesialConnector = connect;
            }
        }
    }
}

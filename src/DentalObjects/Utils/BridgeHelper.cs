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
    }
}

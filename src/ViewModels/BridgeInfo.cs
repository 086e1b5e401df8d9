/*
 * Holds one bridge's tooth IDs with its jaw flag, length and print description, and reports
 * whether a given tooth ID belongs to it.
 */
using DentalDB.Utils;
using System;
using System.Linq;

namespace DentalDB.ViewModels
{
    public class BridgeInfo
    {
        public BridgeInfo(string[] teethIDs, bool isUpper, int length, string description)
        {
            this.TeethIDs = teethIDs;
            // Needs at least one ID. If IsUpperTooth accepts teethIDs[0], First is that entry and
            // Last the final one; otherwise they swap, so {a,b,c} gives First c and Last a.
            this.FirstToothID = (TeethNumberingHelper.IsUpperTooth(teethIDs[0])) ? teethIDs[0] : teethIDs[teethIDs.Length - 1];
            this.LastToothID = (TeethNumberingHelper.IsUpperTooth(teethIDs[0])) ? teethIDs[teethIDs.Length - 1] : teethIDs[0];
            this.IsUpper = isUpper;
            this.Length = length;
            this.Description = description;
        }
        public string[] TeethIDs { get; set; }
        public string FirstToothID { get; set; }
        public string LastToothID { get; set; }
        public bool IsUpper { get; set; }
        public int Length { get; set; }
        public string Description { get; set; }
        public bool ContainsID(string id)
        {
            // A null array counts as holding no IDs.
            if (TeethIDs == null)
                return false;
            return TeethIDs.Contains(id);
        }
    }
}

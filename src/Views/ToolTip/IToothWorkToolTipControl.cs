using System.Collections.Generic;

namespace DentalDB.Views.ToolTip
{
    /// <summary>
    /// The tooltip of a tooth work: work type, material and the listed parameters with their values.
    /// </summary>
    public interface IToothWorkToolTipControl
    {
        string WorkTypeName { get; set; }

        string MaterialName { get; set; }

        IDictionary<string, string> ParameterNameValueList { get; set; }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;
using System.Windows.Media;
using DentalDB.ViewModels;

namespace DentalDB.Converters
{
    /// <summary>
    /// Colours one tooth cell on a treatment sheet: bridge teeth get the bridge colour, all other
    /// cases the default colour.
    /// </summary>
    class ToothIDToColorConvertor : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            //values[0] is the item itself. 
            TreatmentPrintModel thisItem = values[0] as TreatmentPrintModel;
            if (thisItem == null)
            {
                return null;
            }
            IList<ToothWorkPrintModel> toothWorkList = thisItem.ToothList;
            // A null tooth list yields null rather than the default colour, so the binding falls
            // back to its own default.
            if (toothWorkList == null) return null;

            //values[1] is the ToothId. 
            string toothId = values[1] as string;

            //The default color to use, and the color for the tooth if it is in the bridge. 
            Color defaultColor = (values[2] as Color?) ?? Colors.White;
            Color colorIfInBridge = (values[3] as Color?) ?? Colors.LightGray;

            if (toothId == null)
            {
                return defaultColor;
            }

            //Are we an item in the bridge? 
            ToothWorkPrintModel toothWork = toothWorkList.FirstOrDefault(t => t.ToothId == toothId);
            // A tooth with no work entry is never treated as part of a bridge.
            if (toothWork == null)
            {
                return defaultColor;
            }

            if (thisItem.IsInTheBridge(toothWork.ToothId))
            {
                return colorIfInBridge;
            }

            return defaultColor;
        }

        /// <summary>
        /// One-way only; pushing a value back from the view throws.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

using System.Collections.Generic;
using System.Linq;

namespace DentalDB.Models
{
    /// <summary>
    /// The launcher bar of the main window, in the order of its buttons.
    /// </summary>
    public class StartButtonList
    {
        public List<StartButton> LauncherButtons { get; set; } = new List<StartButton>();

        /// <summary>
        /// Position of the first button with this action; -1 if there is none.
        /// </summary>
        public int GetActionButtonPosition(DentalDBAction action)
        {
            return LauncherButtons.FindIndex(button => button.Action == action);
        }

        /// <summary>
        /// A copy to edit, so that the settings in use stay as they are until the edit is applied.
        /// </summary>
        public StartButtonList Clone()
        {
            return new StartButtonList { LauncherButtons = LauncherButtons.Select(button => button.Clone()).ToList() };
        }
    }
}

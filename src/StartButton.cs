using DentalDB.Models;

namespace DentalDB
{
    /// <summary>
    /// A launcher button as the settings list it; the settings window edits its program.
    /// </summary>
    public class StartButton : LauncherButton
    {
        /// <summary>
        /// A copy to edit, so that the settings in use stay as they are until the edit is applied.
        /// </summary>
        public StartButton Clone()
        {
            var copy = (StartButton)MemberwiseClone();
            if (ExecPath != null)
            {
                copy.ExecPath = new ExecPath { Path = ExecPath.Path, UserConfigurable = ExecPath.UserConfigurable };
            }
            return copy;
        }
    }
}

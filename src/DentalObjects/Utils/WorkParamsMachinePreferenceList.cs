using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using DentalConfig;

namespace DentalDB.DentalObjects.Utils
{
    /// <summary>
    /// The machines the user ticked, per material configuration file (its preference id), kept in
    /// <see cref="FileLocation"/> as <c>&lt;MachinePreferences&gt;&lt;Machine Configuration="id" Keyword="k" Selected="true" /&gt;</c>.
    /// </summary>
    public class WorkParamsMachinePreferenceList
    {
        /// <summary>
        /// Choices keyed by "preferenceId|keyword"; an absent key means the user never changed that
        /// machine, so GetValue falls back to its default.
        /// </summary>
        private readonly Dictionary<string, bool> _selected = new Dictionary<string, bool>();

        public static string FileLocation
        {
            get { return Path.Combine(Path.GetDirectoryName(Config.ApplicationSettings.UserSettingsFileFullName), "machine-preferences.xml"); }
        }

        /// <summary>
        /// The stored preferences; an empty list when the file does not exist yet.
        /// </summary>
        public static OpResult<WorkParamsMachinePreferenceList> Load(string file)
        {
            WorkParamsMachinePreferenceList list = new WorkParamsMachinePreferenceList();
            try
            {
                if (File.Exists(file))
                {
                    foreach (XElement e in XDocument.Load(file).Root.Elements("Machine"))
                    {
                        // A missing Selected attribute makes the bool cast throw, so Load returns
                        // an error rather than a partial list; a repeated pair keeps the last
                        // value read.
                        list._selected[Key((string)e.Attribute("Configuration"), (string)e.Attribute("Keyword"))] = (bool)e.Attribute("Selected");
                    }
                }
                return OpResult.FromSuccess(list);
            }
            catch (Exception ex)
            {
                return OpResult.FromError<WorkParamsMachinePreferenceList>(ex.Message);
            }
        }

        public bool Save(string file)
        {
            try
            {
                // Creates the settings folder first so a first Save does not fail on a missing
                // directory.
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                // Each key is split back at '|': "P1|M2" is written as Configuration "P1", Keyword
                // "M2"; the whole file is rewritten from the dictionary.
                new XElement("MachinePreferences", _selected.Select(p => new XElement("Machine",
                    new XAttribute("Configuration", p.Key.Split('|')[0]),
                    new XAttribute("Keyword", p.Key.Split('|')[1]),
                    new XAttribute("Selected", p.Value)))).Save(file);
                return true;
            }
            catch (Exception)
            {
                // Any failure (folder or write) is reported only as false, without the reason.
                return false;
            }
        }

        /// <summary>
        /// The user's choice for the machine, else whether it is on by default.
        /// </summary>
        public bool GetValue(string preferenceId, MaterialFilter machine)
        {
            bool selected;
            // For "P1" and a machine with keyword "M2": a stored "P1|M2" → false returns false
            // even if the machine is enabled by default; no entry returns
            // IsEnabledForUserSelection.
            return _selected.TryGetValue(Key(preferenceId, machine.Keyword), out selected) ? selected : machine.IsEnabledForUserSelection;
        }

        public void UpdateSetting(string preferenceId, MaterialFilter machine, bool selected)
        {
            // Only changes memory; the choice persists once Save is called.
            _selected[Key(preferenceId, machine.Keyword)] = selected;
        }

        private static string Key(string preferenceId, string keyword)
        {
            return preferenceId + "|" + keyword;
        }
    }
}

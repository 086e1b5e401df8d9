// Replacement for the maker's DentalConfig library (not to be had): the button that copies a
// project to a network folder (the upload path).
namespace DentalConfig
{
    public class NetworkCopyingButton : ConfigFileButton
    {
        /// <summary>
        /// The folder the projects are copied to.
        /// </summary>
        public string UploadPath { get; set; }

        /// <summary>
        /// True: projects are copied straight into the upload path; false: into a folder of the
        /// project's name below it.
        /// </summary>
        public bool RemoveProjectDirectoryFromNetworkPath { get; set; }

        /// <summary>
        /// The upload path with the environment variables (%NAME%) put in.
        /// </summary>
        public string UploadPathResolved
        {
            get { return UploadPath == null ? null : System.Environment.ExpandEnvironmentVariables(UploadPath); }
        }

        public bool IsUploadPathValid()
        {
            return !string.IsNullOrWhiteSpace(UploadPath);
        }

        /// <summary>
        /// A copy to edit, so that the settings in use stay as they are until the edit is applied.
        /// </summary>
        public NetworkCopyingButton Clone()
        {
            return (NetworkCopyingButton)MemberwiseClone();
        }
    }
}

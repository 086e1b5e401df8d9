using System.ComponentModel;
using System.IO;

namespace DentalDB.Views.TreatmentPreview
{
    /// <summary>
    /// One status of a project folder: it is present when the folder holds a file that matches
    /// <see cref="FilePattern"/> ("{0}" stands for the project name, e.g. "{0}*.constructionInfo").
    /// </summary>
    public class StatusIndicator : INotifyPropertyChanged
    {
        private bool _isPresent;

        public StatusIndicator(string name, string filePattern)
        {
            Name = name;
            FilePattern = filePattern;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The indicator's caption (a translation key).
        /// </summary>
        public string Name { get; private set; }

        public string FilePattern { get; private set; }

        public bool IsPresent
        {
            get { return _isPresent; }
            private set
            {
                if (_isPresent == value)
                {
                    return;
                }
                _isPresent = value;
                var handler = PropertyChanged;
                if (handler != null)
                {
                    handler(this, new PropertyChangedEventArgs("IsPresent"));
                }
            }
        }

        public void UpdateStatus(string path, string projectName)
        {
            IsPresent = Directory.Exists(path)
                && Directory.GetFiles(path, string.Format(FilePattern, projectName), SearchOption.AllDirectories).Length > 0;
        }
    }
}

// Replacement for the maker's DBDentalShareConnector library (not to be had): the view model of
// the DentalShare login panel.
using System.ComponentModel;
using System.Windows.Input;
using DentalConfig.Utils;

namespace DBDentalShareConnector.ViewModels
{
    public class MainLoginViewModel : INotifyPropertyChanged
    {
        private string _message;

        public MainLoginViewModel()
        {
            Username = DentalShareHelper.Instance.Username;
            LoginCommand = new RelayCommand(o => Login(o as string));
            DentalShareHelper.Instance.LoginFinished += error =>
            {
                Message = error == null ? null : error.Message;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsLoggedIn"));
            };
            DentalShareHelper.Instance.LoggedOut += () => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsLoggedIn"));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Username { get; set; }

        public bool IsLoggedIn
        {
            get { return DentalShareHelper.Instance.IsLoggedIn; }
        }

        /// <summary>
        /// Why the last login failed; null after a successful one.
        /// </summary>
        public string Message
        {
            get { return _message; }
            private set
            {
                _message = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Message"));
            }
        }

        /// <summary>
        /// Logs in with <see cref="Username"/> and the password given as the command parameter.
        /// </summary>
        public ICommand LoginCommand { get; private set; }

        private void Login(string password)
        {
            DentalShareHelper.Instance.Login(Username, password);
        }
    }
}

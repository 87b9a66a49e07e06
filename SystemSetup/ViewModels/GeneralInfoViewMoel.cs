/*
 * Neither value is loaded when the constructor returns: both lookups start without waiting, so
 * InternetAccess starts false and ManagementServer starts null. Each property fills in when its
 * call finishes and raises PropertyChanged, so bound views update. ChangeManagementServer writes
 * ManagementServer through the same setter.
 */
using System.ComponentModel;
using PanaceaLib;

namespace SystemSetup.ViewModels
{
    /// <summary>
    /// What the menu shows of the terminal: whether the internet answers, and the management
    /// server that ChangeManagementServer edits.
    /// </summary>
    public class GeneralInfoViewMoel : INotifyPropertyChanged
    {
        private bool _internetAccess;
        private string _managementServer;

        public GeneralInfoViewMoel()
        {
            CheckInternet();
            LoadManagementServer();
        }

        public bool InternetAccess
        {
            get => _internetAccess;
            set
            {
                _internetAccess = value;
                OnPropertyChanged("InternetAccess");
            }
        }

        public string ManagementServer
        {
            get => _managementServer;
            set
            {
                _managementServer = value;
                OnPropertyChanged("ManagementServer");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Public so the check can be run again; each call overwrites InternetAccess with the
        /// newest result.
        /// </summary>
        public async void CheckInternet()
        {
            InternetAccess = await NetworkOperations.InternetAccess();
        }

        private async void LoadManagementServer()
        {
            ManagementServer = (await PanaceaRegistry.GetServerInformation()).ManagementServer;
        }

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}

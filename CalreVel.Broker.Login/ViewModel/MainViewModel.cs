/*
 * Holds the state the main window binds to: a status line, the selectable versions with the
 * current choice, and four commands that MainWindow supplies when it builds the model. Each
 * property setter raises PropertyChanged only when the new value differs, so writing the same
 * status text again does not refresh bindings.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System.Collections.Generic;

namespace CalreVel.Broker.Login.ViewModel
{
    public class MainViewModel : ViewModelBase
    {
        private string _status = "Ready";
        public List<string> _bapiDllVersionList = new List<string>();
        private string _selectedBapiDllVersion = string.Empty;

        public MainViewModel()
        {
        }

        public RelayCommand CloseCommand { get; set; }
        public RelayCommand LoginCommand { get; set; }
        public RelayCommand ExecuteRpcCommand { get; set; }
        public RelayCommand UpdateBapiVersionCommand { get; set; }
        public string Status
        {
            get { return _status; }
            set
            {
                if (_status != value)
                {
                    _status = value;
                    RaisePropertyChanged("Status");
                }
            }
        }
        public List<string> BapiDllVersionList
        {
            get
            {
                return _bapiDllVersionList;
            }
            set
            {
                // The comparison is by reference, so assigning a new list with equal items still
                // notifies, while changing items in the existing list does not.
                if (_bapiDllVersionList != value)
                {
                    _bapiDllVersionList = value;
                    RaisePropertyChanged("BapiDllVersionList");
                }
            }
        }
        public string SelectedBapiDllVersion
        {
            get
            {
                return _selectedBapiDllVersion;
            }
            set
            {
                if (_selectedBapiDllVersion != value)
                {
                    _selectedBapiDllVersion = value;
                    RaisePropertyChanged("SelectedBapiDllVersion");
                }
            }
        }
    }
}

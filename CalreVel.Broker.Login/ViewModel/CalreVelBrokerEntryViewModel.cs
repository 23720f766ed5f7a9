/*
 * Backs a dialog where the user types a broker host and port and saves them under the current
 * user's registry. Every real change to HostName or PortNumber runs Validate, which recomputes
 * CanEnableAdd from both values. Add writes the pair and closes the view, and IsAutoClose tells
 * the caller afterwards whether that write went through. Cancel only closes the view.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Microsoft.Win32;
using System;
using CalreVel.Broker.Login.View;

namespace CalreVel.Broker.Login.ViewModel
{
    public class CalreVelBrokerEntryViewModel : ViewModelBase
    {
        #region Properties
        private CalreVelBrokerEntryWindow View { get; set; }
        /// <summary>
        /// True only after Add has stored the server; it stays false when the dialog is cancelled
        /// or the registry write throws.
        /// </summary>
        public bool IsAutoClose { get; set; } = false;

        private bool canEnableAdd;
        private bool canFocusHostName = false;
        private bool canFocusPort = false;

        /// <summary>
        /// Both fields start empty, so Validate treats them as missing until the user types.
        /// </summary>
        private string hostName = "";
        private string portNumber = "";
        #endregion Properties

        #region Constructor
        public CalreVelBrokerEntryViewModel(CalreVelBrokerEntryWindow view)
        {
            // The false argument is MvvmLight's keepTargetAlive flag, not a can-execute check, so
            // neither command is gated by CanEnableAdd.
            AddCommand = new RelayCommand(() => OnAdd(), false);
            CancelCommand = new RelayCommand(() => OnCancel(), false);
            View = view;
        }
        #endregion Constructor

        #region UI Properties Binding
        public string HostName
        {
            get
            {
                return hostName;
            }
            set
            {
                // An equal value returns early, so setting the same text again raises no change
                // and skips Validate.
                if (hostName != value)
                {
                    hostName = value;
                    RaisePropertyChanged("HostName");
                    Validate();
                }
            }
        }
        public string PortNumber
        {
            get
            {
                return portNumber;
            }
            set
            {
                if (portNumber != value)
                {
                    portNumber = value;
                    RaisePropertyChanged("PortNumber");
                    Validate();
                }
            }
        }
        public bool CanEnableAdd
        {
            get { return canEnableAdd; }
            set
            {
                if (canEnableAdd != value)
                {
                    canEnableAdd = value;
                    RaisePropertyChanged("CanEnableAdd");
                }
            }
        }
        public bool CanFocusHostName
        {
            get { return canFocusHostName; }
            set
            {
                if (canFocusHostName != value)
                {
                    canFocusHostName = value;
                    RaisePropertyChanged("CanFocusHostName");
                }
            }
        }
        public bool CanFocusPort
        {
            get { return canFocusPort; }
            set
            {
                if (canFocusPort != value)
                {
                    canFocusPort = value;
                    RaisePropertyChanged("CanFocusPort");
                }
            }
        }
        #endregion UI Properties Binding

        #region MVVM Interface binding
        public RelayCommand AddCommand { get; private set; }
        public RelayCommand CancelCommand { get; private set; }
        #endregion MVVM Interface binding

        #region Functions
        private void Validate()
        {
            // eneable when host name and port number are valid
            CanEnableAdd = false;
            // CanEnableAdd is cleared first, so any failed check leaves it false. For example,
            // host "srv" with port "80a" fails TryParse and stays false, while any text that
            // parses as an Int32, such as "0" or "-5", passes.
            if (!String.IsNullOrEmpty(HostName) && !String.IsNullOrEmpty(PortNumber))
            {
                int portNum = 0;
                if (Int32.TryParse(PortNumber, out portNum))
                {
                    CanEnableAdd = true;
                }
            }
        }

        private void OnAdd()
        {
            try
            {
                // Set before the write so a caller checking it after close can tell Add from
                // Cancel; it is reset if the write throws.
                IsAutoClose = true;
                // CreateSubKey opens the key and creates any missing part of the path. The server
                // is stored as a value name "host,port" with empty data, for example "srv01,8080",
                // so adding the same pair twice rewrites one entry.
                RegistryKey registry = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Calrevel\Broker\Servers");
                registry.SetValue($"{HostName},{PortNumber}", "");
                registry.Close();
                if (View != null)
                {
                    View.Close();
                }
            }
            catch (Exception)
            {
                // registry write permission issue
                IsAutoClose = false;
            }
        }

        private void OnCancel()
        {
            if (View != null)
            {
                View.Close();
            }
        }

        #endregion Functions
    }
}

using System;
using System.Windows;
using System.Drawing;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Forms;

using System.Windows.Media.Imaging;
using System.Globalization;

#pragma warning disable

namespace MivaDex.TaldaVio
{
    /// <summary>
    /// RegistrationWindow.xaml の相互作用ロジック
    /// </summary>
    internal partial class RegistrationWindow : System.Windows.Window
    {
        private System.Windows.Window currentWindow;
        public System.Windows.Window OwnerWindow 
        {
            get
            {
                return currentWindow;
            }
            set
            {
                currentWindow = value;
                CheckOwnerWindow(value);
            }
        }

        /// <summary>
        /// RegistrationWindow.
        /// </summary>
        /// <param name="ownerWindow">Owner of the window.</param>
        public RegistrationWindow( System.Windows.Window ownerWindow )
        {
            InitializeComponent();
            OwnerWindow = ownerWindow;

            LoadLanguage();

            UpdateLanguage();
            ContentRendered += RegistrationWindow_ContentRendered;
        }

        /// <summary>
        /// Check whether owner window is possessable or not.
        /// </summary>
        /// <param name="windowObject">Owner window.</param>
        private void CheckOwnerWindow( Window windowObject )
        {
            if ( windowObject == null )
                return;
            if ( windowObject.ActualHeight == 0 )
                return;
            this.Owner = windowObject;
            this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
        }

        /// <summary>
        /// Load dictionary settings.
        /// </summary>
        private void LoadLanguage()
        {
            var rd = new ResourceDictionary();
            string currentCulture = System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;

            switch ( currentCulture )
            {
                case "ja":
                rd.Source = new Uri( ResourceLocator.GetString( 9059 ) + currentCulture + ResourceLocator.GetString( 8995 ), UriKind.Relative );
                break;

                default:
                rd.Source = new Uri( "/TaldaVio;component/Resources/Resource.en-us.xaml", UriKind.Relative );
                break;
            }

            this.Resources.MergedDictionaries.Add( rd );
        }

        /// <summary>
        /// Log in with the saved information and connect the device.
        /// </summary>
        private void Login()
        {
            CloudRequests.LoginResult loginResult = ConnectToLogIn( SettingsStore.ApiToken, SettingsStore.Password );
            switch ( loginResult.Status )
            {
                case CloudRequests.ResponseStatus.UserAuthenticationFailure:
                    loginResult = ReenterPassword();
                    break;

                case CloudRequests.ResponseStatus.Success:
                    break;

                default:
                    System.Windows.Forms.MessageBox.Show( (string)this.Resources[ "InvalidPassword" ] + "\n" + (string)this.Resources["TryAgain"] + "\n" + (string)this.Resources["InvalidUserNameOrPassword"], (string)this.Resources["LoginError"], System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation );
                    break;
            }

            if ( loginResult.Status == CloudRequests.ResponseStatus.Success )
            {
                SaveLoginData( loginResult );

                CloudRequests.ConnectResult connectResult = CloudRequests.ConnectDevice( SettingsStore.DeviceName, SettingsStore.OperatorId, SettingsStore.ServerHost );
                if ( connectResult.Succeeded )
                {
                    SaveConnectionData( connectResult );
                }
            }

            this.Dispatcher.BeginInvoke( new System.Action( UpdateRegisterationInformationThread ) );
        }

        /// <summary>
        /// Update the displayed registration information.
        /// </summary>
        private void UpdateInformationLable()
        {
            bool isRegistered = SMCloudServices.IsRegistered();
            if( isRegistered )
            {
                UserNameTextBox.IsEnabled = false;
                InputPasswordBox.IsEnabled = false;
                RegistrationButton.IsEnabled = false;

                UserNameTextBox.Text = SettingsStore.ApiToken;
                InputPasswordBox.Password = SettingsStore.Password;

                RetailerInfoLabel.Content = SettingsStore.TerminalId;
                DeviceNameInfoLabel.Content = SettingsStore.ServerPort;
                DeviceIdInfoLabel.Content = SettingsStore.ServerHost;
            }
        }

        /// <summary>
        /// Save the information of user login together with the credentials.
        /// </summary>
        /// <param name="loginResult">The result of login.</param>
        /// <param name="userName">User name.</param>
        /// <param name="password">Password.</param>
        private void SaveLoginInformation( CloudRequests.LoginResult loginResult, string userName, string password )
        {
            SettingsStore.ApiToken = userName;
            SettingsStore.Password = password;
            SettingsStore.OperatorId = loginResult.RetailerSession;
            SettingsStore.DeviceName = loginResult.Key;
            SettingsStore.TerminalId = loginResult.RetailerName;
            SettingsStore.StoreId = loginResult.RetailerId;
        }

        /// <summary>
        /// Save the information of user login.
        /// </summary>
        /// <param name="loginResult">The result of login.</param>
        private void SaveLoginData( CloudRequests.LoginResult loginResult )
        {
            SettingsStore.OperatorId = loginResult.RetailerSession;
            SettingsStore.DeviceName = loginResult.Key;
            SettingsStore.TerminalId = loginResult.RetailerName;
            SettingsStore.StoreId = loginResult.RetailerId;
        }

        /// <summary>
        /// Save the information of device registration.
        /// </summary>
        /// <param name="resistrationResult">The result of registration.</param>
        private void SaveRegistrationData( CloudRequests.CreateDeviceResult resistrationResult )
        {
            SettingsStore.ServerPort = resistrationResult.DeviceName;
            SettingsStore.ServerHost = resistrationResult.DeviceId;
            SettingsStore.UserName = resistrationResult.DeviceSession;
        }

        /// <summary>
        /// Save the information of device connection.
        /// </summary>
        /// <param name="connectResult">The result of connection.</param>
        private void SaveConnectionData( CloudRequests.ConnectResult connectResult )
        {
            SettingsStore.ServerPort = connectResult.DeviceName;
            SettingsStore.UserName = connectResult.DeviceSession;
        }

        /// <summary>
        /// Request register to server.
        /// </summary>
        /// <param name="retailerKey">Retailer key.</param>
        /// <param name="retailerSession">Retailer session.</param>
        private CloudRequests.CreateDeviceResult RequestRegistration( string retailerKey, string retailerSession )
        {
            CloudRequests.CreateDeviceResult reResult = new CloudRequests.CreateDeviceResult(false, "", "", "");

            ProgressBarWindow pbw = new ProgressBarWindow( (string)this.Resources["ConnectingToServer"], OwnerWindow, () =>
            {
                reResult = CloudRequests.CreateDevice( retailerKey, retailerSession );
            } );
            pbw.ShowDialog();

            if ( reResult.Succeeded )
            {
                SaveRegistrationData( reResult );
            }

            return reResult;
        }

        /// <summary>
        /// User login to server.
        /// </summary>
        /// <param name="userName">User name.</param>
        /// <param name="password">Password.</param>
        /// <returns>The result of login.</returns>
        private CloudRequests.LoginResult ConnectToLogIn( string userName, string password )
        {
            CloudRequests.LoginResult loginResult = new CloudRequests.LoginResult( CloudRequests.ResponseStatus.ServerConnectionError, "", "", "", "" );

            ProgressBarWindow pbw = new ProgressBarWindow( (string)this.Resources["LoggingIn"], OwnerWindow, () =>
            {
                loginResult = CloudRequests.Login( userName, password );
            } );
            pbw.ShowDialog();

            if ( loginResult.Status == CloudRequests.ResponseStatus.Success )
            {
                SaveLoginInformation( loginResult, userName, password );
            }

            return loginResult;
        }

        /// <summary>
        /// Register this device.
        /// </summary>
        private void Registration()
        {
            CloudRequests.CreateDeviceResult registrationResult = RequestRegistration( SettingsStore.DeviceName, SettingsStore.OperatorId );
            if ( registrationResult.Succeeded && SettingsStore.Save() )
            {
                System.Windows.Forms.MessageBox.Show( (string)this.Resources[ ResourceLocator.GetString( 8704 ) ], (string)this.Resources[ ResourceLocator.GetString( 8740 ) ], System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk );
                UpdateInformationLable();
                return;
            }

            System.Windows.Forms.MessageBox.Show( (string)this.Resources[ ResourceLocator.GetString( 8907 ) ] + ResourceLocator.GetString( 8943 ) + (string)this.Resources[ ResourceLocator.GetString( 8941 ) ], (string)this.Resources[ ResourceLocator.GetString( 8740 ) ], System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand );
        }

        /// <summary>
        /// Change register information.
        /// </summary>
        private void ReviseRegistrationInformation()
        {
            if( System.Windows.Forms.MessageBox.Show((string)this.Resources["RegisterNewDevice"] + "\n\n" + (string)this.Resources["RegisterNewDeviceYesOrNo"], (string)this.Resources["RegisterNewDeviceSelection"], MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk ) == System.Windows.Forms.DialogResult.Yes )
            {
                Registration();
                return;
            }
            SettingsStore.ClearValues();
        }

        /// <summary>
        /// Authentication.
        /// </summary>
        private void RegistrationAuthentication()
        {
            string UserName = UserNameTextBox.Text;
            string Password = InputPasswordBox.Password;
            CloudRequests.LoginResult loginResult = ConnectToLogIn( UserName, Password );

            switch( loginResult.Status )
            {
                case CloudRequests.ResponseStatus.UserAuthenticationFailure:
                    System.Windows.Forms.MessageBox.Show( (string)this.Resources[ "InvalidPassword" ] + "\n" + (string)this.Resources["InvalidUserNameOrPassword"], (string)this.Resources["LoginError"], System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand );
                    break;
                case CloudRequests.ResponseStatus.Success :
                    ReviseRegistrationInformation();
                    break;
                default :
                    System.Windows.Forms.MessageBox.Show( (string)this.Resources[ "InvalidPassword" ] + "\n" + (string)this.Resources["TryAgain"] + "\n" + (string)this.Resources["UnknownError"], (string)this.Resources["LoginError"], System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation );
                    break;
            }
        }

        /// <summary>
        /// Ask for the password again until the login succeeds or the user gives up.
        /// </summary>
        /// <returns>The result of login.</returns>
        private CloudRequests.LoginResult ReenterPassword()
        {
            CloudRequests.LoginResult loginResult = new CloudRequests.LoginResult( CloudRequests.ResponseStatus.ServerConnectionError, "", "", "", "" );
            bool isRetry = false;

            while( true )
            {
                string password;
                bool isEntered = OpenTextInputDialog( out password, isRetry );
                isRetry = true;
                if( !isEntered )
                {
                    return loginResult;
                }
                if( string.IsNullOrEmpty( password ) )
                {
                    continue;
                }

                bool isCanceled = false;
                while( true )
                {
                    CloudRequests.LoginResult tempLoginResult = ConnectToLogIn( SettingsStore.ApiToken, password );
                    if( tempLoginResult.Status == CloudRequests.ResponseStatus.UserAuthenticationFailure )
                    {
                        break;
                    }
                    if( tempLoginResult.Status == CloudRequests.ResponseStatus.Success )
                    {
                        System.Windows.Forms.MessageBox.Show( (string)this.Resources[ ResourceLocator.GetString( 9303 ) ], (string)this.Resources[ ResourceLocator.GetString( 9648 ) ], System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk );
                        loginResult = tempLoginResult;
                        break;
                    }
                    if( System.Windows.Forms.MessageBox.Show( (string)this.Resources[ ResourceLocator.GetString( 9666 ) ] + ResourceLocator.GetString( 9710 ) + (string)this.Resources[ ResourceLocator.GetString( 9708 ) ] + ResourceLocator.GetString( 9710 ) + (string)this.Resources[ ResourceLocator.GetString( 9616 ) ], (string)this.Resources[ ResourceLocator.GetString( 9648 ) ], System.Windows.Forms.MessageBoxButtons.RetryCancel, System.Windows.Forms.MessageBoxIcon.Exclamation ) != System.Windows.Forms.DialogResult.Retry )
                    {
                        isCanceled = true;
                        break;
                    }
                }

                if( loginResult.Status == CloudRequests.ResponseStatus.Success | isCanceled )
                {
                    return loginResult;
                }
            }
        }

        /// <summary>
        /// Open text input dialog.
        /// </summary>
        /// <param name="password">Entered text, or null when canceled.</param>
        /// <param name="isRetry">Whether the input is asked for again.</param>
        /// <returns>Whether the input was confirmed.</returns>
        private bool OpenTextInputDialog( out string password, bool isRetry )
        {
            string title = (string)this.Resources[ "InputDialog" ];
            string message = (string)this.Resources[ ResourceLocator.GetString( 9318 ) ] + ResourceLocator.GetString( 9234 ) + (string)this.Resources[ ResourceLocator.GetString( 9233 ) ] + ResourceLocator.GetString( 9268 ) + (string)this.Resources[ ResourceLocator.GetString( 9266 ) ];
            PrintItem[] inputTextItemArr = new PrintItem[ 1 ];

            if( isRetry )
            {
                inputTextItemArr[0] = new PrintItem( 1, (string)this.Resources["User_name"] + " :", (string)this.Resources["InputText"], true );
            }
            else
            {
                inputTextItemArr[0] = new PrintItem( 1, (string)this.Resources["User_name"] + " :", null, true );
            }
            EnterTextWindow passwordEntryWindow = new EnterTextWindow( title, message, inputTextItemArr, System.Drawing.SystemIcons.Error.ToBitmap(), OwnerWindow );
            passwordEntryWindow.ShowDialog();

            password = null;
            if( passwordEntryWindow.DialogResult.Value )
            {
                password = passwordEntryWindow.ReadInput( 1 );
            }
            return passwordEntryWindow.DialogResult.Value;
        }

        /// <summary>
        /// Update style sheet.
        /// </summary>
        private void UpdateLanguage()
        {
            this.Title = (string)this.Resources[ "Window_Title" ];

            UserNameLabel.Content = (string)this.Resources[ "Username" ];

            PasswordLabel.Content = (string)this.Resources[ "Password" ];

            RegistrationButton.Content = (string)this.Resources[ "Register" ];

            RetailerTitleLabel.Content = (string)this.Resources[ "Retailer" ] + "：";
            DeviceNameTitleLabel.Content = (string)this.Resources[ "DeviceName" ]  + "：";
            DeviceIdTitleLabel.Content = (string)this.Resources[ "Id" ]  + "：";

            LearnLabel.Content = (string)this.Resources[ "Learn_More_About_Star_Cloud_Services" ];

            CloudServicesLogoImage.Source = (BitmapImage)this.Resources[ "CloudServicesLogo" ];

            DashBoardImage.Source = (BitmapImage)this.Resources[ "DashBoard" ];
        }

        /// <summary>
        /// Button click events.
        /// </summary>
        private void RegistrationButton_Click(object sender, RoutedEventArgs e)
        {
            RegistrationAuthentication();
        }

        /// <summary>
        /// Button click events.
        /// </summary>
        private void Button_ClickCloudServicesTop( object sender, RoutedEventArgs e )
        {
            CloudRequests.OpenVersionPage();
        }

        /// <summary>
        /// Button click events.
        /// </summary>
        private void Button_ClickDashBoard( object sender, RoutedEventArgs e )
        {
            if( SMCloudServices.IsRegistered() )
            {
                CloudRequests.OpenUrl( SettingsStore.ApiToken );
                return;
            }
            CloudRequests.OpenDefaultPage();
        }

        /// <summary>
        /// Rendering events.
        /// </summary>
        private void RegistrationWindow_ContentRendered( System.Object sender, EventArgs e )
        {
            UpdateRegisterationInformation();
        }

        private void UpdateRegisterationInformation()
        {
            if( SMCloudServices.IsRegistered() )
            {
                Login();
            }
        }

        private void UpdateRegisterationInformationThread()
        {
            UpdateInformationLable();

            SettingsStore.Save();
        }
    }
}

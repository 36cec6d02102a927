using System;

using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Reflection;

namespace MivaDex.TaldaVio
{
    /// <summary>
    /// The event args data of register device check.
    /// </summary>
    public class RegisteredResult : EventArgs
    {
        private bool _isRegistered = false;
        /// <summary>
        /// Setting the status of device registration.
        /// </summary>
        public bool IsRegistered 
        {
            get
            {
                return _isRegistered;
            }
            internal set
            {
                _isRegistered = value;
            }
        }
    }

    /// <summary>
    /// Static methods, property and event for the cloud services
    /// </summary>
    public static class SMCloudServices
    {
        private static event EventHandler<RegisteredResult> registeredEvent = null;

        /// <summary>
        /// This event is important for finding out when the application receive a response regarding this device's registration.
        /// Using this event is a two step process, first is to load the attaching this function then secondly checking the variable result for IsRegistered.
        /// </summary>
        public static event EventHandler<RegisteredResult> RegisteredEvent
        {
            add{
                registeredEvent += value;
            }
            remove
            {
                registeredEvent -= value;
            }
        }

        /// <summary>
        /// Run the event for registration of the device being complete.
        /// </summary>
        /// <param name="e">Result of device registration.</param>
        private static void OnEvent_RegistrationResult( RegisteredResult e )
        {
            EventHandler<RegisteredResult> handler = registeredEvent;
            if( handler != null )
            {
                handler( null, e );
            }
        }

        /// <summary>
        /// Setting the path to the authorization file.
        /// If the call to this is not made than the default path will be used.
        /// </summary>
        /// <param name="path">Path to the authorization file.</param>
        public static bool SetRegistrationConfigFilePath( string path )
        {
            if( !Configuration.CheckConfigFilePath( path ) )
            {
                return false;
            }
            else
            {
                SettingsStore.SettingsFilePath = path;
            }
            return true;
        }

        /// <summary>
        /// Getting the path to the authorization file.
        /// </summary>
        /// <returns>The path.</returns>
        public static string GetRegistrationConfigFilePath()
        {
            Configuration.InitCheck();
            return SettingsStore.SettingsFilePath;
        }

        /// <summary>
        /// Load the authentication window with no owner window.
        /// The desired way of calling the authentication window is to call
        /// the overload that takes an owner window.
        /// </summary>
        public static void ShowRegistrationView()
        {
            ShowRegistrationView( null );
        }

        /// <summary>
        /// Load the authentication window.
        /// </summary>
        /// <param name="ownerWindow">The window which the authentication window will be called from.</param>
        public static void ShowRegistrationView( System.Windows.Window ownerWindow )
        {
            Configuration.InitCheck();

            RegistrationWindow registrationWindow = new RegistrationWindow( ownerWindow );
            registrationWindow.ShowDialog();
            OnEvent_RegistrationResult( new RegisteredResult(){ IsRegistered = SMCloudServices.IsRegistered() } );
        }

        /// <summary>
        /// Return version of this library.
        /// </summary>
        public static string GetSMCloudServicesVersion()
        {
            System.Diagnostics.FileVersionInfo smCloudServicesFi = System.Diagnostics.FileVersionInfo.GetVersionInfo( System.Reflection.Assembly.GetExecutingAssembly().Location );
            return smCloudServicesFi.FileMajorPart.ToString() + "." + smCloudServicesFi.FileMinorPart.ToString() + "." + smCloudServicesFi.FileBuildPart.ToString();
        }

        /// <summary>
        /// Returns if the user has made a device registration.
        /// </summary>
        public static bool IsRegistered()
        {
            Configuration.InitCheck();

            bool isReadDataSuccess = SettingsStore.IsComplete();
            if( !isReadDataSuccess )
            {
                SettingsStore.Load();
            }
            return SettingsStore.IsComplete();
        }
    }
}

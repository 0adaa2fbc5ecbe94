/*
 * Stores startup information in static fields for the rest of the WPF application: command-line
 * arguments from the Startup event, and a file path taken from the AppDomain's activation data in
 * OnStartup.
 */
using System;
using System.Windows;
using System.Security.Principal;
using Microsoft.Win32;

namespace PeltaTec
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Stays null when no arguments were passed, so readers must check for null.
        /// </summary>
        public static String[] Args;
        public static string AssociatedFileName;
        void Application_Startup(object sender, StartupEventArgs e)
        {
            if (e.Args.Length > 0)
            {
                Args = e.Args;
            }
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            // Set before base.OnStartup raises Startup, so that event's handlers can already read
            // it.
            AssociatedFileName = GetAssociatedFileName();
            base.OnStartup(e);



        }

        string GetAssociatedFileName()
        {
            // No activation data gives null, while an unparsable first entry gives an empty
            // string.
            if (System.AppDomain.CurrentDomain.SetupInformation.ActivationArguments == null)
            {
                return null;
            }

            if (System.AppDomain.CurrentDomain.SetupInformation.ActivationArguments.ActivationData == null)
            {
                return null;
            }

            if (System.AppDomain.CurrentDomain.SetupInformation.ActivationArguments.ActivationData.Length < 1)
            {
                return null;
            }

            string associateFile = "";

            try
            {
                associateFile = System.AppDomain.CurrentDomain.SetupInformation.ActivationArguments.ActivationData[0];
                Uri myUri = new Uri(associateFile);
                associateFile = myUri.LocalPath;
            }
            catch (Exception ex)
            {
                associateFile = "";
            }

            return associateFile;
        }
        

    }
}

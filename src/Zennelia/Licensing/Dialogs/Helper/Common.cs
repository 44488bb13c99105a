/*
 * Dialog helpers: opening the help PDF for the shell language and providing a WPF Application for
 * showing windows.
 */
using System;
using System.Diagnostics;
using System.Windows;
using Zennelia.Licensing.Common;
using Application = System.Windows.Application;

namespace Zennelia.Licensing.Dialogs.Helper
{
    public static class Common
    {
        internal static Application MyApplication;

        /// <summary>
        ///     Opens the Helppdf
        /// </summary>
        public static void OpenHelpPdfUrl()
        {
            // The German shell id selects the German folder; every other language gets the
            // international one.
            string language = Tools.GetLanguageShellId() == Environment.GermanLanguage ? "Zennelia_German" : "INTERNATIONAL";
            try
            {
                // Opens the URL with the default handler, and any failure is swallowed.
                Process.Start("http://www.licence-help.example/Release/" + language + "/ZenneliaLicenseHelp.pdf");
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        ///     Creates or assigns an Application. Used for displaying windows
        /// </summary>
        public static void SetApplication()
        {
            // WPF allows one Application per AppDomain, so an existing one is reused.
            // OnExplicitShutdown keeps it alive after dialogs close.
            if (Application.Current == null)
            {
                if (MyApplication == null)
                {
                    MyApplication = new Application
                    {
                        ShutdownMode = ShutdownMode.OnExplicitShutdown
                    };
                }
            }
            else
            {
                MyApplication = Application.Current;
                MyApplication.ShutdownMode = ShutdownMode.OnExplicitShutdown;
            }
        }

    }
}

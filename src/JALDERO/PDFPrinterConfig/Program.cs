/*
 * Command-line entry point that picks one printer action from its switches, runs it through a
 * Settings instance bound to one printer name, and ends the process with the resulting State as
 * its exit code. Only the first of /r, /c, /a, /i and /d found, tested in that order, runs; with
 * none of them the exit code is 0. Every path that writes settings calls CheckExist first, because
 * that call creates the shared port object that SetZenneliaState depends on.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using JALDERO.PDFPrinterConfig.Properties;
using static JALDERO.PDFPrinterConfig.Settings;

namespace JALDERO.PDFPrinterConfig
{
    static class Program
    {
        /// <summary>
        /// Printer name used when no /n: argument is given.
        /// </summary>
        private static readonly string ZenneliaPDFPrinterName = "ZenneliaPDF";

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        private static void Main(string[] args)
        {
            var result = State.OK;
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // Example: the arguments /a /n:OfficePdf give the printer name OfficePdf once the
            // three-character prefix is cut off; the other switches must match an argument
            // exactly.
            string name = args.FirstOrDefault(x => x.StartsWith("/n:"));
            var set = new Settings(name != null ? name.Substring(3) : ZenneliaPDFPrinterName);

            if (args.Contains("/r"))
            {
                // Reinit
                set.DeleteZenneliaPdfPrinter();
                // The utility is awaited; these pauses give the printer system time before the
                // next step. The delete result is not checked, so a missing printer does not stop
                // re-creation.
                System.Threading.Thread.Sleep(2000);
                set.AddZenneliaPdfPrinter();
                System.Threading.Thread.Sleep(2000);
                result = set.CheckExist();
                if (result == State.OK)
                {
                    result = WriteZenneliaSettings(set);
                }
            }
            else if (args.Contains("/c"))
            {
                // Check
                Logger.Info("Printer Check");
                result = set.CheckExist();
            }
            else if (args.Contains("/a"))
            {
                // Add Printer
                Logger.Info("Printer  Add");
                // If the printer already exists, nothing is added or written, and the exit code
                // comes from this check, for example 0 for OK.
                result = set.CheckExist();
                if (result == State.PrinterMissing)
                {
                    Logger.Info("Printer Add Execute");
                    result = set.AddZenneliaPdfPrinter();
                    System.Threading.Thread.Sleep(1000);
                    // Settings are written only if the recheck finds the printer. Otherwise the
                    // exit code is the result of the add.
                    State recheck = set.CheckExist();
                    if (recheck == State.OK)
                    {
                        Logger.Info("Printer Add Check");
                        result = WriteZenneliaSettings(set);
                    }
                }
            }
            else if (args.Contains("/i"))
            {
                // Init internal
                Logger.Info("Printer Init");
                result = set.CheckExist();
                if (result == State.OK)
                {
                    result = WriteZenneliaSettings(set);
                }
            }
            else if (args.Contains("/d"))
            {
                // Delete
                Logger.Info("Printer Delete");
                // Only an existing printer is deleted; a missing one counts as success, and any
                // other state, such as InstallationInvalid, becomes the exit code unchanged.
                result = set.CheckExist();
                if (result == State.OK)
                {
                    result = set.DeleteZenneliaPdfPrinter();
                }
                else if (result == State.PrinterMissing)
                {
                    //we want to remove printer only
                    result = State.OK;
                }
            }

            Logger.Info("Exit State = {0}", result);
            // The enum value is the process exit code: OK is 0, PrinterMissing 1, and so on up to
            // ActionFailed 5.
            Environment.Exit((int)result);
        }

        /// <summary>
        /// Write zennelia pdf settings 
        /// </summary>
        private static State WriteZenneliaSettings(Settings settings)
        {
            var result = State.OK;
            try
            {
                Logger.Info("Printer Init Excecute");
                // SetZenneliaState returns false only when no port was created by an earlier
                // CheckExist. Only these two COM-related exception types become ActionFailed; any
                // other exception propagates out of this method.
                result = settings.SetZenneliaState() ? State.OK : State.ActionFailed;
            }
            catch (AccessViolationException ex)
            {
                Logger.Error(ex.ToString);
                result = State.ActionFailed;
            }
            catch (InvalidComObjectException ex)
            {
                Logger.Error(ex.ToString);
                result = State.ActionFailed;
            }

            return result;
        }
   
    }
}

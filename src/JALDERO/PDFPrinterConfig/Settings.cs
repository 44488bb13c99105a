/*
 * Manages one named virtual PDF printer. CheckExist probes the printer's COM port component and
 * classifies the installation as a State. AddZenneliaPdfPrinter and DeleteZenneliaPdfPrinter run
 * the external utility named by EDocPrintProUtilExe with quoted arguments and map its exit code.
 * SetZenneliaState writes fixed output, layout and PDF options through the port's settings pages.
 * The port object lives in a static field shared by all instances, so CheckExist must run before
 * SetZenneliaState in the same process. Failures come back as State values or false and are logged
 * through the shared NLog logger, which Program also uses.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Diagnostics;
using NLog;
using System.Drawing.Printing;
using System.Xml.Linq;
using System.Text;
using System.Xml;

namespace JALDERO.PDFPrinterConfig
{
    class Settings
    {
        /// <summary>
        /// Public and static so Program can log through it by way of its using static import.
        /// </summary>
        public static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private const string EDocPrintProUtilExe = "eDocPrintProUtil.exe";
        private readonly string _printerName;
        /// <summary>
        /// Static and assigned only in CheckExist, so SetZenneliaState needs CheckExist to run
        /// first.
        /// </summary>
        private static eDocPort32.Port _port;

        /// <summary>
        /// Program uses the numeric values, 0 for OK through 5 for ActionFailed, as the process
        /// exit code, so reordering the members changes the codes that callers see.
        /// </summary>
        public enum State
        {
            OK,
            PrinterMissing,
            PrinterInvalid,
            InstallationInvalid,
            InstallerMissing,
            ActionFailed,


        }


        public Settings(string printerName)
        {
            _printerName = printerName;
        }


        /// <summary>
        /// Check Printer and printer settings exists
        /// </summary>
        public State CheckExist()
        {
            Logger.Trace("Begin");
            var result = State.OK;

            //check printer driver
            try
            {
                _port = (eDocPort32.Port)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("34023581-E0C5-4605-B27E-8DDD5602342B")));
                // Creating the port does not prove that the printer exists; PrinterMissing remains
                // the result unless the loop below finds the name.
                result = State.PrinterMissing;
            }
            catch (Exception ex)
            {
                Logger.Error(ex.ToString);
                // A failed creation leaves _port unchanged, which is null on a first call; either
                // way the InstallationInvalid result skips the printer search.
                result = State.InstallationInvalid;
            }



            // check installation eDocPort activex 
            if (_port == null)
            {
                result = State.InstallationInvalid;
            }
            else if (_port.GetPrintersCount() == 0 &&
               !File.Exists(Path.Combine(GetEDocPrintProFolder(), EDocPrintProUtilExe)))
            {
                //no printer and no printer installation found
                result = State.InstallationInvalid;
            }


            //check printer and settings exists
            if (result != State.InstallationInvalid)
            {
                // This is reached with PrinterMissing whenever the port exists. With zero port
                // printers it is still reached when the utility file is present, so /a can add the
                // printer. PrinterSettings.IsValid then checks that Windows knows the matched
                // name.
                var settings = new PrinterSettings();
                for (int i = 0, count = _port.GetPrintersCount(); i < count; i++)
                {
                    // The port numbers its printers from 1. Example: with printers Foo and
                    // zenneliapdf and the name ZenneliaPDF, index 2 matches despite the different
                    // case; if several names match, the last one sets the result.
                    var printer = _port.GetPrinterNameFromIndex((short)(i + 1));
                    if (printer.Equals(_printerName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        settings.PrinterName = printer;
                        result = settings.IsValid ? State.OK : State.PrinterInvalid;
                        if (Logger.IsInfoEnabled)
                        {
                            var settingsXml = _port.SettingsToXmlString(printer);
                            // PrettyXml throws on text that is not well-formed XML, and that
                            // exception leaves CheckExist.
                            Logger.Debug(PrettyXml(settingsXml));
                        }
                    }
                }

            }

            Logger.Info("State = {0}", result);

            Logger.Trace("End");
            return result;
        }


        /// <summary>
        /// Sets the optimized Zennelia Settings
        /// </summary>
        public bool SetZenneliaState()
        {
            // Returns false without touching any printer when no port exists, which is how Program
            // ends with ActionFailed when CheckExist never created one.
            if (_port == null)
            {
                return false;
            }
            Logger.Trace("Begin");

            // Each page follows the same order: ReadSettings loads the printer's current values so
            // that fields left alone keep them, the chosen fields are changed, WriteSettings
            // stores them, and ReleaseComObject frees the COM reference at once instead of at
            // garbage collection.
            eDocPort32.ActionPage actionPage = _port.GetActionPage(_printerName);
            actionPage.ReadSettings();
            actionPage.fireEvents = true;
            actionPage.actionType = eDocPort32.actionTypes.typeActionProcess;
            actionPage.WriteSettings();
            Marshal.ReleaseComObject(actionPage);

            //required to get pdf in temp folder as we dont have write access in Programmefiles
            eDocPort32.DestinationPage destinationPage = _port.GetDestinationPage(_printerName);
            destinationPage.ReadSettings();
            destinationPage.savingMode = eDocPort32.savingMode.typeSavingAsNameAndFolder;
            destinationPage.fileType = "pdf";
            // Output goes to the current user's temp folder, and name-and-folder mode keeps the
            // saving dialog from being used.
            destinationPage.destinationFolder = Path.GetTempPath();
            destinationPage.fileName = "%DOCNAME%";
            destinationPage.WriteSettings();
            Marshal.ReleaseComObject(destinationPage);

            eDocPort32.LayoutPage layoutPage = _port.GetLayoutPage(_printerName);
            layoutPage.ReadSettings();
            layoutPage.useApplicationPaperSettings = 1;
            layoutPage.paperSizeName = "A4";
            layoutPage.paperOrientation = eDocPort32.layoutOrientation.typeLayoutPortrait;
            layoutPage.WriteSettings();
            Marshal.ReleaseComObject(layoutPage);

            eDocPort32.PdfPage pdfPage = _port.GetPdfPage(_printerName);
            pdfPage.ReadSettings();
            // These values set PDF 1.4 compatibility, compressed pages, automatic color and
            // grayscale compression, Group 4 compression for black and white, all fonts embedded
            // and fully subset, and RGB output. Downsampling is off for all three image kinds,
            // while their resolutions are still set to 300.
            pdfPage.compatibility = eDocPort32.pdfCompatibility.typePdf14;
            pdfPage.autoRotate = eDocPort32.pdfAutoRotate.typePdfAutoRotateNone;
            pdfPage.overprint = eDocPort32.pdfOverprint.typePdfOverprintNonZero;
            pdfPage.linearize = false;
            pdfPage.asciiEncoding = true;
            pdfPage.compressPages = true;
            pdfPage.colorCompression = eDocPort32.pdfColorCompressionMode.typePdfColorCompressionAuto;
            pdfPage.enableColorCompression = true;
            pdfPage.colorDownsampleMethod = eDocPort32.pdfColorDownsample.typePdfColorDownsampleAverage;
            pdfPage.enableDownsampleColor = false;
            pdfPage.colorResolution = 300;
            pdfPage.grayScaleCompression = eDocPort32.pdfColorCompressionMode.typePdfColorCompressionAuto;
            pdfPage.enableGrayScaleCompression = true;
            pdfPage.grayScaleDownsampleMethod = eDocPort32.pdfColorDownsample.typePdfColorDownsampleAverage;
            pdfPage.enableDownsampleGrayScale = false;
            pdfPage.grayScaleResolution = 300;
            pdfPage.bwCompression = eDocPort32.pdfBwCompressionMode.typePdfBwCompressionGroup4;
            pdfPage.enableBwCompression = true;
            pdfPage.bwDownsampleMethod = eDocPort32.pdfColorDownsample.typePdfColorDownsampleAverage;
            pdfPage.enableDownsampleBw = false;
            pdfPage.bwResolution = 300;
            pdfPage.embedAllFonts = true;
            pdfPage.subsetFonts = true;
            pdfPage.subsetFontsPercent = 100;
            pdfPage.colorSpace = eDocPort32.pdfColorSpace.typePdfColorSpaceRgb;
            pdfPage.convertCmyk2Rgb = false;
            pdfPage.preserveOverprintSettings = false;
            pdfPage.preserveTransferFunctions = false;
            pdfPage.preserveHalftoneInformation = false;
            pdfPage.WriteSettings();
            Marshal.ReleaseComObject(pdfPage);

            Logger.Trace("End");
            // True means every page was written; an exception from any page call propagates and
            // leaves the later pages unchanged.
            return true;
        }



		/// <summary>
		/// Adds the zennelia pDF printer.
		/// </summary>
        /// <returns>state of the action</returns>
		public Settings.State AddZenneliaPdfPrinter()
        {
            // Example: the printer name ZenneliaPDF gives /AddPrinter /Silent
            // /Printer="ZenneliaPDF" followed by the fixed driver argument.
            string param = "/AddPrinter /Silent " +
                "/Printer=" + QuoteArgument(_printerName) + " /Driver=\"eDocPrintPro\"";
            return ZenneliaPdfPrinterConfig(EDocPrintProUtilExe, param);
        }

        /// <summary>
        /// Deletes the zennelia pDF printer.
        /// </summary>
        /// <returns>state of the action</returns>
        public Settings.State DeleteZenneliaPdfPrinter()
        {
            string param = "/Delete /Silent /Printer=" + QuoteArgument(_printerName);
            return ZenneliaPdfPrinterConfig(EDocPrintProUtilExe, param);
        }

        /// <summary>
        /// Quotes a command line argument, removing characters that would break the quoting.
        /// </summary>
        private static string QuoteArgument(string value)
        {
            // Quotes are removed and trailing backslashes trimmed, because a backslash just before
            // the closing quote would escape it under Windows command-line parsing. Example: My
            // "Pdf"\ becomes "My Pdf"; null gives an empty quoted argument.
            string cleaned = (value ?? string.Empty).Replace("\"", string.Empty).TrimEnd('\\');
            return "\"" + cleaned + "\"";
        }


        private Settings.State ZenneliaPdfPrinterConfig(string eDocTool, string param)
        {
            Logger.Trace("Begin");
            // we need to use hardcoded path to allow user to change setupx86/program files path
            string eDocZennelia = GetEDocPrintProFolder();
            // Both checks return InstallerMissing before any process starts, so the caller cannot
            // tell a missing folder from a missing utility file.
            if (!Directory.Exists(eDocZennelia))
            {
                return State.InstallerMissing;
            }

            string edpuPath = Path.Combine(eDocZennelia, eDocTool);
            if (!File.Exists(edpuPath))
            {
                return State.InstallerMissing;
            }

            var result = State.OK;

            try
            {
                // The utility is awaited: OK only when it added or deleted the printer (exit code 0).
                var p = Process.Start(edpuPath, param);
                p.WaitForExit();
                // Any nonzero exit code from the utility becomes ActionFailed; a failure to start
                // is caught below and mapped the same way.
                result = p.ExitCode == 0 ? State.OK : State.ActionFailed;
            }
            catch (Exception ex)
            {
                Logger.Error(ex.ToString);
                result = State.ActionFailed;
            }

            Logger.Trace("End -> " + result);
            return result;
        }

        private string GetEDocPrintProFolder()
        {
            // On 64-bit Windows, %ProgramW6432% expands to the 64-bit Program Files folder even in
            // a 32-bit process. Where the variable is undefined, ExpandEnvironmentVariables leaves
            // the text as it is, and the later existence checks then fail.
            return Path.Combine(Environment.ExpandEnvironmentVariables("%ProgramW6432%"), "Common Files", "MAYComputer", "eDocPrintPro");
        }


        private string PrettyXml(string xml)
        {
            var stringBuilder = new StringBuilder();

            // The whole string is parsed as one element, so text without a single root element
            // throws XmlException.
            var element = XElement.Parse(xml);

            // For readable debug logs, the output leaves out the XML declaration, indents child
            // elements and puts each attribute on its own line.
            var settings = new XmlWriterSettings();
            settings.OmitXmlDeclaration = true;
            settings.Indent = true;
            settings.NewLineOnAttributes = true;

            using (var xmlWriter = XmlWriter.Create(stringBuilder, settings))
            {
                element.Save(xmlWriter);
            }

            return stringBuilder.ToString();
        }







    }
}

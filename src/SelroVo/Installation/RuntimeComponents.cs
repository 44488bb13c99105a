/*
 * Reads the list of runtime components for a release from an XML control file in the cache,
 * falling back to a default file downloaded when missing. It checks each component against the
 * uninstall entries in HKLM and installs the required ones. The parsed list is cached per
 * instance, so the flags set by CheckComponents are the ones DoInstallation later reads. The usual
 * order is CheckComponents to mark and download, then DoInstallation.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using SelroVo.Admin;
using SelroVo.IO;
using SelroVo.Net;
using SelroVo.Registry;
using Microsoft.Win32;

namespace SelroVo.Installation
{
    /// <summary>
    /// Eine Laufzeitkomponente der Release: Installationsdatei im Zennelia-Cache.
    /// </summary>
    public class RuntimeComponent
    {
        /// <summary>
        /// Dateiname der Installationsdatei im Cache (.msi, .exe, .zip).
        /// </summary>
        public string InstallObject { get; set; }

        /// <summary>
        /// Command-line arguments passed to the installer. An empty string when the attribute is
        /// missing.
        /// </summary>
        public string Arguments { get; set; }

        /// <summary>
        /// Anzeigename unter HKLM "...\CurrentVersion\Uninstall", an dem eine installierte Komponente erkannt wird.
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// Minimum installed version. When empty, any entry with the matching display name counts
        /// as installed.
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// Starts out true when parsed. CheckComponents then sets it from the registry check.
        /// </summary>
        public bool InstallationRequired { get; set; }
    }

    /// <summary>
    /// Liest die Komponentenkontrolldatei der Release ("C&lt;Release&gt;.xml" im Cache, "R" durch "C" ersetzt):
    /// &lt;Components&gt;&lt;Component InstallObject="..." Arguments="..." DisplayName="..." Version="..."/&gt;&lt;/Components&gt;.
    /// Ohne diese Datei gilt "ComponentsDefault.xml" aus dem Ordner ZenneliaAddon der Downloadadresse.
    /// </summary>
    public class RuntimeComponents
    {
        private readonly string _releaseName;
        private readonly string _releaseFolder;
        /// <summary>
        /// Cache of the parsed list, filled on the first GetComponentList call and reused
        /// afterwards.
        /// </summary>
        private List<RuntimeComponent> _components;

        public RuntimeComponents(string releaseName, string releaseFolder)
        {
            _releaseName = releaseName;
            _releaseFolder = releaseFolder;
        }

        public string GetControlFile()
        {
            var cache = Directories.GetZenneliaCachePath();
            if (!string.IsNullOrEmpty(_releaseName))
            {
                // Every uppercase "R" in the release name is replaced, so "R12" looks for
                // "C12.xml".
                var file = Path.Combine(cache, _releaseName.Replace("R", "C") + ".xml");
                if (File.Exists(file))
                    return file;
            }
            var defaultFile = Path.Combine(cache, Constants.ComponentsFromWeb);
            if (!File.Exists(defaultFile))
            {
                // Downloads the default file only when it is not already in the cache, so a cached
                // copy is reused afterwards.
                var address = Helper.Common.WebAddressCombine(DownloadFunctions.GetDownLoadAddress(), Constants.WebFolderZenneliaAddon, Constants.ComponentsFromWeb);
                DownloadFunctions.FileDownload(address, defaultFile);
            }
            // This path is returned even when the download did not create the file.
            // GetComponentList then checks File.Exists.
            return defaultFile;
        }

        public List<RuntimeComponent> GetComponentList()
        {
            if (_components != null)
                return _components;
            _components = new List<RuntimeComponent>();
            var file = GetControlFile();
            // A missing control file yields an empty list, which is cached too.
            if (!File.Exists(file))
                return _components;
            try
            {
                foreach (var element in XDocument.Load(file).Descendants("Component"))
                {
                    var installObject = (string)element.Attribute("InstallObject");
                    // Entries without an InstallObject are skipped, since there would be no file
                    // to install.
                    if (string.IsNullOrEmpty(installObject))
                        continue;
                    _components.Add(new RuntimeComponent
                    {
                        InstallObject = installObject,
                        Arguments = (string)element.Attribute("Arguments") ?? string.Empty,
                        DisplayName = (string)element.Attribute("DisplayName"),
                        Version = (string)element.Attribute("Version"),
                        InstallationRequired = true
                    });
                }
            }
            catch (Exception ex)
            {
                // A parse error stops reading. The components already read stay in the cached
                // list.
                Logging.Default.Error("Component file " + file + ": " + ex.Message);
            }
            return _components;
        }

        /// <summary>
        /// Markiert die Komponenten, die nicht in der nötigen Version installiert sind, und holt ihre
        /// Installationsdateien in den Cache. Gibt die Zahl der zu installierenden Komponenten zurück.
        /// </summary>
        public int CheckComponents(IWin32Window owner, bool showMessage)
        {
            var cache = Directories.GetZenneliaCachePath();
            foreach (var component in GetComponentList())
            {
                // The flag is recomputed on every call, so components installed meanwhile drop
                // out.
                component.InstallationRequired = !IsInstalled(component);
                var file = Path.Combine(cache, component.InstallObject);
                // Only missing installer files of required components are downloaded. Files
                // already in the cache are reused.
                if (component.InstallationRequired && !File.Exists(file))
                {
                    var address = Helper.Common.WebAddressCombine(DownloadFunctions.GetDownLoadAddress(DownloadFunctions.DownLoadBasePath.None, false),
                        Constants.WebFolderZenneliaAddon, component.InstallObject);
                    DownloadFunctions.FileDownload(address, file, true, true);
                }
                Logging.Default.Info($"Component {component.InstallObject}: {(component.InstallationRequired ? "installation required" : "installed")}");
            }
            // GetComponentList returns the cached instances, so this count sees the flags just set
            // in the loop.
            var required = GetComponentList().Count(c => c.InstallationRequired);
            if (showMessage && required > 0)
                MessageBox.Show(owner, $"{required} Komponente(n) müssen installiert werden.", Properties.Resources.ZenneliaSoftware);
            return required;
        }

        private static bool IsInstalled(RuntimeComponent component)
        {
            if (string.IsNullOrEmpty(component.DisplayName))
                return false;
            // Only the HKLM uninstall key is searched. Without it, every component counts as not
            // installed.
            var key = Functions.GetRegistryBaseKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall", false, RegistryHive.LocalMachine);
            if (key == null)
                return false;
            foreach (var name in key.GetSubKeyNames())
            {
                var subKey = key.OpenSubKey(name);
                // The first subkey whose DisplayName matches exactly decides the result. Later
                // entries with the same name are not looked at.
                if (subKey?.GetValue("DisplayName")?.ToString() != component.DisplayName)
                    continue;
                if (string.IsNullOrEmpty(component.Version))
                    return true;
                // Versions compare numerically by part, so installed "1.2.10" satisfies required
                // "1.2.9". An unparsable or missing DisplayVersion counts as not installed.
                return Version.TryParse(subKey.GetValue("DisplayVersion")?.ToString(), out var installed)
                       && Version.TryParse(component.Version, out var required) && installed >= required;
            }
            return false;
        }

        /// <summary>
        /// Installiert die markierten Komponenten; ohne Administratorrechte über das Admin-Programm
        /// ("-installcomponents"). eDocPrintPro wird mit dem PDF-Drucker eingerichtet. false, wenn eine fehlschlug.
        /// </summary>
        public bool DoInstallation(bool admin, bool autoAction)
        {
            // Without admin rights, the work is handed to the admin program and true is returned
            // at once. The outcome of that run is not reflected here.
            if (!admin)
            {
                Commands.Execute(_releaseName, _releaseFolder, Command.Installcomponents + (autoAction ? " " + Command.Autoexec : string.Empty), false);
                return true;
            }
            var ok = true;
            var cache = Directories.GetZenneliaCachePath();
            foreach (var component in GetComponentList().Where(c => c.InstallationRequired))
            {
                var file = Path.Combine(cache, component.InstallObject);
                try
                {
                    // The component whose install object contains this marker is set up by a
                    // dedicated routine together with the PDF printer. Its result is only logged
                    // and does not affect the return value.
                    if (component.InstallObject.IndexOf("eDocPrintPro", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        Logging.Default.Info("Component eDocPrintPro: " + EdocPrinter.InstallEdocAndPdfPrinter(true, this));
                        continue;
                    }
                    if (!File.Exists(file))
                    {
                        Logging.Default.Error("Component file not found: " + file);
                        ok = false;
                        continue;
                    }
                    var extension = Path.GetExtension(file).ToLowerInvariant();
                    // Zip archives are only unpacked into the cache and not run. A failed unzip is
                    // caught below like any other error.
                    if (extension == ".zip")
                    {
                        new Helper.ZipFile(file).Unzip(cache);
                        continue;
                    }
                    // MSI packages run silently through msiexec with "/qn /i". Other files are
                    // started directly with their arguments. Trim drops the trailing blank when
                    // there are no arguments.
                    var startInfo = extension == ".msi"
                        ? new ProcessStartInfo("msiexec.exe", $"/qn /i \"{file}\" {component.Arguments}".Trim())
                        : new ProcessStartInfo(file, component.Arguments);
                    startInfo.UseShellExecute = false;
                    startInfo.WorkingDirectory = cache;
                    using (var process = Process.Start(startInfo))
                    {
                        process?.WaitForExit();
                        Logging.Default.Info($"Component {component.InstallObject}: exit code {process?.ExitCode}");
                        // A null process gives a null exit code, which does not equal 0 and so
                        // marks failure. One failed component makes the whole result false while
                        // the loop goes on with the rest.
                        ok &= process?.ExitCode == 0;
                    }
                }
                catch (Exception ex)
                {
                    Logging.Default.Error($"Component {component.InstallObject}: {ex.Message}");
                    ok = false;
                }
            }
            return ok;
        }
    }
}

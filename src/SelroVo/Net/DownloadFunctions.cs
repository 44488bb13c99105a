using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using SelroVo.Helper;
using SelroVo.IO;
using SelroVo.Registry;

namespace SelroVo.Net
{
    /// <summary>
    /// Downloads der Verwaltung. Eine Adresse ist eine http(s)-Adresse oder ein Ordner (lokaler
    /// Downloadserver, Installationsmedium, Installationsquelle von ElriDex); aus einem Ordner wird kopiert.
    /// </summary>
    public static class DownloadFunctions
    {
        /// <summary>
        /// Selects which external setting and which web address GetDownLoadAddress uses. None
        /// stands for the release address.
        /// </summary>
        public enum DownLoadBasePath
        {
            None,
            Data,
            License
        }

        /// <summary>
        /// Appended to the data address in DownloadDemoProjects and also used as the name of the
        /// temporary archive.
        /// </summary>
        private const string DemoProjectsArchive = "DemoProjects.z";

        /// <summary>
        /// Gesetzte externe Adressen ersetzen alle anderen (ElriDex: die Installationsquelle).
        /// </summary>
        public static string ExternalDownloadAddressRelease { get; set; }

        public static string ExternalDownloadAddressData { get; set; }

        public static string ExternalDownloadAddressLicenseData { get; set; }

        /// <summary>
        /// Basisadresse mit abschließendem Trenner. Reihenfolge: externe Adresse, mit useLocalServer das
        /// Installationsmedium und der lokale Downloadserver, sonst der Webserver.
        /// </summary>
        public static string GetDownLoadAddress(DownLoadBasePath basePath = DownLoadBasePath.None, bool useLocalServer = true)
        {
            string external;
            string web;
            switch (basePath)
            {
                case DownLoadBasePath.Data:
                    external = ExternalDownloadAddressData;
                    web = Constants.WebAddressData;
                    break;
                case DownLoadBasePath.License:
                    external = ExternalDownloadAddressLicenseData;
                    web = Constants.WebAddressLicense;
                    break;
                default:
                    external = ExternalDownloadAddressRelease;
                    web = Constants.WebAddressRelease;
                    break;
            }
            // A set external address wins even over the installation medium. Only the setting that
            // belongs to the chosen base path is consulted.
            if (!string.IsNullOrEmpty(external))
                return WithSeparator(external);
            if (useLocalServer)
            {
                // LocalServer.GetFolder does not depend on basePath, so Data, License and release
                // downloads all map to the same folder. For example, with an empty external data
                // address and the medium D:\Setup, Data resolves to D:\Setup\.
                var local = LocalServer.GetFolder();
                if (!string.IsNullOrEmpty(local))
                    return WithSeparator(local);
            }
            // The web address is returned as stored, without WithSeparator.
            return web;
        }

        public static string GetDownloadAddressFsn()
        {
            var address = GetDownLoadAddress();
            // A web address gets FSN/ appended directly. A folder gets a combined path with a
            // trailing separator, e.g. \\srv\dl\ becomes \\srv\dl\FSN\.
            return IsWebAddress(address) ? address + "FSN/" : WithSeparator(Path.Combine(address, "FSN"));
        }

        private static bool IsWebAddress(string address)
        {
            return address.StartsWith("http://", StringComparison.OrdinalIgnoreCase)
                   || address.StartsWith("https://", StringComparison.OrdinalIgnoreCase);
        }

        private static string WithSeparator(string address)
        {
            if (IsWebAddress(address))
                return address.EndsWith("/") ? address : address + "/";
            // A backslash also counts as a separator, so folder addresses written with backslashes
            // are not extended on systems whose separator differs.
            return address.EndsWith(Path.DirectorySeparatorChar.ToString()) || address.EndsWith("\\")
                ? address
                : address + Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// Holt die Datei nach localFile. Mit checkHash wird "&lt;address&gt;.hash" mitgeholt und die Datei
        /// gelöscht, wenn ihr MD5 nicht passt. Ergebnis: die Datei ist vorhanden.
        /// </summary>
        public static bool FileDownload(string address, string localFile, bool overwrite = true, bool checkHash = false,
            DownloadProgressChangedEventHandler progress = null, AsyncCompletedEventHandler completed = null)
        {
            // Empty arguments return false without raising completed.
            if (string.IsNullOrEmpty(address) || string.IsNullOrEmpty(localFile))
                return false;
            // An existing file without overwrite counts as success. Nothing is fetched and
            // completed is not raised.
            if (!overwrite && File.Exists(localFile))
                return true;
            try
            {
                // The target folder must exist before Fetch copies or moves a file into it.
                Directories.CreateDirectory(Path.GetDirectoryName(localFile));
                var ok = Fetch(address, localFile, progress);
                if (ok && checkHash)
                {
                    // The result of fetching the hash file is not checked. ok then comes only from
                    // CheckHashAfterDownload.
                    Fetch(address + HashCheck.HashExtension, localFile + HashCheck.HashExtension, null);
                    ok = HashCheck.CheckHashAfterDownload(localFile);
                }
                // A failure without an exception is reported as cancelled with no error. UserState
                // carries the local path.
                completed?.Invoke(null, new AsyncCompletedEventArgs(null, !ok, localFile));
                return ok;
            }
            catch (Exception ex)
            {
                Logging.Default.Warning($"Download {address} failed: {ex.Message}");
                // Exceptions are reported through Error, with Cancelled false.
                completed?.Invoke(null, new AsyncCompletedEventArgs(ex, false, localFile));
                return false;
            }
        }

        private static bool Fetch(string address, string localFile, DownloadProgressChangedEventHandler progress)
        {
            if (!IsWebAddress(address))
            {
                if (!File.Exists(address))
                    return false;
                // Copying a file onto itself would fail. So when source and target resolve to the
                // same full path, compared ignoring case, nothing is copied and the call still
                // succeeds.
                if (!string.Equals(Path.GetFullPath(address), Path.GetFullPath(localFile), StringComparison.OrdinalIgnoreCase))
                    File.Copy(address, localFile, true);
                return true;
            }
            // Downloading into a side file keeps an existing localFile intact when the transfer
            // fails. Only a complete download replaces it.
            var tempFile = localFile + ".download";
            try
            {
                using (var client = new WebClient())
                {
                    var uri = new Uri(address);
                    client.Proxy = Proxy.GetProxy(uri);
                    if (progress != null)
                    {
                        client.DownloadProgressChanged += progress;
                        // DownloadProgressChanged is raised only by the asynchronous download
                        // methods. With a progress handler the task variant is therefore used and
                        // waited for, which still blocks the caller.
                        client.DownloadFileTaskAsync(uri, tempFile).Wait();
                    }
                    else
                    {
                        client.DownloadFile(uri, tempFile);
                    }
                }
                // File.Move does not overwrite, so the old target is deleted first.
                Files.DeleteFile(localFile);
                File.Move(tempFile, localFile);
                return true;
            }
            catch (Exception ex)
            {
                // GetBaseException unwraps the AggregateException thrown by Wait, so the log shows
                // the underlying network error.
                Logging.Default.Info($"Download {address}: {ex.GetBaseException().Message}");
                Files.DeleteFile(tempFile);
                return false;
            }
        }

        public static bool DownloadExists(string address)
        {
            if (!IsWebAddress(address))
                return File.Exists(address);
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(address);
                // A HEAD request checks existence without transferring the body. Only status 200
                // counts, and any exception, including error statuses that GetResponse throws as
                // WebException, yields false.
                request.Method = "HEAD";
                request.Proxy = Proxy.GetProxy(new Uri(address));
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    return response.StatusCode == HttpStatusCode.OK;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Sperrt den lokalen Downloadserver vorübergehend ("DownloadLocalDisabledTemporary" = 1), solange sein
        /// Ordner nicht erreichbar ist, und gibt ihn wieder frei, sobald er es ist.
        /// </summary>
        public static void CheckLocalDownloadSettings()
        {
            // Acts only when the local server is switched on. Otherwise the temporary flag is left
            // as it is.
            if (Functions.GetZenneliaCuManagementInt(Constants.RegItemDownloadLocalEnabled) != 1)
                return;
            var folder = Functions.GetZenneliaCuManagement(Constants.RegItemDownloadLocal);
            var reachable = !string.IsNullOrEmpty(folder) && Directory.Exists(folder);
            // Writing 0 once the folder is reachable again re-enables the server for
            // LocalServer.GetFolder, which treats 1 as disabled.
            Functions.SetZenneliaCuManagement(Constants.RegItemDownloadLocalDisabledTemporary, reachable ? 0 : 1);
        }

        /// <summary>
        /// Lädt die Demoprojekte ("DemoProjects.z" der Datenadresse) im Hintergrund und entpackt sie in den Zielordner.
        /// </summary>
        public static void DownloadDemoProjects(string targetFolder, DownloadUnpackNoUI handler)
        {
            // Runs on a thread-pool task and returns at once. handler.Finished is therefore called
            // on that worker thread, with a null sender.
            Task.Factory.StartNew(() =>
            {
                var localFile = Path.Combine(Directories.GetTempPath(), DemoProjectsArchive);
                // useLocalServer is false, so the medium and the local server are skipped, but a
                // set external data address still takes precedence.
                var address = Common.WebAddressCombine(GetDownLoadAddress(DownLoadBasePath.Data, false), DemoProjectsArchive);
                DownloadUnpackCompletedEventArgs args;
                // Overwrite and hash check are both on, so an archive left from an earlier run is
                // always replaced and verified.
                if (!FileDownload(address, localFile, true, true))
                {
                    args = new DownloadUnpackCompletedEventArgs("Download fehlgeschlagen: " + address, 1, targetFolder);
                }
                else if (!new ZipFile(localFile).Unzip(targetFolder))
                {
                    // Status 1 means the download failed, 2 means unpacking failed and 0 means
                    // success. The archive is deleted only on success, so after a failure it stays
                    // in the temp folder.
                    args = new DownloadUnpackCompletedEventArgs("Entpacken fehlgeschlagen: " + localFile, 2, targetFolder);
                }
                else
                {
                    Files.DeleteFile(localFile);
                    args = new DownloadUnpackCompletedEventArgs("Demoprojekte entpackt.", 0, targetFolder);
                }
                handler?.Finished?.Invoke(null, args);
            });
        }
    }

    /// <summary>
    /// Lokaler Downloadserver (Ordner im Netz oder Installationsmedium) statt des Webservers.
    /// </summary>
    public static class LocalServer
    {
        /// <summary>
        /// True when GetFolder yields any folder, including the installation medium.
        /// </summary>
        public static bool IsEnabled()
        {
            return !string.IsNullOrEmpty(GetFolder());
        }

        /// <summary>
        /// Installationsmedium ("TempInstallFrom"), sonst der eingeschaltete und nicht gesperrte lokale Downloadserver.
        /// </summary>
        internal static string GetFolder()
        {
            var medium = Functions.GetZenneliaCuManagement(Constants.RegItemTempInstallFrom);
            // The medium counts only when its folder exists, and it then wins even if the local
            // server is switched off.
            if (!string.IsNullOrEmpty(medium) && Directory.Exists(medium))
                return medium;
            if (Functions.GetZenneliaCuManagementInt(Constants.RegItemDownloadLocalEnabled) != 1
                || Functions.GetZenneliaCuManagementInt(Constants.RegItemDownloadLocalDisabledTemporary) == 1)
                return null;
            // The local server folder is not checked for existence here.
            // CheckLocalDownloadSettings covers that through the temporary flag.
            var folder = Functions.GetZenneliaCuManagement(Constants.RegItemDownloadLocal);
            return string.IsNullOrEmpty(folder) ? null : folder;
        }
    }

    /// <summary>
    /// Carries the callback that DownloadDemoProjects invokes when it has finished.
    /// </summary>
    public class DownloadUnpackNoUI
    {
        public DownloadUnpackNoUI(EventHandler<DownloadUnpackCompletedEventArgs> finished)
        {
            Finished = finished;
        }

        public EventHandler<DownloadUnpackCompletedEventArgs> Finished { get; set; }
    }

    public class DownloadUnpackCompletedEventArgs : EventArgs
    {
        public DownloadUnpackCompletedEventArgs(string message, int status, string demofolder)
        {
            Message = message;
            Status = status;
            Demofolder = demofolder;
        }

        public string Message { get; }

        /// <summary>
        /// 0 = erfolgreich.
        /// </summary>
        public int Status { get; }

        public string Demofolder { get; }
    }
}

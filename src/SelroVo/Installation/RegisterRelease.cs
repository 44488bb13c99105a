/*
 * Registers or unregisters the COM components of a release folder and switches the machine to that
 * release. DoRegister either relaunches elevated, only signals completion, or runs
 * RegisterActions, which reads two list files from the release folder and passes them to
 * DoRegistration. That runs inline, or on a background task when a Completed handler exists.
 * DoRegistration runs regsvr32 for each entry of DLLRegister.txt and regasm for each entry of
 * AssemblyToRegistry.txt, reports progress, calls the optional pre and post hooks and stores the
 * failure count in the registry. ActivateRelease separately records the release folder as current
 * and clears pending patch markers.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Threading.Tasks;
using SelroVo.Admin;
using SelroVo.Helper;
using SelroVo.IO;
using SelroVo.Registry;
using Microsoft.Win32;

namespace SelroVo.Installation
{
    public class RegisterRelease
    {
        const string RegisterFailed = "Register FAILED";
        const string UnRegisterFailed = "UnRegister FAILED";
        const string RegisterOk = "Register OK";
        const string UnRegisterOk = "UnRegister OK";

        const string AsmRegisterFailed = "ASM Register FAILED";
        const string AsmUnRegisterFailed = "ASM UnRegister FAILED";
        const string AsmRegisterOk = "ASM Register OK";
        const string AsmUnRegisterOk = "ASM UnRegister OK";
        /// <summary>
        /// Optional callbacks; each is checked for null before use, and whether Completed is set
        /// decides if registration runs on a background task.
        /// </summary>
        private RegisterCompletedEventHandler Completed { get; }
        private RegisterProgressEventHandler Progress { get; }
        private PostRegisterHandler PostRegister { get; }
        private PreRegisterHandler PreRegister { get; }
        private string _releaseFolder;
        public string ReleaseFolder => _releaseFolder;

        private string _releaseName;
        public string ReleaseName => _releaseName;

        public bool AutoAction { get; }

        /// <summary>
        /// True registers, false unregisters; the constructor sets it to true.
        /// </summary>
        public bool RegOption { get; set; }

        public RegisterRelease(string releaseName, string releaseFolder)
            : this(releaseName, releaseFolder, null, null, null, null, false)
        {
        }

        public RegisterRelease(string releaseName,
            string releaseFolder,
            RegisterProgressEventHandler progress,
            RegisterCompletedEventHandler completed,
            PostRegisterHandler postRegister,
            PreRegisterHandler preRegister,
            bool autoAction)
        {
            _releaseFolder = releaseFolder;
            _releaseName = releaseName;
            Completed = completed;
            Progress = progress;
            PostRegister = postRegister;
            PreRegister = preRegister;
            AutoAction = autoAction;
            RegOption = true;
        }

        /// <summary>
        /// A non-admin caller with AutoAction only signals completion. Any other non-admin caller
        /// relaunches the work through Commands.Execute with -register or -registersiderelease plus
        /// -autoexec, then signals completion here. As admin, an empty result means DoRegistration
        /// raises Completed itself; a non-empty result (the folder is missing) means it is raised
        /// here.
        /// </summary>
        public void DoRegister(bool admin, bool sideRelease)
        {
            if (!admin && AutoAction)
            {
                Completed?.Invoke();
                return;
            }

            if (!admin)
            {
                RegisterAsAdmin(sideRelease);
                Completed?.Invoke();
                return;
            }

            var result = RegisterActions(RegOption);
            if (string.IsNullOrEmpty(result))
            {
                return;
            }

            Completed?.Invoke();
        }

        /// <summary>
        /// Points both the current and ExePath values at the release folder, passes the qualified
        /// release name on, and resets PatchPending, PatchStatus and FSORequired so no patch stays
        /// marked as pending.
        /// </summary>
        public void ActivateRelease(string installationPath = "")
        {
            Functions.SetRegValue(
                @"Software\Valsatec + Beldevan GmbH\Globals\Directories",
                "current",
                RegistryHive.LocalMachine,
                _releaseFolder,
                true);

            Functions.SetRegValue(
                @"Software\Valsatec + Beldevan GmbH\Globals\Directories",
                "ExePath",
                RegistryHive.LocalMachine,
                _releaseFolder,
                true);

            Functions.SetNemGroupValues(_releaseFolder, Release.GetQualifiedReleaseName(_releaseName), installationPath);

            Functions.SetZenneliaCuManagement("PatchPending", string.Empty);
            Functions.SetZenneliaCuManagement("PatchStatus", 0);
            Functions.SetZenneliaCuManagement("FSORequired", string.Empty);
            // The Sema starter is launched only when its registry key exists and the executable is
            // in the release folder; the process is not awaited.
            if (Functions.HasSemaRegistryKey())
            {
                var semaStarter = Path.Combine(_releaseFolder, "FL.SemaCommands.Application.Exe");
                if (File.Exists(semaStarter))
                {
                    Process.Start(semaStarter, "/NormenMat");
                }
            }
        }

        private void RegisterAsAdmin(bool sideRelease)
        {
            Commands.Execute(_releaseName, _releaseFolder, (sideRelease ? "-registersiderelease" : "-register") + " -autoexec", sideRelease);
        }

        /// <summary>
        /// Returns a list of the files that need to be registered (DLLs or OCXs etc) 
        /// </summary>
        private List<string> RegisterFiles()
        {
            var files = new List<string>();
            if (!Directory.Exists(_releaseFolder))
            {
                return files;
            }
            var fileName = Path.Combine(_releaseFolder, "DLLRegister.txt");
            if (!File.Exists(fileName))
            {
                return files;
            }

            // Each line of DLLRegister.txt is taken as a path relative to the release folder; a
            // missing folder or list file yields an empty list rather than an error.
            files = File.ReadAllLines(fileName).Select(f => Path.Combine(_releaseFolder, f)).ToList();

            return files;
        }

        /// <summary>
        /// Returns a list of the files/DLLs that need to be registered as COM+ Application  
        /// </summary>
        private List<string> RegisterASMFiles()
        {
            var files = new List<string>();
            if (!Directory.Exists(_releaseFolder))
            {
                return files;
            }
            var fileName = Path.Combine(_releaseFolder, "AssemblyToRegistry.txt");
            if (!File.Exists(fileName))
            {
                return files;
            }

            // Same format as DLLRegister.txt: one path per line, relative to the release folder.
            files = File.ReadAllLines(fileName).Select(f => Path.Combine(_releaseFolder, f)).ToList();

            return files;
        }

        /// <summary>
        /// Returns a message only when the release folder is missing. Empty lists are just logged,
        /// and registration still runs, so the hooks, the registry value and Completed are still
        /// processed.
        /// </summary>
        private string RegisterActions(bool regOption)
        {
            if (!Directory.Exists(_releaseFolder))
            {
                return $"Release <{_releaseFolder}> not found";
            }
            var registerFiles = RegisterFiles();
            if (registerFiles.Count == 0)
            {
                Logging.Default.Info("NO files to register from DLLRegister");
            }
            var asmFiles = RegisterASMFiles();
            if (asmFiles.Count == 0)
            {
                Logging.Default.Info("NO files to register from AssemblyToRegistry");
            }

            // Without a Completed handler the work runs synchronously and this returns after it
            // ends; with one, this returns at once and DoRegistration raises Completed from the
            // task.
            if (Completed == null)
            {
                DoRegistration(regOption, registerFiles, asmFiles);
                return string.Empty;
            }

            var factory = new TaskFactory();
            factory.StartNew(() => DoRegistration(regOption, registerFiles, asmFiles));

            return string.Empty;
        }

        private void DoRegistration(bool regOption, List<string> registerFiles, List<string> assemblyRegisterFiles)
        {
            // RegisterFailed is set to 0 before any work and to the failure count at the end, so
            // the value reads 0 while a run is in progress.
            Functions.SetRegValue(@"Software\Valsatec + Beldevan GmbH\Management",
                "RegisterFailed",
                RegistryHive.LocalMachine,
                0,
                true);

            if (PreRegister != null)
            {
                Progress?.Invoke(this, new RegisterProgressEventargs(0, "PreRegister wird ausgeführt"));
                PreRegister(new PreRegisterEventargs(this));
            }

            var registerCount = 0;
            var notRegisteredCount = 0;
            // Both lists share one progress scale, so the ASM loop continues the percentage where
            // the DLL loop stopped.
            var totalFileCount = registerFiles.Count + assemblyRegisterFiles.Count;
            Logging.Registration.Info($"Registration Protocol started at {DateTime.Now.ToLongDateString()} {DateTime.Now.ToLongTimeString()}");
            Logging.Registration.Info(new string('-', 70));

            string regOkText = RegisterOk;
            string regNotOkText = RegisterFailed;
            if (!regOption)
            {
                regOkText = UnRegisterOk;
                regNotOkText = UnRegisterFailed;
            }

            foreach (var fileName in registerFiles)
            {
                // Processed count times 100 over the total, minus one, clamped at 0: with 4 files
                // and 2 done this gives 49. The loops never reach 100. The body runs only when the
                // total is non-zero, so the division never sees zero.
                var percentage = Math.Max((registerCount + notRegisteredCount) * 100 / totalFileCount - 1, 0);
                Progress?.Invoke(null, new RegisterProgressEventargs(percentage, fileName));
                if (RegisterOneFile(fileName, regOption))
                {
                    Logging.Registration.Info($"{regOkText} {fileName}");
                    registerCount++;
                }
                else
                {
                    Logging.Registration.Info($"{regNotOkText} {fileName}");
                    notRegisteredCount++;
                }
            }

            // ASM failures are added to the DLL failures, so RegisterFailed holds the total across
            // both lists.
            notRegisteredCount += DoAsmRegistration(regOption, assemblyRegisterFiles, false, notRegisteredCount + registerCount, totalFileCount);

            if (PostRegister != null)
            {
                Progress?.Invoke(this, new RegisterProgressEventargs(100, "PostRegister wird ausgeführt"));
                PostRegister(new PostRegisterEventargs(this));
            }

            Functions.SetRegValue(@"Software\Valsatec + Beldevan GmbH\Management",
                "RegisterFailed",
                RegistryHive.LocalMachine,
                notRegisteredCount,
                true);

            Completed?.Invoke();
        }

        /// <summary>
        /// registerCount is the number of files already handled by the DLL loop and only offsets
        /// the percentage. Only the failure count is returned; successes are not passed back.
        /// </summary>
        private int DoAsmRegistration(bool regOption, List<string> files, bool useGac, int registerCount, int totalFileCount)
        {
            int registerCounter = 0;
            int NotRegisterCounter = 0;

            string regOkText = AsmRegisterOk;
            string regNotOkText = AsmRegisterFailed;
            if (!regOption)
            {
                regOkText = AsmUnRegisterOk;
                regNotOkText = AsmUnRegisterFailed;
            }
            foreach (var fileName in files)
            {
                var percentage = Math.Max((registerCount + registerCounter + NotRegisterCounter) * 100 / totalFileCount - 1, 0);
                Progress?.Invoke(null, new RegisterProgressEventargs(percentage, fileName));
                // The only call here passes useGac false, so every GAC step is skipped and each
                // file goes straight to regasm.
                if (useGac)
                {
                    UpdateGAC(fileName, false);
                }

                if (useGac)
                {
                    UpdateGAC(fileName, regOption);
                }

                if (AssemblyAddToRegistry(fileName, regOption))
                {
                    Logging.Registration.Info($"{regOkText} {fileName}");
                    registerCounter++;
                }
                else
                {
                    Logging.Registration.Info($"{regNotOkText} {fileName}");
                    NotRegisterCounter++;
                }

                if (useGac)
                {
                    UpdateGAC(fileName, regOption);
                }
            }

            return NotRegisterCounter;
        }

        /// <summary>
        /// Installs or removes the assembly in the global assembly cache; a missing file is
        /// skipped, and any exception from the call is swallowed.
        /// </summary>
        private static void UpdateGAC(string name, bool add)
        {
            if (!File.Exists(name)) return;
            var publish = new System.EnterpriseServices.Internal.Publish();
            try
            {
                if (add)
                    publish.GacInstall(name);
                if (!add)
                    publish.GacRemove(name);
            }
            catch (Exception)
            {
                // ignored
            }
        }

        /// <summary>
        /// Runs regasm with /tlb to register and export a type library, or with /unregister to
        /// remove the registration. Returns false without starting a process if the path is empty,
        /// the file is missing or regasm is not found.
        /// </summary>
        private static bool AssemblyAddToRegistry(string assemblyFileName, bool regOption)
        {
            if (string.IsNullOrEmpty(assemblyFileName)) return false;
            if (!File.Exists(assemblyFileName)) return false;
            var regasm = GetRegAsmUtility();
            if (string.IsNullOrEmpty(regasm)) return false;
            using var process = new Process
            {
                StartInfo =
                {
                    FileName = regasm
                }
            };
            if (regOption)
            {
                process.StartInfo.Arguments = "/tlb \"" + assemblyFileName + "\"";
            }
            else
            {
                process.StartInfo.Arguments = "/unregister \"" + assemblyFileName + "\"";
            }
            var dir = Path.GetDirectoryName(assemblyFileName);
            if (string.IsNullOrEmpty(dir))
            {
                dir = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            }
            process.StartInfo.WorkingDirectory = dir;
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.UseShellExecute = false;
            process.Start();
            // Waits at most 60 seconds; a process still running then counts as a failure and is
            // left running.
            process.WaitForExit(60000);
            return process.HasExited && process.ExitCode == 0;
        }

        private static string GetRegAsmUtility()
        {
            try
            {
                // Replacing Framework64 with Framework selects the 32-bit framework directory even
                // from a 64-bit process; any error while searching returns null.
                var pathList = Directory.GetFiles(System.Runtime.InteropServices.RuntimeEnvironment.GetRuntimeDirectory().Replace("Framework64", "Framework"), "regasm.exe", SearchOption.TopDirectoryOnly);
                switch (pathList.Length)
                {
                    // No match gives null; one or more matches return the first.
                    case 0:
                        return null;
                    case 1:
                        return pathList[0];
                    default:
                        return pathList[0];
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Register/Unregister the passed filename.
        /// </summary>
        private static bool RegisterOneFile(string filename, bool register)
        {
            try
            {
                using var process = new Process();
                if (!File.Exists(filename))
                {
                    return false;
                }
                // regsvr32 /s registers silently and /u /s unregisters silently; success is judged
                // only by exit code 0.
                process.StartInfo.FileName = "regsvr32.exe";

                if (register)
                {
                    process.StartInfo.Arguments = "/s \"" + filename + "\"";
                }

                if (!register)
                {
                    process.StartInfo.Arguments = "/u /s \"" + filename + "\"";
                }
                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                process.StartInfo.UseShellExecute = false;
                process.Start();
                // Waits without a time limit, unlike the regasm path.
                process.WaitForExit();

                return process.ExitCode == 0;
            }
            catch (Exception ex)
            {
                // Any failure starting or waiting on the process is logged and reported as false.
                Logging.Default.Error(ex.ToString());
            }

            return false;
        }
    }
}

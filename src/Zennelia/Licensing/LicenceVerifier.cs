/*
 * Decides whether a program key or feature key may be used by running an ordered chain of licence
 * methods. The single-key path stops at the first method that grants, grants temporarily or
 * blocks. The multi-key path passes only the still-failing keys on to each later method. Most
 * state lives in static fields and is shared by every instance in the process: the last method
 * tried, result details, the message history, the dongle drive being watched, and the keys already
 * granted. Feature checks may offer or continue a demo through dialogs, and a drive detector
 * re-checks a dongle when a drive arrives and raises invalidation when it is removed. Dispose
 * releases each method that granted in the latest check.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;
using Zennelia.Common;
using Zennelia.Licensing.Common;
using Zennelia.Licensing.Dialogs;
using Zennelia.Licensing.Helper;
using Zennelia.Licensing.Licence;
using Zennelia.Licensing.Licence.Data;
using Zennelia.Licensing.Licence.Helper;
using Zennelia.Licensing.Properties;
using Zennelia.Licensing.ServiceReference;
using Zennelia.Security;
using Microsoft.Win32;
using Registry = Zennelia.Common.Registry;

namespace Zennelia.Licensing
{
    /// <summary>
    /// Only the program key, the reader and the drive detector are per instance. Two instances
    /// therefore see each other's last result, message history and dongle watch.
    /// </summary>
    public class LicenceVerifier : ILicenceVerifier, IDisposable, ILicenceVerifierEap
    {
        /// <summary>
        /// Created by GetLicenceCheckers only when a dongle checker is added to the chain, and
        /// disposed in Dispose.
        /// </summary>
        private DriveDetector _driveDetector;
        /// <summary>
        /// The licence method most recently tried by a check loop. Its licence type is what
        /// CheckCompleted and FeatureCheckCompleted report.
        /// </summary>
        private static ILicence _licence;
        /// <summary>
        /// In the single-key path this is set to whichever method granted. In the multi-key path it
        /// is set only to a granting dongle method. OnDriveArrived re-runs IsValid on it.
        /// </summary>
        private static ILicence _dongleLicence;
        /// <summary>
        /// Per checked key: Pending while CheckLicenseTypes runs for that key, and Completed after
        /// it returns.
        /// </summary>
        private static readonly ConcurrentDictionary<int, CheckStatus> _licenseChecksCompleted = new ConcurrentDictionary<int, CheckStatus>();
        private static readonly object _checkPendingLock = new object();
        private static readonly object _updateLock = new object();
        private bool _disposed;
        private bool _disposedStarted;
        /// <summary>
        /// Set when a dongle method answered NotAvailable or the dongle was removed. OnDriveArrived
        /// only re-checks while it is true.
        /// </summary>
        private static bool _needToWatchForDongleInsert;
        private static bool _dongleInserted;
        /// <summary>
        /// Drive root such as "E:\" of the dongle that granted, compared with the drive reported by
        /// OnDriveRemoved.
        /// </summary>
        private static string _dongleToWatch;
        private readonly int _programkey;

        /// <summary>
        /// A key list containing this value always gets the Single and Dongle checkers, whatever
        /// the licence data says.
        /// </summary>
        public const int FccProgramkey = 10176;

        /// <summary>
        /// Details from the last SetMessage call. The details dialogs show nothing while this is
        /// null.
        /// </summary>
        private static ResultDetails _resultDetails;
        /// <summary>
        /// Created when the watched dongle is removed and set back to null whenever a method
        /// grants. ShowInvalidatedDialog only shows a dialog while it is set.
        /// </summary>
        private static InvalidatedDialogForm _invalidatedDialog;
        /// <summary>
        /// Filled only from WebMultiLicence or LocalNetwork results. Once set, the details dialog
        /// also shows licence counts.
        /// </summary>
        private static Result _webDetails;
        /// <summary>
        /// Messages of the current check with duplicates removed. The list is recreated at the
        /// start of each check loop and of IsInDemoMode.
        /// </summary>
        private static List<ResultDetails> _messageHistory;
        /// <summary>
        /// Keys granted once in this process. Feature checks for them return granted at once
        /// without running any method; nothing in this class removes entries.
        /// </summary>
        internal static List<int> AdditionalKeysToRelease;
        /// <summary>
        /// Created once, by the first instance, with that instance's program key.
        /// </summary>
        internal static LicenceCheckSyncronizer LicenceCheckSyncronizer;
        /// <summary>
        /// Methods that granted in the most recent check. Dispose calls LicenceRelease on each
        /// entry.
        /// </summary>
        internal static List<ILicence> LicenceMethodsToRelease;
        private readonly LicenceReaderWriter _licenceReader;

        private static string _licenseMessage;
        /// <summary>
        /// Keys the dongle granted in the multi-key path, so OnDriveArrived can re-check exactly
        /// those keys.
        /// </summary>
        private static List<int> _dongleProgramkeys;
        private static List<int> _dongleFeatureKeys;

        public LicenceVerifier(int programKey)
        {
            Logging.Log(LogType.Debug, "LicenceVerifier init");
            // A process-wide setting: every later ServicePointManager connection may use TLS 1.0,
            // 1.1 or 1.2.
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls | System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12;

            _programkey = programKey;
            // Changes only the calling thread's UI culture, and only for DC programs.
            SetCulture();
            _disposedStarted = false;
            if (AdditionalKeysToRelease == null)
            {
                AdditionalKeysToRelease = new List<int>();
            }

            if (LicenceCheckSyncronizer == null)
            {
                LicenceCheckSyncronizer = new LicenceCheckSyncronizer(_programkey.ToString());
            }

            _licenceReader = new LicenceReaderWriter();
        }

        public event EventHandler<LicenceVerifierArgs> CheckCompleted;
        public event EventHandler LicenceInvalidated;
        internal static event EventHandler<KeyValuePair<bool, string>> LicenceReValidated;
        public event EventHandler<LicenceVerifierArgs> FeatureCheckCompleted;

        /// <summary>
        /// An unknown program key gives false. Otherwise only the presence of the key is tested,
        /// not login, demo or limits.
        /// </summary>
        public bool IsLicensingAvailable(int programkey)
        {
            Logging.Log(LogType.Debug, "IsLicensingAvailable: " + programkey);
            if (Common.Tools.GetProgramByProgramKey(programkey, out var program))
            {
                var checker = new LicenseChecker.LicenceCheckerTools4(programkey, program.Year, program.Revision);
                var result = checker.HasLicenceKey(programkey);
                Logging.Log(LogType.Debug, "result:" + result);
                return result;
            }

            Logging.Log(LogType.Debug, "result:false");
            return false;
        }

        public bool IsDCDongleDeactivated()
        {
            Logging.Log(LogType.Debug, ".IsDCDongleDeactivated");
            var result = Common.Tools.IsDCDongleDeactivated();
            Logging.Log(LogType.Debug, "result:" + result);
            return result;
        }

        /// <summary>
        /// The Version constructor throws on a string without at least major and minor parts. For
        /// "5.2.1" the checker gets major 5 and minor 2.
        /// </summary>
        public bool IsVersionLicensed(string programVersion)
        {
            if (Common.Tools.GetProgramByProgramKey(_programkey, out var program))
            {
                var v = new Version(programVersion);
                var major = v.Major;
                var minor = v.Minor;

                var checker = new LicenseChecker.LicenceCheckerTools4(_programkey, major, minor);
                var result = checker.IsLicenced();
                // Stored statically for GetLastBaseLicenseCheckMessage, so it holds the message of
                // the latest call from any instance.
                _licenseMessage = checker.GetLicenceMessage();
                return result;
            }

            return false;
        }

        public string GetLastBaseLicenseCheckMessage()
        {
            return _licenseMessage;
        }

        private void SetCulture()
        {
            if (ProgramList.Instance[_programkey] is DCProgram)
            {
                // The language comes from the "LanguageShell" setting, with English as the
                // fallback.
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(Registry.GetSettings("LanguageShell", Environment.EnglishLanguage));
            }
        }

        /// <summary>
        /// Throws once Dispose has started. The result arrives only through CheckCompleted, which
        /// is raised on the worker task's thread, so UI handlers must marshal back themselves.
        /// </summary>
        public void CheckAsync()
        {
            if (_disposedStarted)
            {
                throw new ObjectDisposedException("Wrong usage. Did you use the using statement to create a LicenceVerifier?");
            }

            ResetDongle();
            // Built on the calling thread, which also creates and hooks up the drive detector if a
            // dongle checker is added.
            var licenseCheckers = GetLicenceCheckers(new List<int> { _programkey });
            new Task(() => CheckLicenseTypes(licenseCheckers, _programkey)).Start();
        }

        public bool IsLicenced(Form owner)
        {
            return IsLicenced(owner.Handle, _programkey);
        }

        public bool IsLicenced(IntPtr owner)
        {
            return IsLicenced(owner, _programkey);
        }

        public LicenceCheckResults AreLicenced(List<int> prgkeys, List<int> featureKeys)
        {
            return CheckLicenseTypes(prgkeys, featureKeys);
        }

        /// <summary>
        /// With an owner, a wait window stays up while the check runs synchronously. Any exception
        /// in that path, including one from the check, is logged and the check runs again without a
        /// window.
        /// </summary>
        private bool IsLicenced(IntPtr owner, int programkey)
        {
            var licenseCheckers = GetLicenceCheckers(new List<int> { programkey });
            if (owner != IntPtr.Zero)
            {
                try
                {
                    var w = new WaitWindow(Resources.LicenceCheck, string.Format(Resources.CheckingLicence, Helper.Tools.GetProgramNameByProgramKey(_programkey)));
                    new WindowInteropHelper(w).Owner = owner;
                    w.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    w.Show();
                    var checkLicenseTypes = CheckLicenseTypes(licenseCheckers, programkey);
                    w.Close();
                    return checkLicenseTypes;
                }
                catch (Exception e)
                {
                    Logging.Log(LogType.Warn, e.Message);
                }
            }

            return CheckLicenseTypes(licenseCheckers, programkey);
        }

        /// <summary>
        /// A key that was already granted raises FeatureCheckCompleted synchronously before
        /// returning. First throws if the program key is not in the program list.
        /// </summary>
        public void CheckFeatureLicenseAsync(int featureKey, IntPtr owner)
        {
            if (AdditionalKeysToRelease.Contains(featureKey))
            {
                FeatureCheckCompleted?.Invoke(this, new LicenceVerifierArgs(LicenceVerifierResult.Available, featureKey, _licence.GetLicenceType(), string.Empty));
                return;
            }

            var program = Common.Tools.GetPrograms().First(c => c.Key == _programkey);
            var programChecker = new LicenseChecker.LicenceCheckerTools4(_programkey, program.Year, program.Revision);
            var licensed = FeatureLicenseResult.Granted;
            // TaskScheduler.FromCurrentSynchronizationContext throws when the calling thread has
            // no synchronization context, so call this from a UI thread. The event is raised there
            // after the worker task ends. Dialogs opened by the worker are marshalled to the owner
            // through InvokeIfRequired.
            Task.Run(() => { licensed = CheckFeatureLicenseInternal(programChecker, owner, featureKey); })
                .ContinueWith(
                    c => FeatureCheckCompleted?.Invoke(this, new LicenceVerifierArgs(licensed == FeatureLicenseResult.Denied ? LicenceVerifierResult.NotAvailable : LicenceVerifierResult.Available,
                                                                                     featureKey,
                                                                                     _licence?.GetLicenceType() ?? LicenceType.Unknown,
                                                                                     licensed == FeatureLicenseResult.Demo,
                                                                                     _messageHistory == null ? string.Empty : string.Join(System.Environment.NewLine, _messageHistory.Select(m => m.Message)))),
                    TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        ///     keine Abfrage auf Stundenzugang, Login, Demo, Limit etc.
        ///     prüft Lizenzstatus auf Funktionallität
        /// </summary>
        public bool IsFeatureLicensed(int programKey, int featureKey)
        {
            // Unknown program keys give false.
            if (Common.Tools.GetProgramByProgramKey(programKey, out var program))
            {
                var programChecker = new LicenseChecker.LicenceCheckerTools4(programKey, program.Year, program.Revision);
                return programChecker.HasLicenceKey(featureKey);
            }

            return false;
        }

        /// <summary>
        ///     keine Abfrage auf Stundenzugang, Login, Demo, Limit etc.
        ///     prüft Lizenzstatus auf Funktionallität
        /// </summary>
        public bool IsProgramLicensed(int programKey)
        {
            if (Common.Tools.GetProgramByProgramKey(programKey, out var program))
            {
                var programChecker = new LicenseChecker.LicenceCheckerTools4(programKey, program.Year, program.Revision);
                return programChecker.HasLicenceKey(programKey);
            }

            return false;
        }

        public bool CheckFeatureLicense(Form owner, int programKey, int featureKey)
        {
            // A null form becomes IntPtr.Zero, and then no demo or details dialog can be shown.
            return CheckFeatureLicense(owner?.Handle ?? IntPtr.Zero, programKey, featureKey);
        }

        /// <summary>
        /// Returns true for both Granted and Demo. A key granted earlier returns true without any
        /// check.
        /// </summary>
        public bool CheckFeatureLicense(IntPtr owner, int programKey, int featureKey)
        {
            if (AdditionalKeysToRelease.Contains(featureKey))
            {
                return true;
            }

            if (Common.Tools.GetProgramByProgramKey(programKey, out var program))
            {
                // Zusatzmodule
                var programChecker = new LicenseChecker.LicenceCheckerTools4(programKey, program.Year, program.Revision);
                return CheckFeatureLicenseInternal(programChecker, owner, featureKey) != FeatureLicenseResult.Denied;
            }

            // sollte nicht vorkommen
            return false;
        }

        /// <summary>
        /// The order of the tests matters. A master key grants everything unless a debugger is
        /// attached. A demo of the main program makes every feature Demo. Without the extended
        /// check only the key's presence counts. With it, a present key must also pass the full
        /// licence chain. A missing key always falls through to the demo handling.
        /// </summary>
        internal FeatureLicenseResult CheckFeatureLicenseInternal(LicenseChecker.ILicenceChecker programChecker, IntPtr owner, int featureKey)
        {
            if (!Debugger.IsAttached && programChecker.IsZenneliaMasterKey())
            {
                return FeatureLicenseResult.Granted;
            }

            if (AdditionalKeysToRelease.Contains(featureKey))
            {
                return FeatureLicenseResult.Granted;
            }

            // check demo for all modules
            if (programChecker.IsDemo())
            {
                return FeatureLicenseResult.Demo;
            }

            // extended check only when needed
            if (!programChecker.IsExtendedLicenceCheckActive())
            {
                if (!programChecker.HasLicenceKey(featureKey))
                {
                    if (!IsInDemoMode(owner, featureKey, programChecker))
                    {
                        return FeatureLicenseResult.Denied;
                    }

                    return FeatureLicenseResult.Demo;
                }

                return FeatureLicenseResult.Granted;

            }

            if (programChecker.HasLicenceKey(featureKey))
            {
                // Runs the whole method chain with the feature key in place of the program key.
                // The pending-check bookkeeping is therefore per feature key, and a wait window
                // appears when an owner is given.
                var licensed = IsLicenced(owner, featureKey);
                if (licensed && !AdditionalKeysToRelease.Contains(featureKey))
                {
                    AdditionalKeysToRelease.Add(featureKey);
                }

                if (!licensed)
                {
                    InvokeIfRequired(owner, () => ShowDetailsDialog(owner));
                }

                if (!licensed)
                {
                    return FeatureLicenseResult.Denied;
                }

                return FeatureLicenseResult.Granted;
            }

            if (!IsInDemoMode(owner, featureKey, programChecker))
            {
                return FeatureLicenseResult.Denied;
            }

            return FeatureLicenseResult.Demo;
        }

        internal bool IsInDemoMode(IntPtr owner, int featureKey, LicenseChecker.ILicenceChecker programChecker)
        {
            string featureName;
            NativeWindow parentWindow = null;
            // Resetting here means that after a demo check FeatureCheckCompleted carries only the
            // demo-expired message, if any.
            _messageHistory = new List<ResultDetails>();
            if (owner != IntPtr.Zero)
            {
                parentWindow = new NativeWindow();
                // NativeWindow wraps the raw handle so it can serve as the IWin32Window owner of
                // message boxes and dialogs.
                parentWindow.AssignHandle(owner);
            }

            if (programChecker.IsDemoStateActive(featureKey))
            {
                featureName = programChecker.GetFeatureName(featureKey);
                // An active demo that cannot be extended further is refused, with a message box
                // only when there is an owner.
                if (!programChecker.CanExtensionAsDemo(featureKey))
                {
                    if (parentWindow == null)
                    {
                        return false;
                    }

                    _messageHistory.Add(new ResultDetails(string.Format(Resources.DemoExpired, featureName), string.Empty, LicenceVerifierResult.NotAvailable, LicenceType.Local, null));
                    InvokeIfRequired(owner, () => System.Windows.Forms.MessageBox.Show(parentWindow, string.Format(Resources.DemoExpired, featureName), featureName));

                    return false;
                }

                // While the demo is active, the first call of the day uses an extension and shows
                // the remaining time. Without an owner the extension is still used but no day is
                // recorded, so the next call uses another.
                if (!DemoMessageShownToday(programChecker, featureKey))
                {
                    programChecker.UseExtensionAsDemo(featureKey);
                    // Read after UseExtensionAsDemo, so the window shows the time left after this
                    // use.
                    var remainingTime = programChecker.GetRemainingTime(featureKey);
                    using (var dia = new FeatureDemoWindow(featureName, remainingTime))
                    {
                        if (parentWindow == null)
                        {
                            return true;
                        }

                        InvokeIfRequired(owner, () => dia.ShowDialog(parentWindow));
                        // Recorded only after the window was really shown, so the once-a-day
                        // suppression starts only then.
                        SetDemoMessageShownToday(featureKey);
                    }
                }

                return true;
            }

            // No demo is running and there is no window to ask in, so the feature is refused.
            if (parentWindow == null)
            {
                return false;
            }

            featureName = programChecker.GetFeatureName(featureKey);
            var startDemo = false;
            // Invoke is synchronous, so the captured startDemo is set before it is read below.
            InvokeIfRequired(owner, () => startDemo = System.Windows.Forms.MessageBox.Show(parentWindow, string.Format(Resources.StartDemoFeature, featureName), string.Empty, MessageBoxButtons.YesNo) == DialogResult.Yes);
            if (startDemo)
            {
                programChecker.UseExtensionAsDemo(featureKey);
                return true;
            }

            parentWindow.ReleaseHandle();
            return false;
        }

        /// <summary>
        /// Control.FromHandle returns null for a zero handle or a window that is not a Windows
        /// Forms control, and the action then runs on the current thread. Invoke blocks until the
        /// action finishes on the owner's thread.
        /// </summary>
        private void InvokeIfRequired(IntPtr owner, Action action)
        {
            var parent = Control.FromHandle(owner);
            if (parent?.InvokeRequired == true)
            {
                parent.Invoke(action);
            }
            else
            {
                action.Invoke();
            }
        }

        private void SetDemoMessageShownToday(int featureKey)
        {
            var key = Helper.Registry.GetDemoRootKey();
            // Stores today's date at midnight as ticks, under a value named after the feature key.
            key.SetValue(featureKey.ToString(), DateTime.Now.Date.Ticks);
        }

        /// <summary>
        /// True only when the stored value parses as ticks of today's date and it is not the last
        /// demo day. On the last day the demo window is therefore shown on every check.
        /// </summary>
        private bool DemoMessageShownToday(LicenseChecker.ILicenceChecker programChecker, int featureKey)
        {
            var key = Helper.Registry.GetDemoRootKey();
            if (key.GetValue(featureKey.ToString(), null) == null)
            {
                return false;
            }

            if (long.TryParse(key.GetValue(featureKey.ToString()).ToString(), out var result))
            {
                if (programChecker.IsLastDemoDay(featureKey))
                {
                    return false;
                }

                var dt = new DateTime(result);
                if (dt.Date != DateTime.Now.Date)
                {
                    return false;
                }

                return true;
            }

            return false;
        }

        private static void ResetDongle()
        {
            _dongleInserted = false;
            _dongleToWatch = "";
        }

        /// <summary>
        /// The order of the list decides which method wins, because checks stop at or skip past the
        /// first grant. For a dongle-licensed key with a method other than LocalNetwork the list is
        /// ExtendedCheckDeactivated, Unlock, Dongle, MultiWeb, Activation. At least three checkers
        /// are always present.
        /// </summary>
        internal List<ILicence> GetLicenceCheckers(List<int> keys)
        {
            var checkers = new List<ILicence>();
            var licenseData = Common.Tools.GetLicenseData(true);
            checkers.Add(new ExtendedCheckDeactivated());
            checkers.Add(new Unlock(_licenceReader));

            // LocalNetwork is tried only when that method is configured, one of the keys is
            // web-licensed, and a local network IP is set.
            if (licenseData.NewLicenseMethod == NewLicenseMethod.LocalNetwork && keys.Any(c => licenseData.IsWebLicensed(c)))
            {
                if (Helper.Common.LocalNetworkIpSet())
                {
                    checkers.Add(new LocalNetwork(_licenceReader));
                }
            }

            if (keys.Any(c => licenseData.IsSingleLicensed(c)) || keys.Contains(FccProgramkey))
            {
                checkers.Add(new Licence.Single());
            }

            if (keys.Any(c => licenseData.IsDongleLicensed(c)) || keys.Contains(FccProgramkey))
            {
                checkers.Add(new Licence.Dongle());
                _driveDetector = new DriveDetector();
                // Both handlers are attached to the new detector created by each call that adds a
                // dongle checker.
                _driveDetector.DeviceArrived += OnDriveArrived;
                _driveDetector.DeviceRemoved += OnDriveRemoved;
            }

            if (licenseData.NewLicenseMethod != NewLicenseMethod.LocalNetwork)
            {
                checkers.Add(new MultiWeb(_licenceReader));
            }

            checkers.Add(new Activation(_licenceReader));

            return checkers;
        }

        /// <summary>
        /// Sleeps one second before every poll and gives up after six polls (i from 1 to 6), about
        /// six seconds, even if the entry is still Pending.
        /// </summary>
        private static void WaitForPreviousCheck(int prgKey)
        {
            // short timeout in case a process was killed or crashed
            var timeout = 5;

            var i = 0;
            CheckStatus value;
            do
            {
                i++;
                Logging.Log(LogType.Debug, "___WaitForPreviousCheck:" + i);
                Thread.Sleep(1000);
                _licenseChecksCompleted.TryGetValue(prgKey, out value);
            } while (value == CheckStatus.Pending && timeout >= i);

            Logging.Log(LogType.Debug, "___WaitForPreviousCheck Completed: " + Thread.CurrentThread.ManagedThreadId);
        }

        private bool HasPendingCheck(int prgkey)
        {
            return _licenseChecksCompleted.TryGetValue(prgkey, out var value) && value == CheckStatus.Pending;
        }

        /// <summary>
        /// The wait happens inside _checkPendingLock, so checks for other keys also block while a
        /// previous check for this key is awaited. An exception from the check leaves the entry
        /// Pending, so the next call for that key waits out the timeout.
        /// </summary>
        private bool CheckLicenseTypes(IEnumerable<ILicence> licenceCheckers, int prgkey)
        {
            lock (_checkPendingLock)
            {
                if (HasPendingCheck(prgkey))
                {
                    WaitForPreviousCheck(prgkey);
                    _licenseChecksCompleted.TryRemove(prgkey, out var value);
                }

                // TryAdd only adds when the key has no entry. An existing entry is left unchanged.
                _licenseChecksCompleted.TryAdd(prgkey, CheckStatus.Pending);
            }

            var licenseStatus = CheckLicenseTypesInternal(licenceCheckers, prgkey);

            lock (_updateLock)
            {
                // Moves the entry to Completed only if it is still Pending.
                _licenseChecksCompleted.TryUpdate(prgkey, CheckStatus.Completed, CheckStatus.Pending);
            }

            return licenseStatus;
        }

        /// <summary>
        /// Checkers are chosen for the union of program and feature keys, so a dongle- or
        /// single-licensed feature key also brings in those methods.
        /// </summary>
        private LicenceCheckResults CheckLicenseTypes(List<int> prgkeys, List<int> featureKeys)
        {
            var keys = new List<int>();
            keys.AddRange(prgkeys);
            keys.AddRange(featureKeys);
            return CheckLicenseTypesInternal(GetLicenceCheckers(keys), prgkeys, featureKeys);
        }

        internal bool CheckLicenseTypesInternal(IEnumerable<ILicence> licenceCheckers, int prgkey)
        {
            _messageHistory = new List<ResultDetails>();
            SetCulture();
            LicenceMethodsToRelease = new List<ILicence>();
            var resultData = new LicenceVerifierData(LicenceVerifierResult.NotAvailable, null);
            foreach (var licence in licenceCheckers.ToList())
            {
                _licence = licence;
                // A key of 0 stands for this instance's program key.
                resultData = licence.IsValid(prgkey != 0 ? prgkey : _programkey);
                // SetMessage may replace resultData.Result with the result from the method's
                // details before the switch reads it.
                SetMessage(licence, resultData, prgkey);
                switch (resultData.Result)
                {
                    case LicenceVerifierResult.Blocked:
                        // Blocked ends the chain at once with false. No later method is tried.
                        OnLicenceBlocked(_resultDetails.Message);
                        return false;
                    case LicenceVerifierResult.AvailableTemporarily:
                        OnLicenceGrantedTemporarily(_resultDetails.Message);
                        LicenceMethodsToRelease.Add(licence);
                        return true;
                    case LicenceVerifierResult.Available:
                        _needToWatchForDongleInsert = false;
                        LicenceMethodsToRelease.Add(licence);
                        _dongleLicence = licence;
                        _invalidatedDialog = null;
                        if (licence.IsDongleType())
                        {
                            // The dongle's drive letter plus ":\", so "E" becomes "E:\", the form
                            // OnDriveRemoved compares against.
                            _dongleToWatch = ((LicenceDataDongleLicence)resultData.LicenceData).Drive + ":\\";
                            _dongleInserted = true;
                        }

                        OnLicenceAvailable();
                        return true;
                    case LicenceVerifierResult.NotAvailable:
                        if (licence.IsDongleType())
                        {
                            _needToWatchForDongleInsert = true;
                        }

                        break;
                }
            }

            // Reached only when no method granted or blocked. It reports the last method's result
            // and type together with every collected message.
            OnCheckCompleted(resultData, _licence.GetLicenceType(), string.Join(System.Environment.NewLine, _messageHistory.Select(c => c.Message)));
            if (resultData.Result == LicenceVerifierResult.Available)
            {
                return true;
            }

            return resultData.Result == LicenceVerifierResult.AvailableTemporarily;
        }

        /// <summary>
        /// Checks many keys at once. Each method gets only the keys still failing, so a key is
        /// granted by the first method that allows it. Granted keys are added to
        /// AdditionalKeysToRelease, so later feature checks of them are granted without a new check.
        /// </summary>
        private LicenceCheckResults CheckLicenseTypesInternal(IEnumerable<ILicence> licenceCheckers, List<int> prgkeys, List<int> featKeys)
        {
            _messageHistory = new List<ResultDetails>();
            LicenceMethodsToRelease = new List<ILicence>();
            var licResults = new LicenceCheckResults();
            _dongleProgramkeys = new List<int>();
            _dongleFeatureKeys = new List<int>();
            var programkeys = prgkeys.ToList();
            var featurekeys = featKeys.ToList();
            foreach (var licence in licenceCheckers.ToList())
            {
                // Stays empty once every key is granted, so later methods are not called but still
                // pass through the loop below.
                var resultsOfLevel = new Dictionary<int, LicenceVerifierData>();
                if (programkeys.Any() || featurekeys.Any())
                {
                    resultsOfLevel = licence.IsValid(programkeys, featurekeys);
                    // Blocked counts as failed here, so unlike the single-key path a later method
                    // may still grant a blocked key. Example: if the first method grants program
                    // key 1 and denies feature key 2, the next method is asked only about key 2.
                    var failedKeys = resultsOfLevel.Where(c => c.Value.Result != LicenceVerifierResult.Available && !(c.Value.Result == LicenceVerifierResult.AvailableTemporarily))
                        .Select(c => c.Key).ToList();
                    // A key missing from a method's answer is not in failedKeys and drops out, as
                    // if it were settled.
                    programkeys = programkeys.Where(c => failedKeys.Contains(c)).ToList();
                    featurekeys = featurekeys.Where(c => failedKeys.Contains(c)).ToList();
                    _licence = licence;
                }

                foreach (var keyValuePair in resultsOfLevel)
                {
                    SetMessage(licence, keyValuePair.Value, keyValuePair.Key);
                    // Once a key is true it stays true; a false result can later turn into true.
                    if (licResults.Results.ContainsKey(keyValuePair.Key) && !licResults.Results[keyValuePair.Key])
                    {
                        licResults.Results[keyValuePair.Key] = keyValuePair.Value.Result == LicenceVerifierResult.Available || keyValuePair.Value.Result == LicenceVerifierResult.AvailableTemporarily;
                    }
                    else if(!licResults.Results.ContainsKey(keyValuePair.Key))
                    {
                        licResults.Results.Add(keyValuePair.Key, keyValuePair.Value.Result == LicenceVerifierResult.Available || keyValuePair.Value.Result == LicenceVerifierResult.AvailableTemporarily);
                    }

                    var message = _licence.GetResultDetails(keyValuePair.Key, keyValuePair.Value).Message;
                    switch (keyValuePair.Value.Result)
                    {
                        case LicenceVerifierResult.Blocked:
                            licResults.Message += message + System.Environment.NewLine;
                            break;
                        case LicenceVerifierResult.AvailableTemporarily:
                            LicenceMethodsToRelease.Add(licence);
                            licResults.Message += message + System.Environment.NewLine;
                            break;
                        case LicenceVerifierResult.Available:
                            LicenceMethodsToRelease.Add(licence);
                            _invalidatedDialog = null;
                            if (licence.IsDongleType())
                            {
                                _dongleToWatch = ((LicenceDataDongleLicence)keyValuePair.Value.LicenceData).Drive + ":\\";
                                _dongleInserted = true;
                                _dongleLicence = licence;
                                // Remembers which requested keys the dongle granted, so a
                                // re-inserted dongle can be checked for exactly those keys.
                                if (prgkeys.Contains(keyValuePair.Key))
                                {
                                    _dongleProgramkeys.Add(keyValuePair.Key);
                                }

                                if (featKeys.Contains(keyValuePair.Key))
                                {
                                    _dongleFeatureKeys.Add(keyValuePair.Key);
                                }
                            }
                            
                            break;
                    }
                }

                // Reassigned for each method, so the value left after the loop comes from the last
                // method in the list.
                _needToWatchForDongleInsert = resultsOfLevel.Any(c => c.Value.Result == LicenceVerifierResult.NotAvailable && licence.IsDongleType());

                if (!string.IsNullOrEmpty(licResults.Message))
                {
                    licResults.Message.TrimEnd('\r', '\n');
                }
            }

            // Each granted key is added once.
            AdditionalKeysToRelease.AddRange(licResults.Results.Where(c => c.Value && !AdditionalKeysToRelease.Contains(c.Key)).Select(c => c.Key));
            return licResults;
        }

        /// <summary>
        /// Once details exist, a NotAvailable from Activation keeps the earlier method's details
        /// and messages. The user therefore sees the more specific reason. In every other case, the
        /// details overwrite the caller's result and are stored as the latest details.
        /// </summary>
        private void SetMessage(ILicence licence, LicenceVerifierData resultData, int programkey)
        {
            if (_resultDetails != null && licence.GetLicenceType() == LicenceType.Activation && resultData.Result == LicenceVerifierResult.NotAvailable)
            {
                return;
            }

            var details = licence.GetResultDetails(programkey, resultData);
            if (details != null)
            {
                resultData.Result = details.Result;
                // Messages with the same text are kept only once.
                if (!string.IsNullOrEmpty(details.Message) && _messageHistory.All(c => c.Message != details.Message))
                {
                    _messageHistory.Add(new ResultDetails(details.Message, details.ToolTip, resultData.Result, licence.GetLicenceType(), details.Details));
                }

                _resultDetails = details;

                if ((licence.GetLicenceType() == LicenceType.WebMultiLicence || licence.GetLicenceType() == LicenceType.LocalNetwork) && _resultDetails != null)
                {
                    _webDetails = _resultDetails.Details;
                }
            }
        }

        private void OnCheckCompleted(LicenceVerifierData data, LicenceType licenceType, string message)
        {
            // Always reports the instance's program key, even when the check ran for a feature key
            // through IsLicenced.
            CheckCompleted?.Invoke(this, new LicenceVerifierArgs(data.Result, _programkey, licenceType, message));
        }

        private void OnLicenceAvailable()
        {
            OnCheckCompleted(new LicenceVerifierData(LicenceVerifierResult.Available, null), _licence.GetLicenceType(), string.Empty);
        }

        private void OnLicenceGrantedTemporarily(string message)
        {
            OnCheckCompleted(new LicenceVerifierData(LicenceVerifierResult.AvailableTemporarily, null), _licence.GetLicenceType(), message);
        }

        private void OnLicenceBlocked(string message)
        {
            OnCheckCompleted(new LicenceVerifierData(LicenceVerifierResult.Blocked, null), _licence.GetLicenceType(), message);
        }

        /// <summary>
        /// Re-checks only if someone listens to LicenceReValidated, a dongle was missing, none is
        /// marked inserted and a granting method is known. The drive is not compared, so any
        /// arriving drive triggers this. The listener is called on the worker task's thread.
        /// </summary>
        private void OnDriveArrived(object sender, DriveDetectorEventArgs e)
        {
            if (LicenceReValidated != null && _needToWatchForDongleInsert && !_dongleInserted && _dongleLicence != null)
            {
                new Task(() =>
                {
                    // Multi-key results from AreLicenced take precedence; otherwise only the
                    // instance's program key is checked.
                    if (_dongleProgramkeys.Any() || _dongleFeatureKeys.Any())
                    {
                        // Every key must be fully Available. A temporary grant does not count.
                        if (_dongleLicence.IsValid(_dongleProgramkeys, _dongleFeatureKeys).All(c => c.Value.Result == LicenceVerifierResult.Available))
                        {
                            LicenceReValidated(this, new KeyValuePair<bool, string>(true, Resources.DongleInserted));
                        }
                        else
                        {
                            var keys = _dongleProgramkeys.ToList();
                            keys.AddRange(_dongleFeatureKeys);
                            LicenceReValidated(this, new KeyValuePair<bool, string>(false, string.Format(Resources.LicenceDongleNotAvailableDeviceFound, string.Join(", ", keys.Select(c => Helper.Tools.GetProgramNameByProgramKey(c))))));
                        }
                    }
                    else
                    {
                        if (_dongleLicence.IsValid(_programkey).Result == LicenceVerifierResult.Available)
                        {
                            LicenceReValidated(this, new KeyValuePair<bool, string>(true, Resources.DongleInserted));
                        }
                        else
                        {
                            LicenceReValidated(this, new KeyValuePair<bool, string>(false, string.Format(Resources.LicenceDongleNotAvailableDeviceFound, Helper.Tools.GetProgramNameByProgramKey(_programkey))));
                        }
                    }
                }).Start();
            }
        }

        private void OnDriveRemoved(object sender, DriveDetectorEventArgs e)
        {
            // Acts only if LicenceInvalidated has a subscriber and the removed drive is the
            // dongle's root.
            if (LicenceInvalidated != null && _dongleToWatch == e.Drive)
            {
                _dongleInserted = false;
                if (_resultDetails != null)
                {
                    // Makes the details dialog report the removal rather than the earlier result.
                    _resultDetails.Result = LicenceVerifierResult.DongleRemoved;
                }

                _invalidatedDialog = new InvalidatedDialogForm(Resources.DongleRemoved) { StartPosition = FormStartPosition.CenterScreen };
                // Makes the next OnDriveArrived re-check the dongle.
                _needToWatchForDongleInsert = true;
                LicenceInvalidated(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Shows nothing before any check produced details. The enum casts map by underlying value,
        /// so the dialog enums must keep the same values as the licensing enums.
        /// </summary>
        public void ShowDetailsDialog(Form parentForm)
        {
            if (_resultDetails != null)
            {
                Details dialog;
                if (_webDetails != null)
                {
                    dialog = new Details(new ResultData(_webDetails.AvailableLicencesForProgram, _webDetails.ReservedDongleAndSingleLicences, _webDetails.ReservedWeblicences),
                        _messageHistory.Select(c => new Dialogs.ResultDetails(c.Message, c.ToolTip, (Dialogs.LicenceType)c.LicenceType)).ToList(), (Dialogs.LicenceVerifierResult)_resultDetails.Result);
                }
                else
                {
                    dialog = new Details(null, _messageHistory.Select(c => new Dialogs.ResultDetails(c.Message, c.ToolTip, (Dialogs.LicenceType)c.LicenceType)).ToList(), (Dialogs.LicenceVerifierResult)_resultDetails.Result);
                }

                if (parentForm != null)
                {
                    new WindowInteropHelper(dialog).Owner = parentForm.Handle;
                }

                dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                dialog.ShowDialog();
            }
        }

        /// <summary>
        /// Tries owner and centring in three steps. First it uses the given handle, or the process
        /// main window when the handle is zero. On an exception it retries with the main window. If
        /// that fails too, it shows an ownerless topmost dialog centred on the screen.
        /// </summary>
        public void ShowDetailsDialog(IntPtr handle)
        {
            if (_resultDetails != null)
            {
                Details dialog;
                if (_webDetails != null)
                {
                    dialog = new Details(new ResultData(_webDetails.AvailableLicencesForProgram, _webDetails.ReservedDongleAndSingleLicences, _webDetails.ReservedWeblicences),
                        _messageHistory.Select(c => new Dialogs.ResultDetails(c.Message, c.ToolTip, (Dialogs.LicenceType)c.LicenceType)).ToList(), (Dialogs.LicenceVerifierResult)_resultDetails.Result);
                }
                else
                {
                    dialog = new Details(null, _messageHistory.Select(c => new Dialogs.ResultDetails(c.Message, c.ToolTip, (Dialogs.LicenceType)c.LicenceType)).ToList(), (Dialogs.LicenceVerifierResult)_resultDetails.Result);
                }

                var mainWindow = System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle;
                try
                {
                    new WindowInteropHelper(dialog).Owner = handle != IntPtr.Zero ? handle : mainWindow;
                    dialog.WindowStartupLocation = WindowStartupLocation.Manual;
                    Helper.Common.CenterWindowToHandle(handle, dialog);
                    dialog.ShowDialog();
                }
                catch
                {
                    try
                    {
                        new WindowInteropHelper(dialog).Owner = mainWindow;
                        dialog.WindowStartupLocation = WindowStartupLocation.Manual;
                        Helper.Common.CenterWindowToHandle(handle, dialog);
                        dialog.ShowDialog();
                    }
                    catch
                    {
                        dialog.Owner = null;
                        dialog.Topmost = true;
                        dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        dialog.ShowDialog();
                    }
                }
            }
        }

        public DialogResult ShowInvalidatedDialog(Form parentForm)
        {
            if (_invalidatedDialog != null)
            {
                // Removing before adding keeps the static event from holding more than one copy of
                // this handler.
                LicenceReValidated -= LicenceVerifierOnLicenceReValidated;
                LicenceReValidated += LicenceVerifierOnLicenceReValidated;
                return _invalidatedDialog.ShowDialog(parentForm);
            }

            // With no dongle removal pending, there is nothing to show and OK is returned.
            return DialogResult.OK;
        }

        public DialogResult ShowInvalidatedDialog(IntPtr handle)
        {
            if (_invalidatedDialog != null)
            {
                LicenceReValidated -= LicenceVerifierOnLicenceReValidated;
                LicenceReValidated += LicenceVerifierOnLicenceReValidated;
                var window = new NativeWindow();
                window.AssignHandle(handle);
                return _invalidatedDialog.ShowDialog(window);
            }

            return DialogResult.OK;
        }

        private void LicenceVerifierOnLicenceReValidated(object sender, KeyValuePair<bool, string> resultMessage)
        {
            // Passes the re-check outcome on to the open invalidation dialog so it can react to a
            // re-inserted dongle.
            _invalidatedDialog?.LicenceVerifierOnLicenceReValidated(resultMessage.Key, resultMessage.Value);
        }

        /// <summary>
        /// The list is static, so this releases the methods of the latest check in the process,
        /// with this instance's program key. In the multi-key path a method appears once per key it
        /// granted and is released that many times.
        /// </summary>
        private void ReleaseLicenses()
        {
            if (LicenceMethodsToRelease != null && LicenceMethodsToRelease.Any())
            {
                foreach (var method in LicenceMethodsToRelease)
                {
                    Logging.Log(LogType.Debug, "LicenceMethodToRelease" + method.GetLicenceType());
                    method.LicenceRelease(_programkey);
                }
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    Logging.Log(LogType.Debug, "disposing");
                    // Set first, so CheckAsync throws from here on. The synchronizer and the
                    // invalidation dialog are static and are shared with other instances.
                    _disposedStarted = true;
                    ReleaseLicenses();
                    CheckCompleted = null;
                    LicenceInvalidated = null;
                    _driveDetector?.Dispose();
                    _invalidatedDialog?.Dispose();
                    LicenceCheckSyncronizer?.Dispose();
                }

                _disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}

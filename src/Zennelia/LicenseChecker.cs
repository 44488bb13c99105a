/*
 * Decides whether a program or feature may run with a full, custom, demo or no license, by
 * combining LicenseData with per-key demo periods kept in a local demo file. The first query
 * through IsDemo, IsLicensed or CheckFeature runs Initialize once, which checks the program list,
 * the license expiry and the version the license covers, and falls back to CheckDemo when no
 * license applies. Demo periods are stored as lines of key, start and expiry, are read through
 * DemoStorage, and the whole file is rewritten on every change. Messages for the user collect in
 * LicenseMessage.
 */
using Zennelia.Common;
using Zennelia.Properties;
using Zennelia.Security;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zennelia
{
    public class LicenseChecker : ILicenseChecker
    {
        /// <summary>
        /// Client number for which RequiresExtendedCheck is turned off.
        /// </summary>
        private const int DeveloperClientNumber = 22;
        /// <summary>
        /// Shared key used instead of the program key when the license state is Beta, so every
        /// program counts against one demo period.
        /// </summary>
        private const int DemoKey = 20000;

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Per-key memo of CheckDemo results; once a key is stored here, later CheckDemo calls
        /// return that type without reading or writing the demo file.
        /// </summary>
        private readonly Dictionary<int, LicenseType> _demoLicensesChecked = new Dictionary<int, LicenseType>();
        private readonly LicenseData _licenseData;

        private readonly ProgramList _programList;

        /// <summary>
        /// Set only by SaveDemoLines: until the first save every read goes to storage, and
        /// afterwards the in-memory list is used.
        /// </summary>
        private List<string> _demoLines;
        private IDemoTimeStorage _demoStorage;
        private OptionList _optionList;
        /// <summary>
        /// Keeps its default value when Initialize returns early or fails.
        /// </summary>
        private LicenseType _licenseType;

        /// <summary>
        /// Length of a new demo period, and the value reported for a key that has no demo line.
        /// </summary>
        private TimeSpan DemoTimeSpan { get; } = TimeSpan.FromDays(30);

        /// <summary>
        /// Stays true when initialization is skipped or throws.
        /// </summary>
        public bool RequiresExtendedCheck { get; private set; } = true;

        public LicenseChecker(int programKey, int year, int version)
        {
            ProgramKey = programKey;
            Year = year;
            Version = version;
            _licenseData = LicenseData.Instance;
            _programList = ProgramList.Instance;
        }

        /// <summary>
        /// Takes the data sources as parameters; the option list is then fixed instead of being
        /// created on first use.
        /// </summary>
        internal LicenseChecker(int programKey,
                                int year,
                                int version,
                                LicenseData licenseData,
                                ProgramList programList,
                                OptionList optionList)
        {
            _licenseData = licenseData ?? throw new ArgumentNullException(nameof(licenseData));
            _programList = programList ?? throw new ArgumentNullException(nameof(programList));
            _optionList = optionList ?? throw new ArgumentNullException(nameof(optionList));
            ProgramKey = programKey;
            Year = year;
            Version = version;
        }

        public bool HasZenneliaMasterKey => _licenseData.HasZenneliaMasterKey;

        /// <summary>
        /// IsDemo, IsLicensed and CheckFeature all initialize on first use, so reading them can
        /// touch the license data and the demo file.
        /// </summary>
        public bool IsDemo
        {
            get
            {
                if (!IsInitialized)
                {
                    Initialize();
                }

                return _licenseType == LicenseType.Demo;
            }
        }

        public bool IsFreeVersion { get; private set; }

        public bool IsLicensed
        {
            get
            {
                if (!IsInitialized)
                {
                    Initialize();
                }

                return _licenseType == LicenseType.Full || _licenseType == LicenseType.Custom;
            }
        }

        public bool IsSSV => _licenseData.IsSSV;

        public string LicenseMessage { get; private set; }

        public int ProgramKey { get; }

        public int Year { get; }

        public int Version { get; }

        public bool CheckFeature(int featureKey)
        {
            if (!IsInitialized)
            {
                Initialize();
            }

            // With a full or custom license a feature needs its own key in the license data; in
            // demo mode every feature is allowed; any other state denies it.
            return _licenseType == LicenseType.Full || _licenseType == LicenseType.Custom
                   ? _licenseData.ContainsLicense(featureKey)
                   : _licenseType == LicenseType.Demo;
        }

        public bool CanExtensionAsDemo(int extensionKey)
        {
            // Evaluates the demo without recording it; because results are memoized per key, a
            // later UseExtensionAsDemo for the same key on this instance returns this result
            // without writing a line.
            var licenseType = CheckDemo(extensionKey, DateTime.Now, true, false);
            return licenseType == LicenseType.Demo;
        }

        public TimeSpan GetRemainingDemoTime(int licenseKey)
        {
            return RemainingDemoTime(licenseKey, DateTime.Now);
        }

        public TimeSpan GetRemainingDemoTime(int licenseKey, DateTime checkTime)
        {
            return RemainingDemoTime(licenseKey, checkTime);
        }

        public bool HasLicenseKey(int licenseKey)
        {
            return _licenseData.ContainsLicense(licenseKey);
        }

        public bool IsDemoStateActive(int extensionKey)
        {
            // True whenever a demo line exists for the key, whether or not its period has already
            // ended.
            var demoLines = ReadDemoLines();
            var index = FindLineIndex(demoLines, extensionKey);
            return index >= 0;
        }

        /// <summary>
        /// Rewrites an existing demo line with a start of now and an expiry one day earlier, so a
        /// later unmemoized CheckDemo sees the check time after the end and reports the demo as
        /// expired. Keys without a line are left untouched.
        /// </summary>
        public void SetDemoExpired(int licenseKey)
        {
            var demoLines = ReadDemoLines();
            if (demoLines.Count > 0)
            {
                var index = FindLineIndex(demoLines, licenseKey);
                var now = DateTime.Now;
                if (index >= 0)
                {
                    var demoData = new DemoData(licenseKey, now, now.AddDays(-1));
                    demoLines[index] = DemoLineFormatter.Format(demoData);
                    SaveDemoLines(demoLines);
                }
            }
        }

        public void UseExtensionAsDemo(int extensionKey)
        {
            // Licensed extensions need no demo entry; otherwise CheckDemo starts or continues the
            // demo period and saves it.
            if (_licenseData.ContainsLicense(extensionKey))
            {
                return;
            }

            CheckDemo(extensionKey, DateTime.Now, true, true);
        }

        private bool IsInitialized { get; set; }

        /// <summary>
        /// A negative program key returns before IsInitialized is set, so every later query repeats
        /// the early return and the license type keeps its default. For a valid key the flag is set
        /// first, so a disabled program or a thrown exception is not retried.
        /// </summary>
        private void Initialize()
        {
            if (ProgramKey < 0)
            {
                return;
            }

            IsInitialized = true;
            if (!IsProgramEnabled())
            {
                return;
            }

            try
            {
                _licenseType = GetLicense(ProgramKey, Year, Version);
                // Extended checks are needed only for paid, non-demo use by a client other than
                // DeveloperClientNumber.
                RequiresExtendedCheck = _licenseType != LicenseType.Demo
                                        && !IsFreeVersion
                                        && _licenseData.ClientNumber != DeveloperClientNumber;
            }
            catch (Exception exception)
            {
                // Exceptions become the message instead of propagating, and the license type keeps
                // its previous value.
                LicenseMessage = exception.ToString();
                Logger.Error(exception.ToString());
            }
        }

        internal IDemoTimeStorage DemoStorage
        {
            // Created on first use, which also creates the demo folder under local application
            // data; the setter refuses null.
            get { return _demoStorage ?? (_demoStorage = new DemoTimeFileStorage(GetDemoFile())); }
            set
            {
                _demoStorage = value ?? throw new ArgumentNullException(nameof(value));
            }
        }

        protected bool AddLicenseToDemoFile(int licenseKey, DateTime checkTime, int countDays)
        {
            var end = checkTime.AddDays(countDays);
            // Same layout that DemoLineFormatter.Format produces: key, start and end as DateTime
            // binary values; for example, countDays 30 gives an end 30 days after checkTime.
            var line = $"{licenseKey},{checkTime.ToBinary()},{end.ToBinary()}";

            return DemoStorage.Append(line);
        }

        private void AppendMessage(string message)
        {
            if (string.IsNullOrEmpty(LicenseMessage))
            {
                LicenseMessage = message;
            }
            else
            {
                LicenseMessage += System.Environment.NewLine + message;
            }
        }

        /// <summary>
        /// Returns Demo while the key's period is running, and None when it has expired or cannot
        /// be recorded. Example: with no line and isSaveState true, a line spanning 30 days from
        /// checkTime is appended and Demo returned; with a line expiring 1.5 days away,
        /// Convert.ToInt32 rounds the rest to 2 and the days message is added. The result is
        /// memoized per key, so later calls ignore the other arguments.
        /// </summary>
        internal LicenseType CheckDemo(int licenseKey,
                                       DateTime checkTime,
                                       bool isExtension,
                                       bool isSaveState)
        {
            var rest = DemoTimeSpan;

            if (_demoLicensesChecked.ContainsKey(licenseKey))
            {
                return _demoLicensesChecked[licenseKey];
            }

            var title = DemoTitle(licenseKey, isExtension);
            Logger.Trace("LizenzKey = {0}", licenseKey);
            var result = LicenseType.Demo;

            var demoLines = ReadDemoLines();
            if (demoLines.Count > 0)
            {
                var index = FindLineIndex(demoLines, licenseKey);
                if (index >= 0)
                {
                    // The stored start and expiry must bracket checkTime; an expired line yields
                    // an expiry one day before checkTime.
                    if (CheckDemoTimeSpan(demoLines[index].Split(','), ref checkTime, out var expire))
                    {
                        rest = expire.Subtract(checkTime);
                    }
                    else
                    {
                        AppendMessage(string.Format(Resources.MSG_PrgDemoExpired, title));
                        result = LicenseType.None;
                    }

                    if (isSaveState)
                    {
                        // Rewrites the line in place and clears isSaveState so the append below
                        // does not add a second line for the key.
                        demoLines[index] = $"{licenseKey},{checkTime.Ticks},{expire.Ticks}";
                        SaveDemoLines(demoLines);
                        isSaveState = false;
                    }
                }
            }

            if (isSaveState)
            {
                // Reached only when no line existed, so rest is still the full DemoTimeSpan and
                // rest.Days is 30.
                var saved = AddLicenseToDemoFile(licenseKey, checkTime, rest.Days);
                if (!saved)
                {
                    result = LicenseType.None;
                    AppendMessage(string.Format(Resources.MSG_ManageDemoStateFailed, title));
                }
            }

            if (result == LicenseType.Demo)
            {
                var totalDays = Convert.ToInt32(rest.TotalDays);
                // More than one day after rounding shows days, otherwise hours and minutes; for
                // example, 0.4 days rounds to 0, so the hours message shows 9 hours and 36
                // minutes.
                var info = totalDays > 1
                           ? string.Format(Resources.MSG_PrgDemoDays, title, totalDays)
                           : string.Format(Resources.MSG_PrgDemoHours, title, rest.Hours, rest.Minutes);
                AppendMessage(info);
            }

            _demoLicensesChecked[licenseKey] = result;

            return result;
        }

        /// <summary>
        /// Reads the start and end from fields 1 and 2 as DateTime binary values and compares raw
        /// ticks; checkTime is not changed even though it is passed by ref.
        /// </summary>
        private static bool CheckDemoTimeSpan(string[] parts, ref DateTime checkTime, out DateTime expireTime)
        {
            var success = true;
            var check = checkTime.Ticks;
            var start = GetDateTimeTicks(parts[1]);
            var end = GetDateTimeTicks(parts[2]);

            if (check > end || check < start)
            {
                expireTime = checkTime.AddDays(-1);
                success = false;
            }
            else
            {
                expireTime = DateTime.FromBinary(end);
            }

            return success;
        }

        /// <summary>
        /// With no expiry set (MinValue) or more than seven days left, it passes silently; with up
        /// to seven days left it passes and adds a reminder; at or after the expiry date it fails.
        /// Example: 3.5 days left adds the days message with 3.
        /// </summary>
        private bool CheckExpirationTime(DateTime checkTime)
        {
            if (_licenseData.ExpirationRuntime == DateTime.MinValue)
            {
                return true;
            }

            var expirationDate = _licenseData.ExpirationRuntime;
            var rest = expirationDate.Subtract(checkTime);
            if (rest.TotalDays > 7)
            {
                return true;
            }

            if (rest.TotalSeconds > 0)
            {
                var info = rest.TotalDays > 0
                           ? string.Format(Resources.MSG_LicenseDays, rest.Days)
                           : string.Format(Resources.MSG_LicenseHours, rest.Hours, rest.Minutes);
                AppendMessage(info);
                return true;
            }

            return false;
        }

        private string DemoTitle(int licenseKey, bool isFeature)
        {
            var list = GetOptionList();

            // Uses the option's name when the option list knows the key, otherwise a generic
            // feature or program phrase.
            return list.Contains(licenseKey)
                   ? list.OptionsList.First(c => c.Key == licenseKey).Name
                   : isFeature
                       ? Resources.MSG_ThisFeature
                       : Resources.MSG_ThisProgram;
        }

        private OptionList GetOptionList()
        {
            return _optionList ?? (_optionList = OptionList.CreateInstance());
        }

        private bool IsProgramEnabled()
        {
            bool result;

            if (_programList.Contains(ProgramKey))
            {
                var program = _programList.Programms[ProgramKey];
                // A program whose version string is exactly "99/99" counts as free.
                IsFreeVersion = program.Version == "99/99";

                // The program is enabled if demos are allowed for it or its key is licensed;
                // otherwise LicenseMessage explains why.
                result = program.IsDemoEnabled || _licenseData.ContainsLicense(ProgramKey);
                if (!result)
                {
                    LicenseMessage = Resources.MSG_LicenseNotFound;
                }
            }
            else
            {
                result = false;
                LicenseMessage = Resources.MSG_ProgramKeyMissing;
            }

            return result;
        }

        /// <summary>
        /// Returns the first line that has at least two fields and whose first field parses to the
        /// key, or -1; unparsable lines are skipped.
        /// </summary>
        internal static int FindLineIndex(IReadOnlyList<string> demoLines, int licenseKey)
        {
            for (var index = 0; index < demoLines.Count; index++)
            {
                var parts = demoLines[index].Split(',');
                if (parts.Length > 1 && int.TryParse(parts[0], out var key) && key == licenseKey)
                {
                    return index;
                }
            }

            return -1;
        }

        private LicenseType GetLicense(int licenseKey, int year, int release)
        {
            var licenseData = _licenseData;
            var result = LicenseType.None;

            // Clears messages from any earlier run; a custom license containing the key then takes
            // precedence over the normal version check.
            LicenseMessage = "";
            if (CheckExpirationTime(DateTime.Now))
            {
                if (licenseData.IsCustom && licenseData.ContainsLicense(licenseKey))
                {
                    return GetCustomLicenseType(licenseKey, licenseData);
                }

                result = GetLicenseType(licenseKey, year, release);
            }
            else
            {
                // Beta-state licenses use a different expiry message; both show the expiry date.
                var message = licenseData.State.Equals(LicenseState.Beta) ? Resources.MSG_DemoLicenseExpired : Resources.MSG_LicenseExpired;
                AppendMessage(string.Format(message, licenseData.ExpirationRuntime.ToShortDateString()));
            }

            return result;
        }

        private LicenseType GetLicenseType(int licenseKey, int year, int release)
        {
            LicenseType type;

            if (_licenseData.TryGetLicense(licenseKey, out var item))
            {
                // The requested year is normalized before the comparison; a result of zero or more
                // means the license covers this year and release.
                year = LicenseYearNormalizer.To2DigitYear(year);
                if (item.CompareVersion(year, release) >= 0)
                {
                    type = _licenseData.IsDemo ? LicenseType.Demo : LicenseType.Full;
                }
                else
                {
                    // Example: release 3 with a normalized year of 24 gives "03/24".
                    var version = $"{release:00}/{year}";
                    var message = string.Format(_licenseData.IsSSV
                                                    ? Resources.MSG_ProgramInactiveSSV
                                                    : Resources.MSG_ProgramInactiveUpdate,
                                                item.Version, version);
                    AppendMessage(message + Resources.MSG_ProgramInactiveInfo);
                    type = LicenseType.Overage;
                }
            }
            else
            {
                // A key missing from the license data falls back to a demo check.
                type = LicenseType.Demo;
            }

            if (type == LicenseType.Demo)
            {
                if (_licenseData.State.Equals(LicenseState.Beta))
                {
                    licenseKey = DemoKey;
                }

                // Records the demo on first use because isSaveState is true; the type turns into
                // None if the period has ended.
                type = CheckDemo(licenseKey, DateTime.Now, false, true);
            }
            else if (type == LicenseType.Full)
            {
                // A full license removes any leftover demo line for the key.
                RemoveDemo(licenseKey);
            }

            return type;
        }

        /// <summary>
        /// Errors while initializing the custom license are added to LicenseMessage and give Demo
        /// instead of propagating.
        /// </summary>
        private LicenseType GetCustomLicenseType(int licenseKey, LicenseData licenseData)
        {
            try
            {
                licenseData.CustomLicense.Initialize(licenseKey);
                return licenseData.CustomLicense.IsProgramLicensed(licenseKey) ? LicenseType.Custom : LicenseType.Demo;
            }
            catch (Exception exception)
            {
                AppendMessage(exception.Message);
                AppendMessage(Resources.MSG_LicenseInit);
                return LicenseType.Demo;
            }
        }

        private static long GetDateTimeTicks(string part)
        {
            // A non-numeric field throws FormatException from Convert.ToInt64.
            var value = Convert.ToInt64(part);
            return DateTime.FromBinary(value).Ticks;
        }

        /// <summary>
        /// Creates the folder if needed; the folder and file names are fixed, so every instance run
        /// by the same Windows user shares one demo file.
        /// </summary>
        private string GetDemoFile()
        {
            var localAppData = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
            var path = System.IO.Path.Combine(localAppData, @"5a4cf8ca-080e-48f6-b512-229638b7ce10");
            if (!System.IO.Directory.Exists(path))
            {
                System.IO.Directory.CreateDirectory(path);
            }

            return System.IO.Path.Combine(path, @"71F8AED7-31EF-4ABA-BD80-9A4060A113B1");
        }

        /// <summary>
        /// With no line, the full 30-day span is returned; otherwise expiry minus checkTime, which
        /// turns negative once the demo has ended.
        /// </summary>
        private TimeSpan RemainingDemoTime(int licenseKey, DateTime checkTime)
        {
            var demoLines = ReadDemoLines();
            var index = FindLineIndex(demoLines, licenseKey);
            if (index >= 0)
            {
                var parts = demoLines[index].Split(',');
                var demoExpiry = GetDateTimeTicks(parts[2]);
                return new TimeSpan(demoExpiry - checkTime.Ticks);
            }

            return DemoTimeSpan;
        }

        private void RemoveDemo(int licenseKey)
        {
            var index = -1;

            var demoLines = ReadDemoLines();
            // Removes only the first matching line that has at least three fields, and rewrites
            // the file only when a line was removed.
            for (var i = 0; i < demoLines.Count && index < 0; i++)
            {
                var line = demoLines[i];
                var parts = line.Split(',');
                if (parts.Length >= 3)
                {
                    if (int.TryParse(parts[0], out var key) && (key == licenseKey))
                    {
                        index = i;
                    }
                }
            }

            if (index >= 0)
            {
                demoLines.RemoveAt(index);
                SaveDemoLines(demoLines);
            }
        }

        private List<string> ReadDemoLines()
        {
            // Returns the cached list itself, so callers that modify it and then save are changing
            // the cache as well.
            return _demoLines ?? DemoStorage.Load();
        }

        private void SaveDemoLines(List<string> demoLines)
        {
            try
            {
                // The cache is updated before the write, so later reads on this instance see the
                // new lines even when the write fails; I/O errors are logged and anything else is
                // rethrown.
                _demoLines = demoLines;
                DemoStorage.Save(demoLines);
            }
            catch (Exception e)
            {
                if (!ExceptionMerge.IsIoException(e))
                {
                    throw;
                }

                Logger.Error(e.ToString);
            }
        }
    }
}

/*
 * Stands in for the shell file-association lookups with an in-memory table that callers fill
 * through AddFakeData and empty through ClearFakeData. Extensions and command names are lowercased
 * both when stored and when looked up, so matching ignores case: after AddFakeData(".TXT",
 * "notepad.exe", "Text Document", "Open"), CanCommand("OPEN", ".txt") returns true.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zennelia.Common
{
    public class FakeFileExtensionHelper : IFileExtensionHelper
    {
        /// <summary>
        /// Keyed by lowercased extension, holding one entry per extension.
        /// </summary>
        private readonly Dictionary<string, ExtensionData> _extensions = new Dictionary<string, ExtensionData>();

        private class ExtensionData
        {
            public ExtensionData(string app, string appName, HashSet<string> canCommands)
            {
                App = app;
                AppName = appName;
                CanCommands = canCommands;
            }

            public string App { get; }
            public string AppName { get; }
            public HashSet<string> CanCommands { get; }
        }

        public void AddFakeData(string extension, string app, string appName, params string[] canCommand)
        {
            // Assigning through the indexer replaces any earlier entry for the same extension
            // instead of throwing, and repeated commands collapse into one in the set.
            _extensions[extension.ToLower()] =
                new ExtensionData(app, appName, canCommand.Select(s => s.ToLower()).ToHashSet());
        }

        public void ClearFakeData()
        {
            _extensions.Clear();
        }

        public bool TryGetDefaultApplicationForExtension(string extension, out string app)
        {
            _extensions.TryGetValue(extension.ToLower(), out var extensionData);
            var extensionApp = extensionData?.App;
            // False both for an unknown extension and for an entry stored with a null app.
            var result = extensionApp != null;
            app = extensionApp;
            return result;
        }

        public bool TryGetFriendlyDocNameForExtension(string extension, out string appName)
        {
            _extensions.TryGetValue(extension.ToLower(), out var extensionData);
            var extensionAppName = extensionData?.AppName;
            var result = extensionAppName != null;
            appName = extensionAppName;
            return result;
        }

        public bool CanCommand(string command, string extension)
        {
            return _extensions.TryGetValue(extension.ToLower(), out var extensionData) &&
                   extensionData.CanCommands.Contains(command.ToLower());
        }
    }
}

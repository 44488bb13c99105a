/*
 * Keeps demo lines in a plain text file, one entry per line. Save replaces the whole file, Load
 * returns every line, and Append adds one line at the end. Errors while loading are logged and
 * give an empty list, so a missing or unreadable file looks the same as having no demo entries.
 */
using Zennelia.Common;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Zennelia
{
    /// <summary>
    ///     Stores the demo lines in a simple text file (no locks)
    /// </summary>
    public class DemoTimeFileStorage : IDemoTimeStorage
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly string _fileName;

        public DemoTimeFileStorage(string fileName)
        {
            _fileName = fileName;
        }

        public void Save(IEnumerable<string> demoLines)
        {
            // Deleting first and then opening in append mode amounts to an overwrite; exceptions
            // here are not caught and reach the caller.
            if (File.Exists(_fileName))
            {
                File.Delete(_fileName);
            }

            using (var sw = new StreamWriter(_fileName, true))
            {
                foreach (var demoLine in demoLines)
                {
                    sw.WriteLine(demoLine);
                }
            }
        }

        public List<string> Load()
        {
            try
            {
                if (File.Exists(_fileName))
                {
                    return File.ReadAllLines(_fileName).ToList();
                }
            }
            catch (Exception exception)
            {
                Logger.Error(exception.ToString());
            }

            return new List<string>();
        }

        public bool Append(string line)
        {
            var result = true;

            // The writer is opened outside the try, so failing to open the file throws to the
            // caller instead of returning false.
            using (var sw = new StreamWriter(_fileName, true))
            {
                try
                {
                    sw.WriteLine(line);
                }
                catch (Exception exception)
                {
                    Logger.Error(exception.ToString());
                    // Only I/O-type errors make the result false; other write errors are logged
                    // but still reported as success.
                    if (ExceptionMerge.IsIoException(exception))
                    {
                        result = false;
                    }
                }
            }

            return result;
        }
    }
}

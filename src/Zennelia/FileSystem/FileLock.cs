using System;
using System.IO;

namespace Zennelia.FileSystem
{
    /// <summary>
    /// Represents a file lock.
    /// </summary>
    public class FileLock
    {
        /// <summary>
        /// Holds the file stream.
        /// </summary>
        private FileStream _lockStream;

        /// <summary>
        /// Holds the user file.
        /// </summary>
        private string _userFile;

        /// <summary>
        /// Creates a file lock.
        /// </summary>
        /// <param name="directory">Directory where file lock shall be put onto</param>
        /// <param name="lockFileName">Name of the lock file</param>
        public void Create(string directory, string lockFileName)
        {
            //Validate parameters
            if (!Directory.Exists(directory))
                throw new ArgumentException("Directory does not exist");

            //Only if the lock has not been acquired by ourselves yet
            if (_lockStream == null)
            {
                //Create lock file path
                var lockFile = System.IO.Path.Combine(directory, lockFileName);
                // The holder is recorded in a companion file named after the lock file with .user
                // appended.
                _userFile = lockFile + ".user";

                //Create file lock
                _lockStream = new FileStream(lockFile, FileMode.OpenOrCreate, FileAccess.ReadWrite);

                //Write to stream
                _lockStream.Flush();

                //Create user file
                CreateLockUser(_userFile);
            }
        }

        /// <summary>
        /// Creates a lock user
        /// </summary>
        /// <param name="userFile">Name of the user file</param>
        private void CreateLockUser(string userFile)
        {
            //Delete existing file
            if (System.IO.File.Exists(userFile))
                System.IO.File.Delete(userFile);

            //Create stream of the user file
            using (var sw = new StreamWriter(userFile))
            {
                //Write username to file
                var data = System.Environment.MachineName + " - " + System.Environment.UserName;
                // The holder is recorded as machine name and user name, separated by " - ".
                sw.WriteLine(data);

                //Close stream
                sw.Close();
            }

            //Save user file path
            _userFile = userFile;
        }

        /// <summary>
        /// Gets username of file lock owner
        /// </summary>
        /// <returns>file lock owner of a null when user name couln't be read</returns>
        public string GetUserName()
        {
            // Returns null until Create has run; the text read includes the line break written by
            // WriteLine.
            return _userFile == null ? null : GetUserName(_userFile);
        }

        /// <summary>
        /// Gets the username of a given filelock user filepath
        /// </summary>
        /// <param name="userFile">File that contains the username</param>
        /// <returns>Content of the user file or null when it doesn't exist</returns>
        private string GetUserName(string userFile)
        {
            string userName = null;

            //Check, if user file still exists
            if (System.IO.File.Exists(userFile))
            {
                //Create file reader
                using (var sr = new StreamReader(userFile))
                {
                    //Read user file
                    userName = sr.ReadToEnd();
                }
            }

            return userName;
        }

        /// <summary>
        /// Releases the file lock and deletes lock file.
        /// </summary>
        public void Release()
        {
            //Release lock file
            if (_lockStream != null)
            {
                //Get file name of file stream
                var file = _lockStream.Name;

                //Close file stream
                _lockStream.Close();

                //Delete lock file
                System.IO.File.Delete(file);

                //Set lock stream to null
                _lockStream = null;
            }

            //Delete user file
            if (_userFile != null && System.IO.File.Exists(_userFile))
                System.IO.File.Delete(_userFile);
        }

        /// <summary>
        /// Gets a flag that indicates whether lock could be established or not
        /// </summary>
        public bool IsLocked => _lockStream != null;
    }
}

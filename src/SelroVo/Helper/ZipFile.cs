/*
 * Extracts a zip archive with SharpZipLib's FastZip, either blocking or on a background task; both
 * paths go through UnzipInternal. That method stores the destination and entry count in fields,
 * which each new extraction overwrites and which the progress and completion handlers read later.
 * Callers learn the result from the return value and from OnUnpackCompleted and OnUnpackProgress,
 * which are raised only when subscribed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using SelroVo.IO;
using SelroVo.Logging;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;

namespace SelroVo.Helper
{
	public class ZipFile
	{
		private readonly string _zipFileName;
		private int _fileCount;
		private int _totalFileCount;
		private string _destinationFolder;
		private readonly bool _unpackToExistingFolder;

		// Events
		public event EventHandler<UnpackCompletedEventargs> OnUnpackCompleted;
		public event EventHandler<UnpackProgressEventargs> OnUnpackProgress;

		public ZipFile(string filename, bool unpackToExistingFolder = false)
		{
			_zipFileName = filename;
			_unpackToExistingFolder = unpackToExistingFolder;
		}

		/// <summary>
		/// A missing or zero-length file is invalid; the archive's contents are not checked.
		/// </summary>
		private bool ValidZipFile()
		{
			if (!File.Exists(_zipFileName))
			{
				return false;
			}
			var fi = new FileInfo(_zipFileName);
			if (fi.Length == 0)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Lists file entries only, skipping directories, and skips the validity check, so a
		/// missing archive throws.
		/// </summary>
		public List<string> GetFiles()
		{
			var lst = new List<string>();
			using (var zipfile = new ICSharpCode.SharpZipLib.Zip.ZipFile(_zipFileName))
			{
				foreach (ZipEntry zipEntry in zipfile)
				{
					if (zipEntry.IsFile)
					{
						lst.Add(zipEntry.Name);
					}
				}

				return lst;
			}
		}

		/// <summary>
		/// Counts every entry, directories included. An invalid file gives 0, and an unreadable
		/// archive is logged and rethrown as a new Exception.
		/// </summary>
		public int GetFileCount()
		{
			if (!ValidZipFile())
			{
				return 0;
			}

			try
			{
				using (var zipfile = new ICSharpCode.SharpZipLib.Zip.ZipFile(_zipFileName))
				{
					return Convert.ToInt32(zipfile.Count);
				}
			}
			catch (Exception ex)
			{
				var msg = string.Format("Open ZIP-File {0} failed", _zipFileName) + Environment.NewLine + ex.Message;
				Default.Error(msg);
				throw new Exception(msg);
			}
		}

		public bool Unzip(string destinationFolder)
		{
			return UnzipInternal(destinationFolder, false);
		}

		public void UnzipAsync(string destinationFolder)
		{
			UnzipInternal(destinationFolder, true);
		}

		/// <summary>
		/// In async mode it returns true once the task starts, and the outcome arrives only through
		/// OnUnpackCompleted. The synchronous path reports through the return value alone and
		/// raises no completion event.
		/// </summary>
		private bool UnzipInternal(string destinationFolder, bool async)
		{
			if (!ValidZipFile())
			{
				UnpackCompleted(new UnpackCompletedEventargs(false, "ZIP-File not found", destinationFolder, _zipFileName));
				Default.Error("ZIP-File not found");
				return false;
			}

			_destinationFolder = destinationFolder;
			_fileCount = 0;
			_totalFileCount = GetFileCount();

			try
			{
				bool exist = Directory.Exists(destinationFolder);
				// With unpackToExistingFolder set, the destination must already exist; otherwise a
				// missing folder is created.
				if ((!exist) && (_unpackToExistingFolder))
				{
					UnpackCompleted(new UnpackCompletedEventargs(false, Properties.Resources.UnpackDestinationFolderRequired, destinationFolder, _zipFileName));
					Default.Error(Properties.Resources.UnpackDestinationFolderRequired);
					return false;
				}
				if (!exist)
				{
					Directory.CreateDirectory(destinationFolder);
				}

				if (!async)
				{
					// Synchrous unpack
					try
					{
						var unpacker = new FastZip();
						unpacker.RestoreDateTimeOnExtract = true;
						unpacker.RestoreAttributesOnExtract = true;
						unpacker.ExtractZip(_zipFileName, destinationFolder, null);
					}
					catch (Exception iex)
					{
						Default.Error(iex);
						return false;
					}
				}
				else
				{
					// Asynchroner unpack
					string unpackError = null;
					var unpackTask = Task.Factory.StartNew(() =>
					     {
						     try
						     {
							     var events = new FastZipEvents();
							     events.ProcessFile = UnpackProgressZip;
							     var unpacker = new FastZip(events);
							     unpacker.RestoreDateTimeOnExtract = true;
							     unpacker.RestoreAttributesOnExtract = true;
							     unpacker.ExtractZip(_zipFileName, destinationFolder, null);
						     }
						     catch ( Exception iex )
						     {
							     Console.WriteLine(iex);
							     Default.Error(iex);
							     unpackError = iex.Message;
						     }

					     });

					var completedArgs = new UnpackCompletedEventargs(true, "unpack running", destinationFolder, _zipFileName);
					// unpackError is captured by both lambdas and read only after the task ends,
					// so a caught extraction error turns the event into a failure carrying its
					// message.
					unpackTask.ContinueWith(t => UnpackCompleted(unpackError == null ? completedArgs : new UnpackCompletedEventargs(false, unpackError, destinationFolder, _zipFileName)));
				}
			}
			catch ( Exception ex )
			{
				Files.DeleteFile(destinationFolder);
				UnpackCompleted(new UnpackCompletedEventargs(false, ex.Message, destinationFolder, _zipFileName));
				Default.Error(ex);
				return false;
			}

			return true;
		}

		/// <summary>
		/// The folder checked is the one from the last UnzipInternal call, while the event reports
		/// the folder and zip name carried in e.
		/// </summary>
		private void UnpackCompleted(UnpackCompletedEventargs e)
		{
			// Completed-Event
			if (OnUnpackCompleted == null)
			{
				return;
			}
			string msg;
			bool isSuccess;
			// Without a failure passed in, success is judged by whether the destination folder
			// exists, not by the files extracted.
			if (!Directory.Exists(_destinationFolder))
			{
				msg = "Zielverzeichnis nicht gefunden";
				isSuccess = false;
			}
			else
			{
				msg = "Alle Dateien ausgepackt";
				isSuccess = true;
			}

			// A failure passed in keeps its own message and stays a failure.
			if (!e.Successful)
			{
				msg = e.Message;
				isSuccess = false;
			}

			var args = new UnpackCompletedEventargs(isSuccess, msg, e.Folder, e.ZipFile);
			OnUnpackCompleted(this, args);
		}


		private void UnpackProgressZip(object sender, ScanEventArgs args)
		{
			if (OnUnpackProgress == null)
			{
				return;
			}
			_fileCount++;
			// Percent of processed files against the entry count: 3 of 8 gives 37.5, which
			// Convert.ToInt32 rounds to 38. The cap holds the value at 100.
			var value = Convert.ToInt32(Convert.ToDouble(_fileCount) / _totalFileCount * 100);
			if (value > 100)
			{
				value = 100;
			}

			var progressArgs = new UnpackProgressEventargs(value, args.Name);
			OnUnpackProgress(this, progressArgs);

		}
	}
}

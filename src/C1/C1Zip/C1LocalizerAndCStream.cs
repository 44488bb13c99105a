using System;
using System.IO;
using System.Collections;
using System.Globalization;
using System.Security.Cryptography;

namespace C1.C1Zip
{
    #region localization

    /// <summary>
    /// Used to localize strings.
    /// </summary>
    internal class C1Localizer
    {
        /// <summary>
        /// Built lazily on the first lookup and never rebuilt afterwards.
        /// </summary>
        static System.Collections.Hashtable _ht;

        /// <summary>
        /// Prevent instances of this class from being created. This is a utility class. Use it's static methods instead.
        /// </summary>
        private C1Localizer() { }

        /// <summary>
        /// Returns the localized version of a string, or the string itself when no translation is registered for the current culture.
        /// </summary>
        /// <param name="stringToLocalize">String to localize.</param>
        /// <returns>Localized string.</returns>
        internal static string GetString(string stringToLocalize)
        {
            if (null == _ht)
            {
                InitHashTable();
            } // if

            // Get appropriate localized string.
            string locString = _ht[stringToLocalize] as string;

            // If no appropriate localized string found, the locString should contain original string.
            return null == locString ? stringToLocalize : locString;
        }

        /// <summary>
        /// This function initializes C1Localizer's HashTable with strings that will be localized for Japanese.
        /// </summary>
        internal static void InitHashTable()
        {
            _ht = new System.Collections.Hashtable();

            // The culture is read only once, so the culture in effect at the first lookup decides
            // the language for the rest of the process. For any culture not starting with "ja" the
            // table stays empty, and every string is returned unchanged.
            if (System.Globalization.CultureInfo.CurrentCulture.Name.StartsWith("ja"))
            {
                _ht.Add("Bad parameters in call to Adler.update.", "Adler.update 呼び出しにおける不正なパラメータです。");
                _ht.Add("Bad parameters in call to CRC32.update.", "CRC32.update 呼び出しにおける不正なパラメータです。");
                _ht.Add("baseStream must be writable stream.", "baseStream は書き込み可能なストリームでなければなりません。");
                _ht.Add("C1ZStreamReader needs a readable stream.", "C1ZStreamReader には読み込み可能なストリームが必要です。");
                _ht.Add("Cannot find entry '{0}'.", "エントリ'{0}'を見つけることができません。");
                _ht.Add("Cannot overwrite hidden file.", "隠しファイルに上書きできません。");
                _ht.Add("Cannot overwrite read-only file.", "読み取り専用のファイルに上書きできません。");
                _ht.Add("Cannot overwrite system file.", "システムファイルに上書きできません。");
                _ht.Add("Can't add a zip file to itself.", "Zip ファイルにそれ自身を追加できません。");
                _ht.Add("Can't extract entry over parent zip file.", "親の Zip ファイル外にエントリを抽出できません。");
                _ht.Add("Can't write data after call to Finish().", "Finish() 呼び出しの後にデータを書き込むことはできません。");
                _ht.Add("Central dir not found.", "中央のディレクトリが見つかりません。");
                _ht.Add("Compression method not supported by C1Zip.", "C1Zip がサポートしない圧縮方法です。");
                _ht.Add("Disk spanning not supported.", "ディスク分割機能はサポートしていません。");
                _ht.Add("Error deflating: ", "deflate 中のエラーです。");
                _ht.Add("Error extracting entry from Zip file.", "Zip ファイルからのエントリの抽出エラーです。");
                _ht.Add("Error inflating: ", "inflate 中のエラーです。");
                _ht.Add("Error reading data from Zip file (file may be corrupted).", "Zip ファイルからのデータ読み込みエラーです（ファイルが壊れています）。");
                _ht.Add("Error writing data to Zip file (file may be corrupted).", "Zip ファイルへのデータ書き込みエラーです（ファイルが壊れています）。");
                _ht.Add("Failed to initialize compressed stream.", "圧縮されたストリームの初期化に失敗しました。");
                _ht.Add("File not found: '{0}'.", "ファイルが見つかりません: '{0}'");
                _ht.Add("Invalid destination folder: ", "展開先フォルダが不正です。");
                _ht.Add("Invalid index or entry name.", "インデックスまたはエントリ名が不正です。");
                _ht.Add("Invalid password: can't decrypt data.", "パスワードが不正です：データを復号化できません。");
                _ht.Add("Password not set: can't decrypt data.", "パスワードが設定されていません：データを復号化できません。");
                _ht.Add("Read not supported.", "読み込みはサポートされていません。");
                _ht.Add("Seek not supported. ", "シークはサポートされていません。");
                _ht.Add("SetLength not supported.", "SetLength はサポートされていません。");
                _ht.Add("This is not a Zip file (wrong signature).", "これは Zip ファイルではありません（不正な署名）。");
                _ht.Add("Write not supported.", "書き込みはサポートされていません。");
                _ht.Add("Zip file format unrecognized (bytesBeforeZip != 0).", "Zip ファイルの書式が認識できません（bytesBeforeZip が０ではありません）");
                _ht.Add("Zip file is corrupted (wrong comment size).", "Zip ファイルが壊れています（不正なコメントサイズ）。");
                _ht.Add("Zip file is corrupted (wrong entry comment size).", "Zip ファイルが壊れています（不正なエントリコメントのサイズ）。");
                _ht.Add("Zip file is corrupted (wrong entry headers).", "Zip ファイルが壊れています（不正なエントリヘッダ）。");
                _ht.Add("Zip file is corrupted (wrong entry name size).", "Zip ファイルが壊れています（不正なエントリ名のサイズ）。");
                _ht.Add("Zip file is corrupted (wrong header size).", "Zip ファイルが壊れています（不正なヘッダサイズ）。");
            } // if
        } // InitHashTable()
    } // C1Localizer
    #endregion

    #region CStream

    /// <summary>
    /// Used to write a file into a C1ZipFile entry via the C1ZipFile.FileStreamForWriting method.
    /// </summary>
    internal class CStream : C1ZStreamWriter
    {
        C1ZipFile _c1zip;       // C1ZipFile object that is being currently c1zip'ed (by FileStreamForWriting).
        string _tempFilename;   // Filename of the temporary file.
        string _entryName;
        string _srcName;        // File or folder the entry is made from (its attributes are kept), or null.
        bool _cancelled;
        bool _closed;
        DateTime _lastModified;

        /// <summary>
        /// This constructor should be only used internally by registered C1ZipFile object.
        /// </summary>
        internal CStream(C1ZipFile c1zip, string entryName, string srcName, DateTime lastModified, bool memBased)
        {
            System.IO.Stream stream;

            if (memBased)
            {
                _tempFilename = null;
                stream = new MemoryStream();
            }
            else
            {
                // A temp file name set on the zip object wins. Otherwise the system creates an
                // empty temp file, which FileMode.Create then truncates and reopens.
                _tempFilename = c1zip.TempFileName;
                if (_tempFilename == null || _tempFilename.Length == 0)
                    _tempFilename = System.IO.Path.GetTempFileName();
                // FileShare.None keeps other handles off the buffer file until Close deletes it.
                stream = new System.IO.FileStream(_tempFilename, System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite, System.IO.FileShare.None);
            }

            InitCStream(c1zip, entryName, srcName, lastModified, stream);
        }

        /// <summary>
        /// Initializes the stream parameters.
        /// </summary>
        /// <param name="c1zip">C1ZipFile to which the compressed stream will be saved.</param>
        /// <param name="entryName">Relative path of the desired entry inside the zip file.</param>
        /// <param name="srcName">File or folder the entry is made from, or null.</param>
        /// <param name="lastModified">Last modified time of the entry.</param>
        /// <param name="baseStream">Stream that receives the compressed data.</param>
        private void InitCStream(C1ZipFile c1zip, string entryName, string srcName, DateTime lastModified, System.IO.Stream baseStream)
        {
            this._c1zip = c1zip;
            this._srcName = srcName;
            this._entryName = entryName;
            this._cancelled = false;
            this._lastModified = lastModified;

            InitC1ZStreamWriter(baseStream, c1zip.CompressionLevel, false, true);
            // The writer must not close the buffer itself. Close still reads it back after
            // base.Close, and closes it in its own finally block.
            OwnsBaseStream = false;
        } // InitCStream()

        /// <summary>
        /// Marks the stream as cancelled.
        /// </summary>
        public void Cancel()
        {
            _cancelled = true;
        }

        /// <summary>
        /// Finishes writing the source stream and adds it as an entry to the zip file.
        /// </summary>
        public override void Close()
        {
            // Dispose after Close calls Close again: the entry is added only once.
            if (_closed) return;
            _closed = true;
            // The base class is closed first so that all compressed bytes are in the buffer before
            // they are copied into the archive.
            try
            {
                base.Close();

                // A cancelled stream adds nothing to the archive, but its buffer is still closed
                // and any temp file deleted.
                if (!_cancelled)
                {
                    BaseStream.Position = 0;
                    AddEntry();
                }
            }
            finally
            {
                BaseStream.Close();
                // Only the temp-file buffer leaves a file behind. This runs on success, cancel and
                // failure alike.
                if (BaseStream is System.IO.FileStream)
                    System.IO.File.Delete(_tempFilename);
            }
        }

        /// <summary>
        /// Adds the current stream as an entry to its associated C1ZipFile.
        /// </summary>
        private void AddEntry()
        {
            C1ZipEntry entry = new C1ZipEntry(_c1zip);
            entry.InitEntryEditMode(_srcName, _entryName, _lastModified);

            // An existing entry with the same name is removed first, so the archive never keeps
            // two entries under one name.
            int pos = _c1zip.Entries.IndexOf(entry.FileName);
            if (pos >= 0)                                            // we are overwriting
                _c1zip.RemoveEntry(pos);            //              old entry

            System.IO.Stream strm = null;
            try
            {
                strm = _c1zip.FileStreamForReading(_c1zip.FileName);
                _c1zip.Entries.Add(entry);

                // The new local header starts right after the existing entry data. Truncating
                // there drops the old trailer, which is written again at the end.
                entry._offset = _c1zip._cdirOffsetBytes;
                strm.SetLength(_c1zip._prefixSize + entry._offset);

                // make room for the header of this file
                entry._sizeCompressed = SizeCompressedLong + (entry.IsEncrypted ? 12 : 0);
                // These sizes are provisional. The header is written now only so that the data
                // lands after it, and it is rewritten below once the final values are known.
                entry._sizeUncompressed = SizeUncompressedLong;

                strm.Position = _c1zip._prefixSize + entry._offset;
                entry.WriteLocalFileHeader(strm);

                // copy data to the zip file
                System.IO.Stream source = this.BaseStream;
                source.Position = 0;

                if (entry.IsEncrypted)
                {
                    C1ZipReaderFileStream c1crypt = new C1ZipReaderFileStream(entry, strm);

                    // first we write the header!
                    byte[] header = new byte[12];
                    // The last header byte is the high byte of the DOS time: the entry has a
                    // data descriptor (gflag bit 3), and the reader checks that byte.
                    long encryptKey = (long)(ushort)entry._fileTime << 16;

                    // WriteCrypthead fills the 12-byte encryption header. The header is written to strm
                    // directly, and only the entry data passes through c1crypt.
                    c1crypt.WriteCrypthead(encryptKey, header);
                    strm.Write(header, 0, header.Length);

                    C1ZipFile.CopyStream(c1crypt, source, source.Length);
                    // For encrypted entries the stored compressed size includes the 12-byte
                    // header.
                    entry._sizeCompressed = SizeCompressedLong + 12;
                }
                else
                {
                    C1ZipFile.CopyStream(strm, source, source.Length);
                    entry._sizeCompressed = SizeCompressedLong;
                }

                entry._sizeUncompressed = SizeUncompressedLong;
                // The CRC is taken from the writer's Checksum after all data has been written.
                entry._crc = Checksum;

                // This second header write, with final sizes and CRC, overwrites the first in
                // place. It relies on the header having the same length both times, since the
                // entry data follows it directly.
                strm.Position = _c1zip._prefixSize + entry._offset;
                entry.WriteLocalFileHeader(strm);

                strm.Position = strm.Length;

                // An entry flagged with a data descriptor (gflag bit 3) gets one after its data.
                if (entry.HasDataDescriptor)
                {
                    System.IO.BinaryWriter bw = new System.IO.BinaryWriter(strm);
                    bw.Write(0x08074b50);
                    bw.Write(entry._crc);
                    bw.Write((uint)entry._sizeCompressed);
                    bw.Write((uint)entry._sizeUncompressed);
                    bw.Flush();
                }

                // The trailer goes after the new entry's data.
                _c1zip.WriteCentralDirectory(strm);
            } finally
            {
                // The archive stream is released even when writing fails.
                _c1zip.CloseStream(strm);
            }
        } // AddEntry()
    } // CStream
    #endregion
}

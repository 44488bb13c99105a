using Microsoft.Win32;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;

namespace Zennelia.Common
{
    /// <summary>
    /// Starts the FL.CustomerFeedback tool that shall gather feedback from the user.
    /// </summary>
    public class FeedbackSender
    {
        /// <summary>
        /// Starts the FL.CustomerFeedback tool that shall gather feedback for the given program.
        /// </summary>
        /// <param name="programShortName">The ID (short name) of the program that the user wants to send feedback for. E.g. "fl/3".</param>
        public static void SendFeedback(string programShortName)
        {
            var program = ProgramList.Instance.FromName(programShortName);
            // FromName yields null for short names this list does not know.
            if (program == null)
            {
                // Older versions of the Starter might request feedback for programs unknown to this version of the Common lib.
                throw new OperationFailedException("Unknown program " + programShortName);
            }

            SendFeedback(program.Key);
        }

        /// <summary>
        /// Starts the FL.CustomerFeedback tool that shall gather feedback for the given program.
        /// </summary>
        /// <param name="programKey">The key of the program that the user wants to send feedback for. E.g. "287".</param>
        public static void SendFeedback(int programKey)
        {
            var feedbackExe = Path.Combine(Environment.ReleasePath, "FL.CustomerFeedback.exe");
            // The tool receives this process's ID and the program key as its two arguments.
            var myProcessId = Process.GetCurrentProcess().Id;

            var startInfo = new ProcessStartInfo(feedbackExe, $"{myProcessId} {programKey}");

            using (var proc = Process.Start(startInfo))
            {
                // Blocks the calling thread until the feedback tool exits. Process.Start can
                // return null when no new process was started.
                proc?.WaitForExit();
            }
        }
    }
}
namespace Zennelia.Common
{
    using Microsoft.Win32;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// This class helps to find the full application path for DC extensions (like Word or Excel) using the windows registry.
    /// Technically, this reads the default application for a particular extension from the windows registry.
    /// </summary>
    public class DCExtensionsFromRegistry : IDCExtensionServices
    {
        /// <summary>
        /// Reads the full application path for the given DC extension (like Word or Excel) using the windows registry.
        /// </summary>
        /// <param name="ext">The extension type string (i.e. ".docx").</param>
        /// <returns>The full application path of the installed application.</returns>
        public string GetDCApplicationPath(string ext)
        {
            using (RegistryKey key = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(ext))
            {
                if (key == null) return null;

                // An empty name reads the key's default value, which holds the ProgID for an
                // extension key.
                var docId = key.GetValue("") as string;
                if (string.IsNullOrEmpty(docId)) return null;

                // The editing server path lives under the ProgID key, not under the extension key.
                // Each missing step returns null.
                string keyPath = docId + @"\protocol\StdFileEditing\server";

                using (RegistryKey serverKey = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(keyPath))
                {
                    if (serverKey == null) return null;

                    string executable = serverKey.GetValue("") as string;
                    return string.IsNullOrEmpty(executable) ? null : executable;
                }
            }
        }

        /// <summary>
        /// Reads all extensions from the windows registry that are useable for DC (as configured by the user in the windows settings).
        /// </summary>
        /// <returns>An mapping dicitionary of the extension string (key) to full application path (value).</returns>
        public Dictionary<string, string> GetDCExtensionsToApplicationMapping()
        {
            var subDirs = from x in Microsoft.Win32.Registry.ClassesRoot.GetSubKeyNames()
                          where IsDCCandidate(x)
                          select x;

            // Keys come from GetSubKeyNames and are unique. A value is null when the extension has
            // no StdFileEditing server entry.
            return subDirs.ToDictionary(ext => ext, ext => GetDCApplicationPath(ext));

            bool IsDCCandidate(string ext)
            {
                using RegistryKey key = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(ext);

                if (key == null) return false;

                var docId = key.GetValue("") as string;

                if (string.IsNullOrEmpty(docId)) return false;

                // Only ProgIDs starting with "DC" and ending with ".Dokument" count. The
                // comparison is case-sensitive.
                return docId.StartsWith("DC") && docId.EndsWith(".Dokument");
            }
        }
    }
}
namespace Zennelia.Common
{
    using Zennelia.Xml;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml;
    using System.Xml.XPath;

    /// <summary>
    /// List of possible program licenses of the paket.
    /// </summary>
    public class OptionList
    {
        private const string TagLicense = "License";
        private static OptionList _instanceList;

        public static OptionList CreateInstance()
        {
            // Loaded once on first call. Later calls return the cached list even if the file
            // changes.
            if (_instanceList == null)
            {
                try
                {
                    _instanceList = LoadFromFlKeys();
                }
                catch (Exception ex)
                {
                    // Exceptions not matching this condition are rethrown unchanged. On any
                    // failure _instanceList stays null, so the next call tries to load again.
                    if (ExceptionMerge.IsIoException(ex) && ExceptionMerge.IsXmlException(ex))
                        throw new OperationFailedException(Properties.Resources.MSG_LoadClientInfoFailed, ex);
                    throw;
                }
            }
            return _instanceList;
        }

        /// <summary>
        /// Loads the license key file. It looks first in the environment ExePath,
        /// then in the environment ReleasePath.
        /// </summary>
        private static OptionList LoadFromFlKeys()
        {
            OptionList result = new OptionList();
            // The file next to the executable takes precedence. If neither exists, Load reports
            // the ReleasePath location as missing.
            string path = Path.Combine(Zennelia.Environment.ExePath, FileNames.FlKeysXml);
            if (!File.Exists(path))
                path = Path.Combine(Zennelia.Environment.ReleasePath, FileNames.FlKeysXml);

            result.Load(path);
            return result;
        }

        /// <summary>
        /// List of possible program licenses of the paket.
        /// </summary>
        internal OptionList() { }

        /// <summary>
        /// Available program licenses of the paket.
        /// </summary>
        public List<OptionItem> OptionsList { get; internal set; }

        /// <summary>
        /// Returns true if a program with the given key is contained in the current license.
        /// </summary>
        public bool Contains(int key)
        {
            // OptionsList is null until Read has run. Until then Contains returns false and the
            // indexers return null.
            return OptionsList != null && OptionsList.Any(x => x.Key == key);
        }

        /// <summary>
        /// Returns true if a program with the given key is contained in the current license.
        /// </summary>
        public bool Contains(string shortName)
        {
            return OptionsList != null && OptionsList.Any(x => x.ShortName == shortName);
        }

        /// <summary>
        /// Returns the program license with the given key. Returns null if the program is not contained.
        /// </summary>
        public OptionItem this[int key]
        {
            get
            {
                return OptionsList?.FirstOrDefault(x => x.Key == key);
            }
        }

        /// <summary>
        /// Returns the program license with the given key. Returns null if the program is not contained.
        /// </summary>
        public OptionItem this[string shortName]
        {
            get
            {
                return OptionsList?.FirstOrDefault(x => x.ShortName == shortName);
            }
        }

        /// <summary>
        /// Loads program licenses from the given file.
        /// </summary>
        public void Load(string fileName)
        {
            if (!File.Exists(fileName))
                throw new OperationFailedException(string.Format(Properties.Resources.MSG_FileMissing, fileName));

            XmlDocument xmlDoc = new XmlDocument();
            // Without a resolver, DTDs and external entities referenced by the file are not
            // fetched.
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(fileName);
            // The root element must be Zennelia with a LicenseList child.
            XmlNode licenseList = xmlDoc.SelectSingleNode("Zennelia/LicenseList");
            Read(licenseList);
        }

        /// <summary>
        /// Reads all program licenses from the license node.
        /// </summary>
        internal void Read(XmlNode licenseList)
        {
            XmlNodeList nodes = licenseList.SelectNodes(TagLicense);
            if (nodes == null)
                OptionsList = new List<OptionItem>(); // Die Liste muss zuweisbar bleiben, auch wenn sie keinen Eintrag enthält ;)
            else
            {
                // Entries keep document order. Duplicate keys or short names are kept, and lookups
                // return the first match.
                OptionsList = new List<OptionItem>(nodes.Count);
                foreach (XmlNode licence in nodes)
                {
                    OptionItem opt = new OptionItem();
                    opt.Read(licence);
                    OptionsList.Add(opt);
                }
            }
        }

        /// <summary>
        /// Program license that can be owned.
        /// </summary>
        public class OptionItem
        {
            #region Field Names

            private const string TagKey = "Key";
            private const string TagShortName = "ShortName";
            private const string TagVersion = "Version";
            private const string TagName = "Name";
            private const string TagDefault = "Default";

            #endregion

            /// <summary>
            /// Program key (internal ID).
            /// </summary>
            public int Key { get; internal set; }

            /// <summary>
            /// Program short name which is displayed in Explorer. E.g. fl/1
            /// </summary>
            public string ShortName { get; internal set; }

            /// <summary>
            /// Program version. E.g. 3.2019/2.0
            /// </summary>
            public string Version { get; internal set; }

            /// <summary>
            /// Program full name which is displayed in Explorer. E.g. Flächen & Funktionen
            /// </summary>
            public string Name { get; internal set; }

            /// <summary>
            /// Reads program license from the license node.
            /// </summary>
            internal void Read(XmlNode xmlNode)
            {
                Key = xmlNode.GetChildNodeValue(TagKey, -1);
                ShortName = xmlNode.GetChildNodeValue(TagShortName, string.Empty);
                Version = xmlNode.GetChildNodeValue(TagVersion, "##/##");
                // The display name sits in the Default child of a nested Name element, not
                // directly on the License node.
                var nameNode = xmlNode.SelectSingleNode(TagName);
                Name = nameNode.GetChildNodeValue(TagDefault, string.Empty);
            }
        }
    }
}
namespace Zennelia.Common
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;

    public static class PositionsSideFilesExtensions
    {
        public static string GetFileName(this PositionSideFiles files)
        {
            // Only single members map to a file name. Zero or combined flags throw
            // ArgumentException, so split combined values with GetUniqueFlags first.
            switch (files)
            {
                case PositionSideFiles.LoadComp: return "0.loadcomp";
                case PositionSideFiles.OutCtrl: return "0.outctrl";
                case PositionSideFiles.UserMat: return "0.posmats.xml";
                case PositionSideFiles.Remarks: return "0.remarks.xml";
                default:
                    throw new ArgumentException("GetName requires a single valid enum member of PositionsSideFiles.");
            }
        }

        /// <summary>
        /// Gibt an, ob eine PositionsSideFiles Beilage im angegebenen Verzeichnis existiert.
        /// </summary>
        public static bool ExistsIn(this PositionSideFiles file, string directory)
        {
            // Accepts only a single flag, because GetFileName throws for combined values.
            string sidefile = Path.Combine(directory, file.GetFileName());
            return File.Exists(sidefile);
        }

        /// <summary>
        /// Zerlegt PositionSideFiles in eine Aufzählung einzelner PositionSideFiles.
        /// </summary>
        public static IEnumerable<PositionSideFiles> GetUniqueFlags(this PositionSideFiles @this)
        {
            // Enum.GetValues returns members sorted by unsigned value, so flag only ever climbs
            // through powers of two. A member is yielded only if it is a single bit and that bit
            // is set in @this. With members 1, 2, 3, 4 and @this = 5, the result is 1 then 4: 3 is
            // skipped because flag jumps from 2 to 4, and a zero member never matches since flag
            // starts at 1.
            ulong flag = 1;
            foreach (PositionSideFiles value in Enum.GetValues(typeof(PositionSideFiles)).Cast<PositionSideFiles>())
            {
                ulong bits = Convert.ToUInt64(value);
                while (flag < bits)
                {
                    flag <<= 1;
                }

                if (flag == bits && @this.HasFlag(value))
                {
                    yield return value;
                }
            }
        }
    }
}
namespace Zennelia.Common
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Text;

    public static class ProcessStartInfoExtensions
    {
        public static void IncludeFiles(this ProcessStartInfo @this, string directory, PositionSideFiles sideFiles)
        {
            string includeArgs = CreateIncludeFileArgs(directory, sideFiles, filename =>
                File.Exists(Path.Combine(directory, filename)));

            @this.Arguments += includeArgs;
        }

        /// <summary>
        /// checkFile decides which file names are included. IncludeFiles passes a File.Exists test
        /// against directory.
        /// </summary>
        internal static string CreateIncludeFileArgs(string directory, PositionSideFiles sideFiles, Func<string, bool> checkFile)
        {
            var sb = new StringBuilder();
            var anyAdded = false;
            void addIfExists(string filename)
            {
                if (checkFile(filename))
                {
                    sb.Append(";" + filename);
                    anyAdded = true;
                }
            }

            // Builds one quoted argument like ` /i "dir;0.loadcomp;0.remarks.xml"`. The leading
            // space separates it from existing arguments, and the quotes keep spaces in the
            // directory together. File names follow enum value order.
            sb.Append(@" /i """ + directory);
            foreach (var flag in sideFiles.GetUniqueFlags())
            {
                addIfExists(flag.GetFileName());
            }

            // When no side file passes checkFile, the whole switch is dropped, so the caller's
            // arguments stay unchanged rather than getting a bare directory.
            if (!anyAdded)
            {
                return ""; // Keine Suchdateien gefunden.
            }
            sb.Append(@"""");
            return sb.ToString();
        }
    }
}
namespace Zennelia.Common
{
    using Zennelia.Properties;
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.IO;
    using System.Windows.Forms;

    /// <summary>
    /// Verwaltet die Zennelia-Programm-Icons. Sie werden leider in unserer Anwendung an mehreren Stellen
    /// adhoc geladen. Dieser Manager konzentriert alle notwendigen Ressourcen-Zugriffe in einer Stelle.
    /// Sowohl einzelne Icons (Bitmaps) als auch ImageLists werden dabei vorgehalten.
    /// </summary>
    public class ProgramIconManager : IDisposable
    {
        private Image _iconFlNewScaledSmall;
        private Image _iconFlNewScaledLarge;
        private static ProgramIconManager _instance;
        private bool _listsAreInitialized;
        private float _autoScale = 1f;
        private bool _noProgramIconWasLoadedYet = true;
        private bool _isAutoScale;

        private ImageList _scaledImageListSmall;
        private ImageList _scaledImageListLarge;

        public const int IconSizeSmall = 16;
        public const int IconSizeLarge = 32;

        /// <summary>
        /// The scaled small image. Will return the regular IconFlNewSmall if AutoScale is 1.
        /// </summary>
        public Image IconFlNewScaledSmall { get => _iconFlNewScaledSmall ?? IconFlNewSmall; }

        /// <summary>
        /// The scaled large image. Will return the regular IconFlNewLarge if AutoScale is 1.
        /// </summary>
        public Image IconFlNewScaledLarge { get => _iconFlNewScaledLarge ?? IconFlNewLarge; }

        /// <summary>
        /// The current autoscale value. Will return the value given in <see cref="SetAutoScale"/>.
        /// </summary>
        public float AutoScale { get => _autoScale; }

        public static ProgramIconManager Instance
        {
            get { return _instance ?? (_instance = new ProgramIconManager()); }
        }

        /// <summary>
        /// Das neue kleine Zennelia-Logo.
        /// </summary>
        public Image IconFlNewSmall { get; } = Resources.FlNeuSmall;

        /// <summary>
        /// Das neue große Zennelia-Logo.
        /// </summary>
        public Image IconFlNewLarge { get; } = Resources.FlNeuLarge;

        private ProgramIconManager()
        {
        }

        /// <summary>
        /// After this call, SetAutoScale throws.
        /// </summary>
        internal bool SomeProgramIconWasLoaded() => _noProgramIconWasLoadedYet = false;

        /// <summary>
        /// Sets the AutoScale value. This is the minimum amount of rescaling all images will gain.
        /// </summary>
        /// <param name="autoScale">The new AutoScale value</param>
        public void SetAutoScale(float autoScale)
        {
            // Once SomeProgramIconWasLoaded has run, the scale is fixed and this throws
            // InvalidOperationException.
            if (!_noProgramIconWasLoadedYet) throw new InvalidOperationException($"{nameof(SetAutoScale)} muss vor dem ersten Laden eines ProgramIcons gerufen werden.");

            _autoScale = autoScale;
            // Scales within 0.01 of 1 count as unscaled, so images are not resampled. _autoScale
            // still keeps the exact value for the ImageList sizes, e.g. 1.005 gives (int)(32 *
            // 1.005) = 32.
            _isAutoScale = Math.Abs(autoScale - 1) > 0.01;

            _iconFlNewScaledSmall = AutoScaleImage(IconFlNewSmall);
            _iconFlNewScaledLarge = AutoScaleImage(IconFlNewLarge);
        }

        /// <summary>
        /// Loads the ImageLists with all Programs. The ImageLists and IconLists aren't loaded if not needed.
        /// </summary>
        public void LoadProgramIconLists()
        {
            // The lists are built once. The scale in effect at first access fixes their image
            // size, e.g. 1.3 gives 20 and 41 pixels because of truncation.
            if (_listsAreInitialized) return;
            _listsAreInitialized = true;

            var programList = ProgramList.Instance;
            var programDic = programList.Programms;

            _scaledImageListLarge = CreateImageList((int)(IconSizeLarge * _autoScale));
            var largeImages = _scaledImageListLarge.Images;

            _scaledImageListSmall = CreateImageList((int)(IconSizeSmall * _autoScale));
            var smallImages = _scaledImageListSmall.Images;

            if (_isAutoScale)
            {
                foreach (var program in programDic.Values)
                {
                    // Images are keyed by the program key as a decimal string, e.g. "287", so
                    // callers look them up by that key. ImageList resizes each added image to its
                    // ImageSize.
                    string programKey = program.Key.ToString();
                    largeImages.Add(programKey, program.IconScaledLarge);
                    smallImages.Add(programKey, program.IconScaledSmall);
                }
            }
            else
            {
                foreach (var program in programDic.Values)
                {
                    string programKey = program.Key.ToString();
                    largeImages.Add(programKey, program.IconLarge);
                    smallImages.Add(programKey, program.IconSmall);
                }
            }
        }

        public Image AutoScaleImage(Image image)
        {
            if (!_isAutoScale) return image;
            var size = image.Size;
            // Returns a new Bitmap the caller owns, with truncated sizes, e.g. 1.5 turns 16x16
            // into 24x24. When not scaling, the same instance comes back.
            return new Bitmap(image, (int)(size.Width * _autoScale), (int)(size.Height * _autoScale));
        }

        public ImageList ScaledImageListSmall
        {
            get
            {
                LoadProgramIconLists();
                return _scaledImageListSmall;
            }
        }

        public ImageList ScaledImageListLarge
        {
            get
            {
                LoadProgramIconLists();
                return _scaledImageListLarge;
            }
        }

        private static ImageList CreateImageList(int size)
        {
            return new ImageList
            {
                ColorDepth = ColorDepth.Depth16Bit,
                ImageSize = new Size(size, size),

                TransparentColor = Color.Transparent
            };
        }

        public void Dispose()
        {
            // Without scaling, the scaled fields hold the same instances as the base icons, so
            // those images are disposed twice.
            _iconFlNewScaledSmall?.Dispose();
            _iconFlNewScaledLarge?.Dispose();
            _scaledImageListSmall?.Dispose();
            _scaledImageListLarge?.Dispose();
            IconFlNewSmall?.Dispose();
            IconFlNewLarge?.Dispose();
        }
    }
}

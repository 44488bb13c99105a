/*
 * Reads the program list of a release folder from its FLKeys.xml and turns each entry into a
 * program object. Read walks the children of Zennelia/ProgramList and builds a ZenneliaProgram
 * from a Program element or a DCProgram from a DCProgram element. It skips any other element, then
 * sets the group id and output flag common to both. ZenneliaProgram takes its settings from its
 * element and resolves its icon and version through files in the release folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Xml;
using Zennelia.Xml;

namespace Zennelia.Common
{
    /// <summary>
    /// Liest die Programme eines Releases aus dessen FLKeys.xml. Neben der Liste der Lizenzen
    /// (Zennelia/LicenseList/License, siehe OptionList) enthält die Datei die Programmliste:
    /// <code>
    /// &lt;Zennelia&gt;
    ///   &lt;ProgramList&gt;
    ///     &lt;Program&gt;&lt;Key/&gt;&lt;ShortName/&gt;&lt;Version/&gt;&lt;Name&gt;&lt;Default/&gt;&lt;/Name&gt;&lt;FileName/&gt;
    ///       &lt;StartArguments/&gt;&lt;GroupId/&gt;&lt;Visible/&gt;&lt;DemoEnabled/&gt;&lt;HasOutput/&gt;&lt;IconFile/&gt;&lt;/Program&gt;
    ///     &lt;DCProgram&gt;&lt;Key/&gt;&lt;ShortName/&gt;&lt;RegistryName/&gt;&lt;GroupId/&gt;&lt;Visible/&gt;&lt;DemoEnabled/&gt;&lt;HasOutput/&gt;&lt;/DCProgram&gt;
    ///   &lt;/ProgramList&gt;
    /// &lt;/Zennelia&gt;
    /// </code>
    /// Ein Programm liegt im Ordner der FLKeys.xml; der Pfad eines DC-Programms steht in der Registry.
    /// </summary>
    public static class FLKeys
    {
        /// <summary>
        /// Die Programme des Release-Ordners, oder null, wenn der Ordner keine FLKeys.xml hat.
        /// </summary>
        public static IEnumerable<BaseProgram> Read(string releaseFolder)
        {
            // Read returns null, not an empty list, when there is no folder or no file, so callers
            // can tell a missing file from one without programs.
            if (string.IsNullOrEmpty(releaseFolder))
            {
                return null;
            }

            var fileName = Path.Combine(releaseFolder, FileNames.FlKeysXml);
            if (!System.IO.File.Exists(fileName))
            {
                return null;
            }

            // With XmlResolver set to null, external DTDs and entities referenced by the file are
            // not loaded.
            var xmlDoc = new XmlDocument { XmlResolver = null };
            // Malformed XML throws and is not caught here.
            xmlDoc.Load(fileName);

            var programs = new List<BaseProgram>();
            var nodes = xmlDoc.SelectNodes("Zennelia/ProgramList/*");
            if (nodes == null)
            {
                return programs;
            }

            foreach (XmlNode node in nodes)
            {
                BaseProgram program;
                // Element names are compared case-sensitively.
                if (node.Name == "Program")
                {
                    program = new ZenneliaProgram(node, releaseFolder);
                }
                else if (node.Name == "DCProgram")
                {
                    // The file path of a DC program comes from its registry name, not from the
                    // release folder.
                    var registryName = node.GetChildNodeValue("RegistryName", string.Empty);
                    program = new DCProgram(node.GetChildNodeValue("Key", -1),
                                            node.GetChildNodeValue("ShortName", string.Empty),
                                            DCProgram.GetFilePath(registryName),
                                            node.GetChildNodeValue("DemoEnabled", 0) == 1,
                                            node.GetChildNodeValue("Visible", 1) != 1,
                                            registryName);
                }
                else
                {
                    continue;
                }

                // When the child elements are missing, the group is 0 and the output flag is
                // false.
                program.GroupId = node.GetChildNodeValue("GroupId", 0);
                program.HasOutput = node.GetChildNodeValue("HasOutput", 0) == 1;
                programs.Add(program);
            }

            return programs;
        }
    }

    /// <summary>
    /// Ein Zennelia-Programm aus der FLKeys.xml.
    /// </summary>
    public class ZenneliaProgram : BaseProgram
    {
        private readonly string _fileName;

        internal ZenneliaProgram(XmlNode node, string directory)
        {
            // Key and DefaultKey start out equal. -1 marks a missing Key element.
            Key = DefaultKey = node.GetChildNodeValue("Key", -1);
            Name = node.GetChildNodeValue("ShortName", string.Empty);
            Version = node.GetChildNodeValue("Version", string.Empty);
            Description = node.SelectSingleNode("Name").GetChildNodeValue("Default", string.Empty);
            _fileName = node.GetChildNodeValue("FileName", string.Empty);
            StartArguments = node.GetChildNodeValue("StartArguments", string.Empty);
            IconFile = node.GetChildNodeValue("IconFile", string.Empty);
            // When the elements are missing, Visible is true and DemoEnabled is false.
            IsVisible = node.GetChildNodeValue("Visible", 1) == 1;
            IsDemoEnabled = node.GetChildNodeValue("DemoEnabled", 0) == 1;
            // The release folder, against which GetIcon resolves IconFile.
            Directory = directory;
        }

        internal override string FileName => _fileName;

        public override string BaseName => Path.GetFileNameWithoutExtension(_fileName);

        public override bool CanCreatePositions => CanStart && IsVisible;

        public override bool ShowInFSOLicenseOverview => IsVisible;

        /// <summary>
        /// Die Icon-Datei des Programms, sonst das Icon der Programmdatei; null, wenn beide fehlen.
        /// </summary>
        public override Image GetIcon(Size imageListImageSize)
        {
            // An empty IconFile goes straight to the icon of the program file.
            var iconFile = string.IsNullOrEmpty(IconFile) ? null : Path.Combine(Directory, IconFile);
            try
            {
                if (iconFile != null && System.IO.File.Exists(iconFile))
                {
                    // Image.FromFile keeps the file open until it is disposed, so a scaled copy is
                    // returned and the original is released.
                    using (var image = Image.FromFile(iconFile))
                    {
                        return new Bitmap(image, imageListImageSize);
                    }
                }

                if (System.IO.File.Exists(FilePath))
                {
                    // ExtractAssociatedIcon yields the icon associated with the file. Its bitmap
                    // is again copied at the requested size.
                    using (var icon = Icon.ExtractAssociatedIcon(FilePath))
                    using (var bitmap = icon?.ToBitmap())
                    {
                        return bitmap == null ? null : new Bitmap(bitmap, imageListImageSize);
                    }
                }
            }
            catch (Exception ex) when (ex is ArgumentException || ex is OutOfMemoryException || ExceptionMerge.IsIoException(ex))
            {
                // keine lesbare Icon-Datei: das gemeinsame Zennelia-Icon wird verwendet
            }

            // Reached when neither file exists or reading failed. Image.FromFile reports an
            // unreadable image as OutOfMemoryException, which is why that exception is among those
            // caught.
            return null;
        }

        /// <summary>
        /// Die Version mit dem Buchstaben des Patchstands der Programmdatei (wie
        /// Configuration.GetZenneliaVersion), z.B. "01/23B".
        /// </summary>
        public override string GetVersionWithPatch()
        {
            if (!System.IO.File.Exists(FilePath))
            {
                return Version;
            }

            // FilePrivatePart is the fourth part of the file version. Values 2 to 25 become
            // letters by ASCII code: 2 gives A (65), 3 gives B (66), 25 gives X (88). Values 0, 1
            // and 26 and above add no letter.
            var patch = FileVersionInfo.GetVersionInfo(FilePath).FilePrivatePart;
            return patch > 1 && patch < 26 ? Version + Convert.ToChar(patch + 63) : Version;
        }
    }
}

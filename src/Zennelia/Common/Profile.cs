/*
 * Keeps a user's window layout and settings as an XML document in memory, backed by a
 * per-application XML file in the directory named by Environment.UserPathCU. Two lazily created
 * shared instances exist, one named after the product and one named "AllApps". Both are built by
 * CreateProfile, which creates the directory when needed, loads the file, and starts over from an
 * empty document when the file is not well-formed XML. Load fills the Layout, Settings and
 * MarkerNames sections under the Profile root. The settings accessors walk backslash-separated
 * paths below Settings, while the layout accessors find a control by its chain of parent names
 * below Layout. Changes stay in memory until Save writes the whole document back to the file.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using Zennelia.Interfaces;
using Zennelia.Properties;

namespace Zennelia.Common
{
    /// <summary>
    /// Holds im mermory the User layout and settings data
    /// Data can form and to profile file (XML)
    /// using the singleton pattern
    /// </summary>
    public class Profile : IProfile
    {
        /// <summary>
        /// Product-named instance, created on first access to Instance. Exist reports whether that
        /// has happened without triggering creation.
        /// </summary>
        private static Profile _profile;
        private static Profile _allAppsProfile;

        /// <summary>
        /// One lock shared by both instance getters, so that each instance is created at most once
        /// even when several threads ask for it first at the same time.
        /// </summary>
        private static readonly object ProfileInstanceLock = new object();

        public static bool Exist
        {
            get { return _profile != null; }
        }

        public static Profile Instance
        {
            get
            {
                lock (ProfileInstanceLock)
                {
                    // The field is assigned only when creation succeeds. If it throws, _profile
                    // stays null and the next access tries again.
                    return _profile ?? (_profile = CreateAssemblyProfile());
                }
            }
        }

        public static Profile AllAppsInstance
        {
            get
            {
                lock (ProfileInstanceLock)
                {
                    // Backed by the file "AllApps.Settings.xml" in the same user directory as the
                    // product profile.
                    return _allAppsProfile ?? (_allAppsProfile = CreateProfile("AllApps"));
                }
            }
        }

        /// <summary>
        /// Each call builds a new Profile and caches nothing. For example, appName "Viewer" gives
        /// the file "&lt;UserPathCU&gt;\Viewer.Settings.xml". On return the profile is always
        /// loaded, so Settings, MarkerNames and the layout section are set.
        /// </summary>
        public static Profile CreateProfile(string appName)
        {
            string userPath = Environment.UserPathCU;
            // An IO failure while creating the user directory becomes an OperationFailedException
            // whose message points the user to the configuration.
            if (!Directory.Exists(userPath))
            {
                try
                {
                    Directory.CreateDirectory(userPath);
                }
                catch (Exception ex)
                    when (ExceptionMerge.IsIoException(ex))
                {
                    string message = Resources.ERR_ConfigUserPath + System.Environment.NewLine
                                     + Resources.MSG_ResolveWithZenneliaConfig;
                    throw new OperationFailedException(message);
                }
            }
            string filePath = Path.Combine(userPath, appName + ".Settings.xml");
            var profile = new Profile(filePath);            
            try
            {
                profile.Load();
            }
            catch (XmlException)
            {
                // A file that is not well-formed XML is deleted, and a new Profile is loaded in
                // its place. Because the file is gone, that Load only builds the empty sections,
                // so any stored settings are lost. A new object is used because the old document
                // may hold a partial load.
                File.Delete(filePath);
                profile = new Profile(filePath);
                profile.Load();
            }
            catch (Exception ex)
                when (ExceptionMerge.IsIoException(ex))
            {
                // IO failures while reading are reported with the original exception text placed
                // into the load-error message.
                string message = Facilities.ComposeMessage(Resources.MSG_ProfileLoadError, new string[] { ex.Message });
                throw new OperationFailedException(message);
            }
            return profile;
        }

        private static Profile CreateAssemblyProfile()
        {
            try
            {
                // The product name of the running application becomes the file name stem.
                return CreateProfile(Application.ProductName);
            }
            catch (Exception ex)
                when (ExceptionMerge.IsIoException(ex))
            {
                // Any IO exception that escapes CreateProfile is wrapped in a
                // configuration-problem message, and the original is kept as the inner exception.
                throw new OperationFailedException(Resources.MSG_ConfigurationProblem, ex);
            }
        }

        /// <summary>
        /// The single document that every XmlSection of this profile wraps. It is created once and
        /// only reloaded or cleared afterwards.
        /// </summary>
        private readonly XmlDocument _xmlDocument;
        private readonly object _loadLock = new object();
        private readonly object _saveLock = new object();        
        /// <summary>
        /// The section fields stay null until RootSection or Load first touches them. Settings and
        /// MarkerNames therefore return null on a profile that was never loaded.
        /// </summary>
        private XmlSection _rootSection;
        private XmlSection _layout;
        private XmlSection _settings;
        private XmlSection _markerNames;
        private readonly string _filePath;

        /// <summary>
        /// Only stores the path. Nothing is read from disk until Load.
        /// </summary>
        private Profile(string filePath)
        {
            _xmlDocument = null;
            _rootSection = null;
            _layout = null;
            _settings = null;
            _markerNames = null;
            _filePath = filePath;
            _xmlDocument = new XmlDocument();
        }

        public string FilePath
        {
            get { return _filePath; }
        }

        public XmlSection RootSection
        {
            get
            {
                // On first access, wraps the document and makes sure a "Profile" element exists.
                // The cached value is that child, so later accesses return the Profile element and
                // not the document itself.
                if (_rootSection == null)
                {
                    lock (_saveLock)
                    {
                        _rootSection = new XmlSection(_xmlDocument);
                    }
                    _rootSection = _rootSection.AssureChild("Profile");
                }
                return _rootSection;
            }
        }

        public XmlSection Settings
        {
            get
            {
                return _settings;
            }
        }

        public XmlSection MarkerNames
        {
            get
            {
                return _markerNames;
            }
        }

        public void Load()
        {
            lock (_loadLock)
            {
                // A missing file is not an error. The document stays empty and the sections below
                // are created fresh.
                if (File.Exists(_filePath))
                {
                    LoadFromXml(_filePath);
                }
                // AssureChild creates any missing section, so after Load all three fields are
                // non-null, even for a new or cleared file.
                _layout = RootSection.AssureChild("Layout");
                _settings = RootSection.AssureChild("Settings");
                _markerNames = RootSection.AssureChild("MarkerNames");
            }
        }

        private void LoadFromXml(string filePath)
        {
            _xmlDocument.Load(filePath);
            // Matches only when the document's root element is named Profile. Any other root
            // clears the whole document, so RootSection then builds a new Profile element.
            XmlNode profileNode = _xmlDocument.SelectSingleNode("Profile");
            //check for profile structure
            if (profileNode == null)
            {
                _xmlDocument.RemoveAll();
            }
        }

        /// <summary>
        /// Return the section with the name given - create it if not exists yet
        /// </summary>
        /// <param name="section"></param>
        /// <returns></returns>
        public XmlSection AssureSection(string section)
        {
            // Creates or finds the section directly under the Profile root. GetSection, by
            // contrast, works below Settings.
            return RootSection.AssureChild(section);
        }

        #region Settings

        /// <summary>
        /// Select a section by its name
        /// </summary>
        /// <param name="sectionName"></param>
        /// <returns></returns>
        private XmlSection Select(string sectionName)
        {
            // A null or empty name yields null. Otherwise each backslash-separated part is created
            // if missing: "Grid\Columns" gives Settings/Grid/Columns. Empty parts, as from
            // "Grid\\Columns", are skipped. Because of this, even reads add empty elements. Before
            // Load, _settings is null and so is the result.
            if (string.IsNullOrEmpty(sectionName))
            {
                return null;
            }
            string[] parts = sectionName.Split('\\');
            XmlSection currentSection = _settings;
            foreach (string s in parts)
            {
                if (currentSection != null && !string.IsNullOrEmpty(s))
                {
                    currentSection = currentSection.AssureChild(s);
                }
            }
            return currentSection;
        }

        public XmlSection GetSection(string sectionName)
        {
            return Select(sectionName);
        }

        /// <summary>
        /// Return a value from a section by its name
        /// </summary>
        /// <param name="sectionName"></param>
        /// <param name="keyName"></param>
        /// <param name="preset"></param>
        /// <returns></returns>
        public string GetValue(string sectionName, string keyName, string preset)
        {
            XmlSection section = Select(sectionName);
            if (section == null)
            {
                // Reached for an empty section name or an unloaded profile. The preset is returned
                // without touching the document.
                return preset;
            }
            return section.GetChild(keyName, preset);
        }

        /// <summary>
        /// Set a value in a section to a value
        /// </summary>
        /// <param name="sectionName"></param>
        /// <param name="keyName"></param>
        /// <param name="value"></param>
        public void SetValue(string sectionName, string keyName, string value)
        {
            XmlSection section = Select(sectionName);
            // An empty section name writes nothing, and no error is raised.
            section?.AssureChild(keyName, value);
        }

        public XElement GetXElement(string keyName)
        {
            // keyName is a path below Settings, as in Select. The section's outer XML is parsed
            // into a detached XElement, so editing the result does not change the profile.
            return XElement.Parse(Select(keyName).XmlNode.OuterXml);
        }

        public void SetXElement(XElement element)
        {
            // The element's local name picks the section below Settings. The section's children
            // are then replaced by the element's child nodes; the element's attributes are not
            // copied. For example, <Grid><Col/></Grid> sets the inner XML of Settings/Grid to the
            // text of <Col/>.
            string keyName = element.Name.LocalName;
            if (string.IsNullOrEmpty(keyName))
            {
                return;
            }
            XmlNode keyNode = Select(keyName).XmlNode;
            keyNode.InnerXml = string.Concat(element.Nodes().Select(n => n.ToString()));
        }

        public void DeleteSection(string sectionName)
        {
            XmlSection section = Select(sectionName);
            // RemoveAll empties the section's children and attributes but leaves the element
            // itself in the document.
            section?.XmlNode.RemoveAll();
        }

        public void Save()
        {
            if (_xmlDocument == null || string.IsNullOrEmpty(_filePath))
            {
                return;
            }
            // Serialises saves, and the same lock guards the first creation of the root section.
            lock (_saveLock)
            {
                FileStream myFs;
                // FileMode.Create truncates an existing file before writing. FileShare.Delete lets
                // other processes delete the file while it is open. If no stream can be obtained,
                // an access error is raised.
                if (!FileSystem.File.TryGetStream(_filePath, FileMode.Create, FileAccess.ReadWrite, FileShare.Delete,
                    out myFs))
                {
                    throw new OperationFailedException(Resources.ERR_ProfileAccess);
                }
                try
                {
                    _xmlDocument.Save(myFs);
                }
                catch (Exception ex)
                    when (ExceptionMerge.IsXmlException(ex) || ExceptionMerge.IsIoException(ex))
                {
                    // XML and IO failures during the write are both reported as one profile-XML
                    // error, with the cause kept as the inner exception.
                    throw new OperationFailedException(Resources.ERR_ProfileXml, ex);
                }
                finally
                {
                    // ReSharper disable once PossibleNullReferenceException
                    myFs.Dispose();
                }
            }
        }

        #endregion

        #region Layout

        /// <summary>
        /// Appends one child element per value and never replaces existing ones, so calling twice
        /// doubles the entries. For example, key "Width" with {10, 20} adds two &lt;Width&gt;
        /// elements holding "10" and "20", written in invariant culture. Returns false only when no
        /// control node is found.
        /// </summary>
        public bool SetValue(Control control, string key, int[] data)
        {
            XmlNode node = SelectControl(control);
            if (node == null)
            {
                return false;
            }
            XmlSection xs = new XmlSection(node);
            foreach (int i in data)
            {
                xs.AppendChild(key, i.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
            return true;
        }

        public bool SetValue(Control control, string key, string[] data)
        {
            XmlNode node = SelectControl(control);
            if (node == null)
            {
                return false;
            }
            XmlSection xs = new XmlSection(node);
            foreach (string s in data)
            {
                xs.AppendChild(key, s);
            }
            return true;
        }

        /// <summary>
        /// Unlike the array overloads, there is no null check on the node. It ensures a single
        /// child with the given value.
        /// </summary>
        public void SetValue(Control control, string key, string data)
        {
            XmlNode node = SelectControl(control);
            XmlSection xs = new XmlSection(node);
            xs.AssureChild(key, data);
        }

        /// <summary>
        /// Returns false before Load or when no control node is found. Values come back in document
        /// order, one per matching child element. No matches give an empty array and true.
        /// </summary>
        public bool GetValues(Control control, string key, out string[] values)
        {
            values = null;
            if (_layout == null)
            {
                return false;
            }
            XmlNode node = SelectControl(control);
            if (node == null)
            {
                return false;
            }
            XmlNodeList nl = node.SelectNodes(key);
            if (nl != null)
            {
                values = new string[nl.Count];
                for (int i = 0; i < nl.Count; i++)
                {
                    values[i] = nl[i].InnerText;
                }
            }
            return values != null;
        }

        public string GetValue(Control control, string key, string preset)
        {
            XmlNode node = SelectControl(control);
            XmlSection xs = new XmlSection(node);
            return xs.GetChild(key, preset);
        }

        public bool GetValues(Control control, string key, out int[] values)
        {
            values = null;
            if (_layout == null)
            {
                return false;
            }
            XmlNode node = SelectControl(control);
            if (node == null)
            {
                return false;
            }
            XmlNodeList nl = node.SelectNodes(key);
            if (nl != null)
            {
                values = new int[nl.Count];
                for (int i = 0; i < nl.Count; i++)
                {
                    // Convert.ToInt32 throws on text that is not a number, including an empty
                    // element.
                    values[i] = Convert.ToInt32(nl[i].InnerText);
                }
            }
            return values != null;
        }

        /// <summary>
        /// Builds the path from the outermost parent inward. For example, control "OkButton" in
        /// panel "Bottom" on form "MainForm" gives "Forms/MainForm/Bottom/Control", and the lookup
        /// then matches a Name attribute of "OkButton". A control without a parent gives
        /// "Forms/Control". Controls with the same name under the same parent names share one
        /// entry.
        /// </summary>
        private XmlNode SelectControl(Control control)
        {
            Control parentControl = control.Parent;
            StringBuilder path = new StringBuilder("", 100);
            while (parentControl != null)
            {
                path.Insert(0, "/");
                path.Insert(0, parentControl.Name);
                parentControl = parentControl.Parent;
            }
            string xpath = "Forms/" + path + "Control";

            // Requires Load to have run, since _layout is null before it. The lookup by the Name
            // attribute is left to XmlSection.Select.
            return _layout.Select(xpath, "Name", control.Name);
        }
        #endregion
    }
}

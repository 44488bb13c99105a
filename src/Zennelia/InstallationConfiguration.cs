using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace Zennelia
{
    [Serializable]
    public class InstallationConfiguration
    {
        public static string GetInstallationConfigurationFilePath()
        {
            return Path.Combine(Environment.InstallPath, "InstallationConfiguration.xml");
        }

        /// <summary>
        ///     Serialize the data to an XML file - will overwrite existing data
        /// </summary>
        public void Serialize()
        {
            if (!Initialized)
            {
                throw new InvalidOperationException("Use the Deserialized Object.");
            }

            var serializer = new XmlSerializer(typeof(InstallationConfiguration));

            using (var textWriter = new StreamWriter(GetInstallationConfigurationFilePath()))
            {
                serializer.Serialize(textWriter, this);
                textWriter.Flush();
            }
        }

        /// <summary>
        ///     Deserialize existing InstallationConfiguration.xml.
        ///     Use this instead of the public construct to load the data
        /// </summary>
        /// <remarks>
        ///     If no file is present a default initialized object will be returned
        /// </remarks>
        /// <returns>a valid instance of the class</returns>
        public static InstallationConfiguration Deserialize()
        {
            var filePath = GetInstallationConfigurationFilePath();

            if (!File.Exists(filePath))
            {
                return new InstallationConfiguration { Initialized = true };
            }

            var deserializer = new XmlSerializer(typeof(InstallationConfiguration));

            try
            {
                using (TextReader textReader = new StreamReader(filePath, true))
                {
                    var configuration = (InstallationConfiguration)deserializer.Deserialize(textReader);
                    configuration.Initialized = true;

                    return configuration;
                }
            }
            catch (Exception) // any exception results in an error-free new object
            {
                return new InstallationConfiguration { Initialized = true };
            }
        }

        /// <summary>
        ///     Don't serialize
        /// </summary>
        [XmlIgnore]
        public bool Initialized { get; private set; }

        public List<SideInstallationData> SideInstallations { get; set; } = new List<SideInstallationData>();
    }

    /// <summary>
    ///     Data class for xml serialization
    /// </summary>
    public class SideInstallationData
    {
        public string ReleaseName { get; set; }

        /// <summary>
        ///     The other release names that are installed as side installation on the host
        /// </summary>
        public List<string> SideInstallationReleaseNames { get; set; }
    }
}

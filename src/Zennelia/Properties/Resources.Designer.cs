namespace Zennelia.Properties {
    using System;

    /// <summary>
    ///   Stark typisierte Ressourcenklasse zum Suchen von lokalisierten Zeichenfolgen usw.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Resources() {
        }

        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("Zennelia.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static global::System.Globalization.CultureInfo Culture {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static System.Drawing.Bitmap FlNeuLarge {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("FlNeuLarge", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap FlNeuSmall {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("FlNeuSmall", resourceCulture)));
            }
        }

        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Das Benutzerverzeichnis konnte nicht angelegt werden. ähnelt.
        /// </summary>
        internal static string ERR_ConfigUserPath {
            get {
                return ResourceManager.GetString("ERR_ConfigUserPath", resourceCulture);
            }
        }

        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Auf die Profildatei kann nicht zugegriffen werden. ähnelt.
        /// </summary>
        internal static string ERR_ProfileAccess {
            get {
                return ResourceManager.GetString("ERR_ProfileAccess", resourceCulture);
            }
        }

        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Die Profildatei konnte nicht gespeichert werden. ähnelt.
        /// </summary>
        internal static string ERR_ProfileXml {
            get {
                return ResourceManager.GetString("ERR_ProfileXml", resourceCulture);
            }
        }

        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Das Control Center kann nicht gestartet werden. ähnelt.
        /// </summary>
        internal static string MSG_CannotStartControlCenter {
            get {
                return ResourceManager.GetString("MSG_CannotStartControlCenter", resourceCulture);
            }
        }

        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die TeamViewer kann nicht gestartet werden. ähnelt.
        /// </summary>
        internal static string MSG_CannotStartTeamViewer {
            get {
                return ResourceManager.GetString("MSG_CannotStartTeamViewer", resourceCulture);
            }
        }

        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Das Basisverzeichnis existiert nicht. ähnelt.
        /// </summary>
        internal static string MSG_CheckBasePathMissing {
            get {
                return ResourceManager.GetString("MSG_CheckBasePathMissing", resourceCulture);
            }
        }

        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Das Programmverzeichnis des Releases existiert nicht. ähnelt.
        /// </summary>
        internal static string MSG_CheckExePathMissing {
            get {
                return ResourceManager.GetString("MSG_CheckExePathMissing", resourceCulture);
            }
        }

        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Das Verzeichnis '{0}' ist nicht festgelegt. ähnelt.
        /// </summary>
        internal static string MSG_CheckPathNotDefined {
            get {
                return ResourceManager.GetString("MSG_CheckPathNotDefined", resourceCulture);
            }
        }

        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Das Verzeichnis '{0}' existiert nicht. ähnelt.
        /// </summary>
        internal static string MSG_CheckPathNotExist {
            get {
                return ResourceManager.GetString("MSG_CheckPathNotExist", resourceCulture);
            }
        }

        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Die Konfiguration von Zennelia ist fehlerhaft. ähnelt.
        /// </summary>
        internal static string MSG_ConfigurationProblem {
            get {
                return ResourceManager.GetString("MSG_ConfigurationProblem", resourceCulture);
            }
        }

        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Die Demolizenz ist am {0} abgelaufen. ähnelt.
        /// </summary>
        internal static string MSG_DemoLicenseExpired {
            get {
                return ResourceManager.GetString("MSG_DemoLicenseExpired", resourceCulture);
            }
        }

        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die In das Verzeichnis '{0}' kann nicht geschrieben werden. ähnelt.
        /// </summary>
        internal static string MSG_DirectoryWriteDeny {
            get {
                return ResourceManager.GetString("MSG_DirectoryWriteDeny", resourceCulture);
            }
        }

        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Die Datei konnte nicht ausgeführt werden. ähnelt.
        /// </summary>
        internal static string MSG_DoFileFailed {
            get {
                return ResourceManager.GetString("MSG_DoFileFailed", resourceCulture);
            }
        }

        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Die Datei '{0}' fehlt. ähnelt.
        /// </summary>
        internal static string MSG_FileMissing {
            get {
                return ResourceManager.GetString("MSG_FileMissing", resourceCulture);
            }
        }

        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Die Datei '{0}' existiert nicht. ähnelt.
        /// </summary>
        internal static string MSG_FileNotExist {
            get {
                return ResourceManager.GetString("MSG_FileNotExist", resourceCulture);
            }
        }

        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Interner Fehler:  ähnelt.
        /// </summary>
        internal static string MSG_InternalError {
            get {
                return ResourceManager.GetString("MSG_InternalError", resourceCulture);
            }
        }

        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Der Registry-Schlüssel '{0}' fehlt. ähnelt.
        /// </summary>
        internal static string MSG_KeyDormebexMissing {
            get {
                return ResourceManager.GetString("MSG_KeyDormebexMissing", resourceCulture);
            }
        }

        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Die Lizenz läuft in {0} Tagen ab. ähnelt.
        /// </summary>
        internal static string MSG_LicenseDays {
            get {
                return ResourceManager.GetString("MSG_LicenseDays", resourceCulture);
            }
        }

        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Die Lizenz ist am {0} abgelaufen. ähnelt.
        /// </summary>
        internal static string MSG_LicenseExpired {
            get {
                return ResourceManager.GetString("MSG_LicenseExpired", resourceCulture);
            }
        }

        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Die Lizenz läuft in {0} Stunden und {1} Minuten ab. ähnelt.
        /// </summary>
        internal static string MSG_LicenseHours {
            get {
                return ResourceManager.GetString("MSG_LicenseHours", resourceCulture);
            }
        }

        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Die kundenspezifische Lizenz konnte nicht initialisiert werden. ähnelt.
        /// </summary>
        internal static string MSG_LicenseInit {
            get {
                return ResourceManager.GetString("MSG_LicenseInit", resourceCulture);
            }
        }

        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Für dieses Programm wurde keine Lizenz gefunden. ähnelt.
        /// </summary>
        internal static string MSG_LicenseNotFound {
            get {
                return ResourceManager.GetString("MSG_LicenseNotFound", resourceCulture);
            }
        }

        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Die Verknüpfung für '{0}' zeigt nicht auf das aktuelle Release. ähnelt.
        /// </summary>
        internal static string MSG_LinkNotValid {
            get {
                return ResourceManager.GetString("MSG_LinkNotValid", resourceCulture);
            }
        }

        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Die Liste der Lizenzen konnte nicht geladen werden. ähnelt.
        /// </summary>
        internal static string MSG_LoadClientInfoFailed {
            get {
                return ResourceManager.GetString("MSG_LoadClientInfoFailed", resourceCulture);
            }
        }

        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Der Demostatus für {0} konnte nicht gespeichert werden. ähnelt.
        /// </summary>
        internal static string MSG_ManageDemoStateFailed {
            get {
                return ResourceManager.GetString("MSG_ManageDemoStateFailed", resourceCulture);
            }
        }

        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die {0} läuft als Demoversion, noch {1} Tage. ähnelt.
        /// </summary>
        internal static string MSG_PrgDemoDays {
            get {
                return ResourceManager.GetString("MSG_PrgDemoDays", resourceCulture);
            }
        }

        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Die Demozeit für {0} ist abgelaufen. ähnelt.
        /// </summary>
        internal static string MSG_PrgDemoExpired {
            get {
                return ResourceManager.GetString("MSG_PrgDemoExpired", resourceCulture);
            }
        }

        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die {0} läuft als Demoversion, noch {1} Stunden und {2} Minuten. ähnelt.
        /// </summary>
        internal static string MSG_PrgDemoHours {
            get {
                return ResourceManager.GetString("MSG_PrgDemoHours", resourceCulture);
            }
        }

        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Das Profil konnte nicht geladen werden: {0} ähnelt.
        /// </summary>
        internal static string MSG_ProfileLoadError {
            get {
                return ResourceManager.GetString("MSG_ProfileLoadError", resourceCulture);
            }
        }

        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Das Programm '{0}' ist nicht richtig installiert. ähnelt.
        /// </summary>
        internal static string MSG_ProgramConfigurationError {
            get {
                return ResourceManager.GetString("MSG_ProgramConfigurationError", resourceCulture);
            }
        }

        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Das Programm '{0}' konnte nicht gestartet werden. ähnelt.
        /// </summary>
        internal static string MSG_ProgramExecuteFaild {
            get {
                return ResourceManager.GetString("MSG_ProgramExecuteFaild", resourceCulture);
            }
        }

        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die  Bitte wenden Sie sich an den Vertrieb. ähnelt.
        /// </summary>
        internal static string MSG_ProgramInactiveInfo {
            get {
                return ResourceManager.GetString("MSG_ProgramInactiveInfo", resourceCulture);
            }
        }

        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Lizenziert ist die Version {0}, das Programm hat die Version {1}. ähnelt.
        /// </summary>
        internal static string MSG_ProgramInactiveSSV {
            get {
                return ResourceManager.GetString("MSG_ProgramInactiveSSV", resourceCulture);
            }
        }

        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Lizenziert ist die Version {0}, das Programm hat die Version {1}. Für diese Version wird ein Update benötigt. ähnelt.
        /// </summary>
        internal static string MSG_ProgramInactiveUpdate {
            get {
                return ResourceManager.GetString("MSG_ProgramInactiveUpdate", resourceCulture);
            }
        }

        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Das Programm ist in der Programmliste nicht enthalten. ähnelt.
        /// </summary>
        internal static string MSG_ProgramKeyMissing {
            get {
                return ResourceManager.GetString("MSG_ProgramKeyMissing", resourceCulture);
            }
        }

        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Der Programmschlüssel {0} ist unbekannt. ähnelt.
        /// </summary>
        internal static string MSG_ProgramKeyNotFound {
            get {
                return ResourceManager.GetString("MSG_ProgramKeyNotFound", resourceCulture);
            }
        }

        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Das Programm '{0}' wurde entfernt. ähnelt.
        /// </summary>
        internal static string MSG_ProgramRemovedError {
            get {
                return ResourceManager.GetString("MSG_ProgramRemovedError", resourceCulture);
            }
        }

        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Bitte prüfen Sie die Verzeichnisse in der Zennelia-Konfiguration. ähnelt.
        /// </summary>
        internal static string MSG_ResolveWithZenneliaConfig {
            get {
                return ResourceManager.GetString("MSG_ResolveWithZenneliaConfig", resourceCulture);
            }
        }

        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die '{0}' konnte nicht gestartet werden. ähnelt.
        /// </summary>
        internal static string MSG_StartZenneliaAppError {
            get {
                return ResourceManager.GetString("MSG_StartZenneliaAppError", resourceCulture);
            }
        }

        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die dieses Feature ähnelt.
        /// </summary>
        internal static string MSG_ThisFeature {
            get {
                return ResourceManager.GetString("MSG_ThisFeature", resourceCulture);
            }
        }

        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die dieses Programm ähnelt.
        /// </summary>
        internal static string MSG_ThisProgram {
            get {
                return ResourceManager.GetString("MSG_ThisProgram", resourceCulture);
            }
        }
    }
}

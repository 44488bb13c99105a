/*
 * Holds switch strings as public string constants, each a lowercase word starting with a hyphen.
 * Because they are const, their values are copied into every assembly that uses them at build
 * time, so such an assembly must be rebuilt after a value here changes.
 */
namespace SelroVo.Admin
{
    public static class Command
    {
        public const string Deletefile = "-deletefile";
        /// <summary>
        /// -register is a prefix of -registersiderelease, as -release, -folder and -uninstall are
        /// of longer switches below, so a StartsWith test would match the wrong switch and only
        /// whole-string comparison tells them apart.
        /// </summary>
        public const string Register = "-register";
        public const string RegisterSideRelease = "-registersiderelease";
        public const string Reinstallfrilobase = "-reinstallfrilobase";

        public const string ReleaseCommand = "-release";
        public const string Folder = "-folder";

        public const string ReleaseCommandSideInstallation = "-releasesideinstallation";
        public const string FolderSideInstallation = "-foldersideinstallation";

        public const string Patch = "-patch";
        public const string Copy = "-copy";
        public const string Autoexec = "-autoexec";
        public const string Readpreviousinstallationprogress = "-readpreviousinstallationprogress";
        public const string Actionlist = "-actionlist";
        public const string Installcomponents = "-installcomponents";

        public const string UninstallCommand = "-uninstall";
        public const string Uninstallfrilo = "-uninstallfrilo";
        public const string Uninstallprograms = "-uninstallprograms";

        public const string InstallDcFoundation = "-installdcfoundation";
        public const string InstallDcSoil = "-installdcsoil";

    }
}

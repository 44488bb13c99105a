/*
 * Declares the delegate for a completed licence check and the enums shared in this namespace:
 * ActionType, UACResult and LicenceStatus. Every enum member here has an explicit number, so
 * values cast to and from int keep their meaning when members are added.
 */
using System.Security.Cryptography;
using Zennelia.Security;
using System.ServiceProcess;
using System.Windows.Forms;

namespace SelroVo
{
    public delegate void LicenseCheckCompletedEventHandler(object sender, LicenseCheckCompletedEventargs e);

    /// <summary>
    /// Numbered 0 to 35 with no gaps, and None is 0 and the default; adding new members after
    /// ActivateSideReleaseAsRelease leaves the existing numbers unchanged.
    /// </summary>
    public enum ActionType
    {
        None = 0,
        PatchCheck = 1,
        CheckRelease = 2,
        PatchInstallation = 3,
        DownloadRelease = 4,
        UnpackRelease = 5,
        CopyRelease = 6,
        RegisterRelease = 7,
        DownloadGermanHelp = 8,
        DownloadEnglishHelp = 9,
        UnpackGermanHelp = 10,
        UnpackEnglishHelp = 11,
        PrepareComponents = 12,
        InstallComponents = 13,
        CheckDatabases = 14,
        UnregisterActiveRelease = 15,
        ClearReleaseCacheFolder = 16,
        CopyHelpFiles = 17,
        AddBetaSideInstallation = 18,
        DownloadGermanHelpFull = 19,
        DownloadEnglishHelpFull = 20,
        UnpackGermanHelpFull = 21,
        UnpackEnglishHelpFull = 22,
        ReinstallZenneliaBase = 23,
        SetHklm = 24,
        DownloadReleaseSideInstallation = 25,
        UnpackReleaseSideInstallation = 26,
        CopyReleaseSideInstallation = 27,
        AddSideInstallation = 28,
        UnregisterActiveReleaseSideInstallation = 29,
        RegisterReleaseSideInstallation = 30,
        InstallDcFoundation = 31,
        InstallDcSoil = 32,
        DownloadDcFoundation = 33,
        DownloadDcSoil = 34,
        ActivateSideReleaseAsRelease = 35
    }

    /// <summary>
    /// Starts at 1, so default(UACResult) is 0, which matches no member.
    /// </summary>
    public enum UACResult
    {
        CreateFile = 1,
        CheckExist = 2,
        DeleteFile = 3,
        Isdeleted = 4
    }

    /// <summary>
    /// OK is 0 and the default; this enum is unrelated to Zennelia.Security.LicenseType despite the
    /// similar name.
    /// </summary>
    public enum LicenceStatus
    {
        OK = 0,
        InvalidCustomerNumber = 1,
        NewLicenseIsOlder = 2,
        OldLicenseWasUpdated = 3,
        OldLicenseWasActivated = 4,
        UnknownSourceFile = 5,
        CopyFailed = 6,
        LicenceOnWebNotFound = 7,
        LicenseDamaged = 8,
        SystemLicenseNotFound = 9,
        Unlocked = 10,
        ErrorReadingSystemLicence = 11,
        ErrorReadingNewLicence = 12,
        SameLicenceInstalled = 13
    }
}

/*
 * Three licence enums; LicenseType skips 3 and has Overage at -1, and the default values are None,
 * Demo and Inactive.
 */
namespace Zennelia.Security
{
    public enum LicenseType
    {
        Overage = -1,
        None = 0,
        Full = 1,
        Custom = 2,
        Demo = 4
    }

    public enum LicenseState
    {
        Demo = 0,
        Update = 1,
        SSV = 2,
        Student = 3,
        Temp = 4,
        TempSSV = 5,
        Beta = 6
    }

    public enum NewLicenseMethod
    {
        Inactive = 0,
        Active,
        LocalNetwork
    }

}

/*
 * Licence contract with no access modifier, so internal, that declares Initialize and Destroy
 * alongside int-keyed program and key queries.
 */
namespace Zennelia.Interfaces
{
    interface ICustomLicense
    {
        void Initialize(int programKey);
        bool IsProgramLicensed(int programKey);
        bool IsKeyLicensed(int licenseKey);
        void Destroy();
    }
}

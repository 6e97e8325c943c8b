/*
 * Declares license operations: reading a license from a path, getting the current license,
 * applying a license file, and checking license validity, object counts and the grace period.
 */
using AutomationMachine.Data.Licensing;
using AutomationMachine.Licensing.AMLicenseReader.LicensingEntities;

namespace AutomationMachine.Licensing.AMLicenseReader
{
    public interface ILicenseManager
    {
        LicenseInfo GetCurrentLicense();
        LicenseInfo ReadLicense(string path);
        void CheckLicense();
        /// <summary>
        /// Overload of CheckLicense that takes an object count and an exceeding object.
        /// </summary>
        void CheckLicense(int numberOfObjects, int exceedingObject);
        void CheckLicenseGracePeriod();
        LicenseInfo TryGetLicense();
        void ApplyLicense(string licensePath);
        int GetCurrentGracePeriod();
    }
}

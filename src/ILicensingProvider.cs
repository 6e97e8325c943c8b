/*
 * Declares an internal source of LicenseInfo, with one overload that reads from a given path and
 * one that takes no path.
 */
using AutomationMachine.Data.Licensing;
using AutomationMachine.Licensing.AMLicenseReader.LicensingEntities;

namespace AutomationMachine.Licensing.AMLicenseReader
{
    internal interface ILicensingProvider
    {
        LicenseInfo ReadLicense(string path);
        LicenseInfo ReadLicense();
    }
}

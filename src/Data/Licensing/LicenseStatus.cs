/*
 * Outcomes a license check can report, from none to full.
 */
namespace AutomationMachine.Data.Licensing
{
	public enum LicenseStatus
	{
		NotLicensed,
		InvalidLicense,
		ExpiredLicense,
		UnlicensedDomain,
		FullLicensed
	}
}

/*
 * Editions a license can carry; only one is defined.
 */
namespace AutomationMachine.Licensing.AMLicenseReader.LicensingEntities
{
	public enum Edition
	{
		EnterpriseFull
	}
}

/*
 * Marker subclass of AmLicenseException for a license close to expiry. AmLicenseExceptionFactory
 * maps no LicenseStatus to it.
 */
namespace AutomationMachine.Licensing.AMLicenseReader.Exceptions
{
	using System;

	[Serializable]
	public class LicenseExpiringException : AmLicenseException
	{
		internal LicenseExpiringException() { }

		internal LicenseExpiringException(string message) : base(message) { }

		internal LicenseExpiringException(string message, Exception inner) : base(message, inner) { }
	}
}

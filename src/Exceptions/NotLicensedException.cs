/*
 * Subclass the factory creates for NotLicensed, with the message unchanged. LicenseManager also
 * uses it for grace-period, expiry and computer-limit warnings.
 */
namespace AutomationMachine.Licensing.AMLicenseReader.Exceptions
{
	using System;

	[Serializable]
	public class NotLicensedException : AmLicenseException
	{
		internal NotLicensedException() { }

		internal NotLicensedException(string message) : base(message) { }

		internal NotLicensedException(string message, Exception inner) : base(message, inner) { }
	}
}

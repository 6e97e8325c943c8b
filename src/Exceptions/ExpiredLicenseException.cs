/*
 * Subclass that AmLicenseExceptionFactory creates for ExpiredLicense, with the standard expiry
 * sentence placed before the message unless that is turned off.
 */
namespace AutomationMachine.Licensing.AMLicenseReader.Exceptions
{
	using System;

	[Serializable]
	public class ExpiredLicenseException : AmLicenseException
	{
		internal ExpiredLicenseException() { }

		internal ExpiredLicenseException(string message) : base(message) { }

		internal ExpiredLicenseException(string message, Exception inner) : base(message, inner) { }
	}
}

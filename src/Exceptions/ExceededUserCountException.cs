/*
 * Marker subclass of AmLicenseException for an exceeded user count. AmLicenseExceptionFactory maps
 * no LicenseStatus to it.
 */
namespace AutomationMachine.Licensing.AMLicenseReader.Exceptions
{
	using System;

	[Serializable]
	public class ExceededUserCountException : AmLicenseException
	{
		internal ExceededUserCountException() { }

		internal ExceededUserCountException(string message) : base(message) { }

		internal ExceededUserCountException(string message, Exception inner) : base(message, inner) { }
	}
}

/*
 * Subclass the factory creates for InvalidLicense. LicenseReader also throws it without a message
 * when decryption or signature checks fail.
 */
namespace AutomationMachine.Licensing.AMLicenseReader.Exceptions
{
	using System;

	[Serializable]
	public class InvalidLicenseException : AmLicenseException
	{
		internal InvalidLicenseException() { }

		internal InvalidLicenseException(string message) : base(message) { }

		internal InvalidLicenseException(string message, Exception inner) : base(message, inner) { }
	}
}

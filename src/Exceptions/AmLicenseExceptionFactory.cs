/*
 * Turns a LicenseStatus into the matching AmLicenseException subclass, optionally putting a
 * standard sentence before the caller's message, and records the status in FaultType.
 */
namespace AutomationMachine.Licensing.AMLicenseReader.Exceptions
{
	using AutomationMachine.Data.Licensing;

	public static class AmLicenseExceptionFactory
	{
		public static AmLicenseException CreateAmLicenseException(LicenseStatus licenseStatus, string message, bool appendDefaultMessage = true)
		{
			AmLicenseException exception = null;
			switch (licenseStatus)
			{
				// NotLicensed never gets a standard prefix, so the caller's message is used
				// exactly as given.
				case LicenseStatus.NotLicensed:
					exception = new NotLicensedException(message);
					break;
				case LicenseStatus.InvalidLicense:
					// The caller's message follows the period directly, so it should start with a
					// space, e.g. " Saving is not possible.".
					exception = new InvalidLicenseException(appendDefaultMessage ? $"The license is not valid.{message}" : message);
					break;
				case LicenseStatus.ExpiredLicense:
					exception = new ExpiredLicenseException(appendDefaultMessage ? $"The license has expired.{message}" : message);
					break;
				case LicenseStatus.UnlicensedDomain:
					exception = new UnlicensedDomainException(appendDefaultMessage ? $"This domain is not licensed.{message}" : message);
					break;
				// Any other status, such as FullLicensed, produces a plain AmLicenseException that
				// ignores the message.
				default:
					exception = new AmLicenseException();
					break;
			}
			exception.FaultType = licenseStatus;
			return exception;
		}
	}
}

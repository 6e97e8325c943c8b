/*
 * Subclass the factory creates for UnlicensedDomain, raised when the machine's domain matches none
 * of the licensed domains.
 */
namespace AutomationMachine.Licensing.AMLicenseReader.Exceptions
{
	using System;

	[Serializable]
	public class UnlicensedDomainException : AmLicenseException
	{
		internal UnlicensedDomainException() { }

		internal UnlicensedDomainException(string message) : base(message) { }

		internal UnlicensedDomainException(string message, Exception inner) : base(message, inner) { }
	}
}

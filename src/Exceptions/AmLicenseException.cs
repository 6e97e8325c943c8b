/*
 * Base exception for license failures. FaultType holds the causing LicenseStatus, which
 * AmLicenseExceptionFactory assigns after construction.
 */
namespace AutomationMachine.Licensing.AMLicenseReader.Exceptions
{
	using System;

	using AutomationMachine.Data.Licensing;

	[Serializable]
	public class AmLicenseException : Exception
	{
		public LicenseStatus FaultType { get; set; }

		internal AmLicenseException() { }

		internal AmLicenseException(string message) : base(message) { }

		internal AmLicenseException(string message, Exception inner) : base(message, inner) { }
	}
}

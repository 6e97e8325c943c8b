/*
 * Exercises the licensing library from the command line. If an argument is given, it applies that
 * file as the license and reports a refusal instead of stopping. It then prints the current
 * license, the grace days left and the registry key's write time. TryGetLicense gets its own try,
 * so a refusal there leaves everything already printed in place.
 */
namespace AutomationMachine.Licensing.AMLicenseReader.Example
{
	using System;

	using AutomationMachine.Licensing.AMLicenseReader.Exceptions;
	using AutomationMachine.Licensing.AMLicenseReader.LicensingEntities;

	/// <summary>
	/// Does the caller's part: creates the license manager and asks it, as the program that uses the library would.
	/// </summary>
	internal static class Program
	{
		private static void Main(string[] args)
		{
			var manager = new LicenseManager();

			if (args.Length > 0)
			{
				try
				{
					manager.ApplyLicense(args[0]);
					Console.WriteLine("Applied license: {0}", args[0]);
				}
				catch (AmLicenseException e)
				{
					Console.WriteLine("License refused: {0}: {1}", e.GetType().Name, e.Message);
				}
			}

			LicenseInfo license = manager.GetCurrentLicense();
			// The grace flag only adds a suffix, so a license in its grace period otherwise prints
			// like a full one.
			Console.WriteLine("Current license: {0}, edition {1}, expires {2:d}{3}", license.Status, license.Edition, license.ExpirationDate, license.IsGracePeriod ? " (grace period)" : string.Empty);
			Console.WriteLine("Grace period days left: {0}", manager.GetCurrentGracePeriod());
			Console.WriteLine("Registry key written: {0}", manager.GetRegistryKeyCreationDate());

			try
			{
				license = manager.TryGetLicense();
				Console.WriteLine("TryGetLicense: {0} for {1}", license.Status, license.Customer);
			}
			catch (AmLicenseException e)
			{
				Console.WriteLine("TryGetLicense: {0}: {1}", e.GetType().Name, e.Message);
			}
		}
	}
}

/*
 * Reads encrypted binary .licx licenses through LicenseReader.Read, then sets status from expiry
 * and domain. Any exception returns InvalidLicense for the given path.
 */
namespace AutomationMachine.Licensing.AMLicenseReader
{
	using System;
	using System.IO;

	using AutomationMachine.Data;
	using AutomationMachine.Data.Licensing;
	using AutomationMachine.Licensing.AMLicenseReader.LicensingEntities;

	internal class LicensingCurrent : ILicensingProvider
	{
		private string AMFileShare { get; set; }

		internal LicensingCurrent()
		{
			this.AMFileShare = Registry.GetCentralPath();
		}

		public LicenseInfo ReadLicense(string path)
		{
			LicenseInfo license = new LicenseInfo()
			{
				Status = LicenseStatus.NotLicensed,
				Path = path,
			};

			try
			{
				// An absolute path stays as given, while a relative one resolves under the share.
				license = LicenseReader.Read(Path.Combine(this.AMFileShare, path));
				LicensingUtilities.SetLicenseStatus(license);
			}
			catch (Exception)
			{
				// Signify an invalid license if an exception occurs
				license.Status = LicenseStatus.InvalidLicense;
			}
			return license;
		}

		/// <summary>
		/// There is nothing to scan for this format, so reading requires a path.
		/// </summary>
		public LicenseInfo ReadLicense() { throw new InvalidOperationException("Please provide path to the license."); }
	}
}

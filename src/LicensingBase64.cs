/*
 * Reads Base64-encoded encrypted .amlic licenses through LicenseReader.ReadFromBase64, then sets
 * status from expiry and domain. Any failure returns InvalidLicense.
 */
namespace AutomationMachine.Licensing.AMLicenseReader
{
	using System;
	using System.IO;

	using AutomationMachine.Data;
	using AutomationMachine.Data.Licensing;
	using AutomationMachine.Licensing.AMLicenseReader.LicensingEntities;

	public class LicensingBase64 : ILicensingProvider
	{
		private string AMFileShare { get; set; }

		internal LicensingBase64()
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
				// Path.Combine returns an absolute path unchanged, so paths from GetLicensePath
				// are used as they are and relative ones resolve under the share.
				license = LicenseReader.ReadFromBase64(Path.Combine(this.AMFileShare, path));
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
		/// This format always needs an explicit file, so the parameterless overload always throws.
		/// </summary>
		public LicenseInfo ReadLicense() { throw new InvalidOperationException("Please provide path to the license."); }
	}
}

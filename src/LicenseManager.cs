/*
 * Loads the active license for the central share and answers license checks. The constructor reads
 * the share path from the registry, and ReadLicense then resolves the file named in the share's
 * config.xml. It chooses a provider by file extension, or scans for legacy .lic files when no file
 * is named, and caches the result in License. A share created within the last five days that has
 * no license gets a temporary full Enterprise grace-period license. The check methods throw
 * factory-built exceptions, and ApplyLicense copies a valid new file into the share and records it
 * in config.xml.
 */
namespace AutomationMachine.Licensing.AMLicenseReader
{
	using System;
	using System.Collections.Generic;
	using System.IO;

	using AutomationMachine.Data;
	using AutomationMachine.Data.Licensing;
	using AutomationMachine.Licensing.AMLicenseReader.LicensingEntities;
	using AutomationMachine.Licensing.AMLicenseReader.Backwards;
	using AutomationMachine.Licensing.AMLicenseReader.Exceptions;

	public class LicenseManager : ILicenseManager
	{
		private const string CurrentLicenseExtension = ".licx";
		private const string Base64LicenseExtension = ".amlic";
		private const int GracePeriod = 5;

		private LicenseInfo License { get; set; }
		private string AMFileShare { get; set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="LicenseManager"/> class.
		/// </summary>
		public LicenseManager()
		{
			this.AMFileShare = Registry.GetCentralPath();
			this.License = this.ReadLicense();
		}

		/// <summary>
		/// The read license.
		/// </summary>
		/// <returns>
		/// The <see cref="LicenseInfo"/>.
		/// </returns>
		private LicenseInfo ReadLicense()
		{
			string licensePath = LicensingUtilities.GetLicensePath(this.AMFileShare);
			// The cached license is reused only while config.xml still names the same path. A
			// changed or removed entry forces a fresh read.
			if (this.License != null)
			{
				if (licensePath.Equals(this.License.Path))
				{
					return this.License;
				}
			}
			// An empty path means config.xml is missing, unreadable or has no License element. In
			// that case the legacy provider scans the share and the instance config folders for
			// .lic files.
			this.License = !string.IsNullOrEmpty(licensePath) ? this.ReadLicense(licensePath) : this.GetBackwardsLicensingProvider().ReadLicense();

			// Grace-period handling runs after every fresh read, so a new share without a license
			// is upgraded each time the license is read.
			SetGracePeriodLicenseProperties(this.License);

			return this.License;
		}

		/// <summary>
		/// Sets the license fields for trial license to grace period settings.
		/// </summary>
		/// <param name="licenseInfo">
		/// The license info.
		/// </param>
		private void SetGracePeriodLicenseProperties(LicenseInfo licenseInfo)
		{
			DirectoryInfo directoryInfo = new DirectoryInfo(this.AMFileShare);

			DateTime creationTime = directoryInfo.CreationTime;

			int graceperiod = this.GetCurrentGracePeriod();

			DateTime expirationTime = creationTime.AddDays(GracePeriod);

			// Only a NotLicensed result is upgraded, and only while 1 to 5 days remain. For
			// example, a share created 2 days ago gives 3, so the license becomes full Enterprise
			// for every domain and expires 5 days after creation. Invalid or expired licenses are
			// left unchanged.
			if (licenseInfo.Status == LicenseStatus.NotLicensed &&
				graceperiod > 0 && graceperiod <= GracePeriod)
			{
				licenseInfo.Status = LicenseStatus.FullLicensed;
				licenseInfo.Edition = Edition.EnterpriseFull;
				// The "*" entry matches any domain in LicensingUtilities.IsDomainValid.
				licenseInfo.LicensedDomains = new[] { "*" };
				licenseInfo.IsGracePeriod = true;
				licenseInfo.CreationDate = creationTime;
				licenseInfo.ExpirationDate = expirationTime;
			}
		}

		/// <summary>
		/// Returns the last write time of the machine-wide Automation Machine registry key.
		/// </summary>
		public DateTime GetRegistryKeyCreationDate()
		{
			return Registry.GetLastWriteTime("HKEY_LOCAL_MACHINE\\Software\\Automation Machine");
		}

		public int GetCurrentGracePeriod()
		{
			DirectoryInfo directoryInfo = new DirectoryInfo(this.AMFileShare);

			DateTime creationTime = directoryInfo.CreationTime;

			DateTime creationDate = creationTime.Date;

			// Counts the grace days left in whole calendar days from the share folder's creation
			// date. The result is 5 on the creation day, 0 five days later and negative after
			// that. Times of day are dropped, so the count changes at midnight.
			return (int)(creationDate.Subtract(DateTime.Today.Date).TotalDays + GracePeriod);
		}

		/// <summary>
		/// The get current license.
		/// </summary>
		/// <returns>
		/// The <see cref="LicenseInfo"/>.
		/// </returns>
		public LicenseInfo GetCurrentLicense()
		{
			// Refreshes the cache first, so a license applied by another path change since
			// construction is picked up.
			this.ReadLicense();
			return this.License;
		}

		/// <summary>
		/// The read license.
		/// </summary>
		/// <param name="path">
		/// The path.
		/// </param>
		/// <returns>
		/// The <see cref="LicenseInfo"/>.
		/// </returns>
		public LicenseInfo ReadLicense(string path)
		{
			// Reads the given file with a provider chosen by its extension, without touching the
			// cache or applying grace-period rules.
			return this.GetLicensingProvider(path).ReadLicense(path);
		}

		private ILicensingProvider GetLicensingProvider(string path)
		{
			var provider = this.GetBackwardsLicensingProvider();
			// A .licx file uses the encrypted binary reader and .amlic the Base64 variant, matched
			// case-insensitively. Any other extension, or an empty path, goes to the legacy .lic
			// reader.
			if (!string.IsNullOrEmpty(path))
			{
				if (path.EndsWith(CurrentLicenseExtension, StringComparison.OrdinalIgnoreCase)) provider = new LicensingCurrent();
				else if (path.EndsWith(Base64LicenseExtension, StringComparison.OrdinalIgnoreCase)) provider = new LicensingBase64();
			}
			return provider;
		}

		private ILicensingProvider GetBackwardsLicensingProvider()
		{
			return new LicensingBackwards();
		}

		/// <summary>
		/// The try get license.
		/// </summary>
		/// <returns>
		/// The <see cref="LicenseInfo"/>.
		/// </returns>
		/// <exception cref="AmLicenseException">
		/// </exception>
		public LicenseInfo TryGetLicense()
		{
			// Returns License only when it is full and neither in grace period nor within 14 days
			// of expiry. Every other case throws, and the warnings raised here are
			// NotLicensedException.
			if (this.License == null)
			{
				throw AmLicenseExceptionFactory.CreateAmLicenseException(LicenseStatus.NotLicensed, "Unable to find license.");
			}

			this.CheckLicense();

			if (this.License != null && this.License.Status == LicenseStatus.FullLicensed)
			{
				if (this.License.IsGracePeriod)
				{
					throw AmLicenseExceptionFactory.CreateAmLicenseException(LicenseStatus.NotLicensed, string.Format("AM is running in grace period ({0} days remaining). Please contact an account manager to acquire a license.", this.GetCurrentGracePeriod()));
				}
				// TimeSpan.Days truncates: 14 days and 5 hours gives 14 and passes, while 13 days
				// and 23 hours gives 13 and throws.
				var timespan = this.License.ExpirationDate.Subtract(DateTime.Now);
				if (timespan.Days < 14)
				{
					throw AmLicenseExceptionFactory.CreateAmLicenseException(LicenseStatus.NotLicensed, "Warning, your license is about to expire in less than 14 days. \nExpiration date: " + this.License.ExpirationDate.ToShortDateString() + ".");
				}
			}

			return this.License;
		}

		/// <summary>
		/// The check license.
		/// </summary>
		public void CheckLicense()
		{
			this.ThrowIfLicenseInvalid(this.License);
		}

		/// <summary>
		/// The check license.
		/// </summary>
		/// <param name="numberOfObjects">
		/// The number of objects.
		/// </param>
		/// <param name="exceedingObject">
		/// The exceeding object.
		/// </param>
		public void CheckLicense(int numberOfObjects, int exceedingObject)
		{
			// A loaded license that is not full makes CheckLicense throw before any count is
			// compared.
			if (this.License == null || this.License.Status != LicenseStatus.FullLicensed)
			{
				this.CheckLicense();
			}
			// Limits apply only when exceedingObject is 0. The comparisons use >=, so an express
			// license is rejected at 9 objects and MaxComputers 10 rejects at 10. MaxComputers 0
			// means no limit for non-express licenses.
			if (exceedingObject == 0)
			{
				if (this.License.IsExpressLicense && numberOfObjects >= 9)
				{
					throw AmLicenseExceptionFactory.CreateAmLicenseException(LicenseStatus.NotLicensed, "The express version of Login AM does not allow for more than 9 computers");
				}
				if (!this.License.IsExpressLicense && numberOfObjects >= this.License.MaxComputers && this.License.MaxComputers != 0)
				{
					throw AmLicenseExceptionFactory.CreateAmLicenseException(LicenseStatus.NotLicensed, string.Format("This version of Login AM is limited to a maximum of {0} computers per environment", this.License.MaxComputers));
				}
			}
		}

		/// <summary>
		/// The check license grace period.
		/// </summary>
		public void CheckLicenseGracePeriod()
		{
			this.ThrowIfLicenseIsInGracePeriod(this.License);
		}

		/// <summary>
		/// The throw if license invalid.
		/// </summary>
		/// <param name="license">
		/// The license.
		/// </param>
		private void ThrowIfLicenseInvalid(LicenseInfo license, bool suppressSavingMessage = false)
		{
			// A null license passes. Any status other than FullLicensed throws for that status.
			// Only NotLicensed gets its own sentence here, other statuses rely on the factory
			// prefix, and the saving note is added unless it is suppressed.
			if (license != null)
			{
				string message = "";
				string appendMessage = suppressSavingMessage ? string.Empty : " Saving is not possible.";

				if (license.Status != LicenseStatus.FullLicensed)
				{
					if (license.Status == LicenseStatus.NotLicensed)
					{
						message = "This instance of Login AM is not licensed.";
					}
					throw AmLicenseExceptionFactory.CreateAmLicenseException(license.Status, message + appendMessage);
				}
			}
		}

		/// <summary>
		/// Checks if license is in grace period and throws an exception if true
		/// </summary>
		/// <param name="license">
		/// The license.
		/// </param>
		private void ThrowIfLicenseIsInGracePeriod(LicenseInfo license)
		{
			if (!license.IsGracePeriod)
			{
				return;
			}

			throw new GracePeriodException(this.GetCurrentGracePeriod());
		}

		/// <summary>
		/// The apply license.
		/// </summary>
		/// <param name="licensePath">
		/// The license path.
		/// </param>
		public void ApplyLicense(string licensePath)
		{
			// The candidate is read with the provider chosen by its extension. A license that is
			// not full throws without the saving note, and nothing is copied or stored.
			FileInfo licenseFile = new FileInfo(licensePath);

			string shareLicenseFolder = this.AMFileShare;
			string fileName = Path.GetFileNameWithoutExtension(licenseFile.Name);
			string fileExtension = licenseFile.Extension;

			string shareLicensePath = Path.Combine(shareLicenseFolder, licenseFile.Name);

			LicenseInfo newLicense = this.ReadLicense(licensePath);
			if (newLicense.Status == LicenseStatus.FullLicensed)
			{
				// Re-applying the current file does nothing. This comparison assumes License is
				// already loaded.
				if (licensePath.Equals(this.License.Path, StringComparison.OrdinalIgnoreCase))
				{
					// No need to re-apply license
					return;
				}
				// A file outside the share folder is copied in, and only then is the cache
				// replaced. A file already in the share is only recorded, and the next ReadLicense
				// sees the changed config entry and rereads it.
				if (!string.Equals(Path.GetFullPath(shareLicenseFolder), Path.GetDirectoryName(Path.GetFullPath(licensePath)), StringComparison.OrdinalIgnoreCase))
				{
					FileInfo file = new FileInfo(shareLicensePath);

					int counter = 0;
					// Finds a free name by adding a counter, e.g. lic.licx, then "lic (1).licx",
					// then "lic (2).licx", so an existing share file is never overwritten.
					while (file.Exists)
					{
						counter++;
						var counterPad = string.Format(" ({0})", counter);
						file = new FileInfo(Path.Combine(shareLicenseFolder, fileName + counterPad + fileExtension));
					}
					shareLicensePath = file.FullName;

					File.Copy(licensePath, shareLicensePath);
					this.License = newLicense;
				}
				this.StoreLicensePath(shareLicensePath);
			}
			else
			{
				this.ThrowIfLicenseInvalid(newLicense, true);
			}
		}

		/// <summary>
		/// Stores the path to the active license in the configuration file
		/// </summary>
		/// <param name="licensePath">
		/// The license path.
		/// </param>
		private void StoreLicensePath(string licensePath)
		{
			// Saves the path relative to the share. The first case-insensitive, escaped occurrence
			// of the share path is removed and leading separators are trimmed, so
			// \\srv\am\new.licx becomes new.licx. GetLicensePath joins it back later.
			var replaceShareRegex = new System.Text.RegularExpressions.Regex(System.Text.RegularExpressions.Regex.Escape(this.AMFileShare),
			System.Text.RegularExpressions.RegexOptions.IgnoreCase);

			string savedLicensePath = replaceShareRegex.Replace(licensePath, "", 1).TrimStart(Path.DirectorySeparatorChar);
			string configFilePath = string.Format(@"{0}\config.xml", this.AMFileShare);

			var doc = AutomationMachine.Data.XmlUtilities.GetNewOrExistingDocument(configFilePath, "Configuration");
			if (doc.Root == null) throw new System.Xml.XmlException("Root element is missing");
			// The existing entry is removed before the new one is added, so GetLicensePath, which
			// reads the first License element, finds this path.
			doc.Root.Element("License")?.Remove();
			doc.Root.Add(new System.Xml.Linq.XElement("License", savedLicensePath));

			doc.Save(configFilePath);
		}
	}
}

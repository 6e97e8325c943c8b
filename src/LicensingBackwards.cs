/*
 * Reads legacy signed .lic licenses. ReadLicense() looks in the central share first. If no full
 * license is there, it searches each element directory's config folder and copies the first full
 * non-express license it finds back into the share. Each file is signature-checked,
 * Base64-decoded, split on ';', normalized from the oldest layout, parsed, and given a status from
 * its expiry and domains. Any exception makes the license InvalidLicense.
 */
namespace AutomationMachine.Licensing.AMLicenseReader {
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Net.NetworkInformation;
	using System.Security.Cryptography;

	using AutomationMachine.Data;
	using AutomationMachine.Data.Licensing;
	using AutomationMachine.Licensing.AMLicenseReader.LicensingEntities;

	internal class LicensingBackwards : ILicensingProvider
	{
		private string AMFileShare { get; set; }

		public LicensingBackwards()
		{
			this.AMFileShare = Registry.GetCentralPath();
		}

		private const string PublicKey = "<RSAKeyValue><Modulus>3C5QWo4H+yR+3IxQq0rNoB0BM0qQohJ2/v73mvBYwLlOOGu6MDEPufF+597UqCFBhZRZVwaLtfsJYmbk6cxfIo/eBzpIAbVUNT7tY4bQQquBLstD7m8kfKx545v/lRYReJiXyja7XywtPOipneTi8NlFQ5SN2+7BcvO0a37NtSlsfwrZN8oMPIEWaOUPh5msrMlIsYzKJ2maC8ftCKjhSydImOFnb/58513WW6yFCr9Dir99v01qTr6PEzXmZjr0cIL35f377E2kHtIl6fNLNcErAW0O9qT7PJm2eoGZmgNq8V6PpOlKQZAVNCwfU97mgmFDF5k3eNpBcOWTSq1w0Q==</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

		/// <summary>Reads the license, observing legacy behaviors.</summary>
		public LicenseInfo ReadLicense()
		{
			// new licenses are stated in AMFileShare
			string amFileShare = $@"{this.AMFileShare}";
			LicenseInfo license = this.ReadLicenseDirectory(amFileShare);
			// Instance folders are scanned only when the share result is not full. A full express
			// license in the share counts as full and stops the search.
			if (license.Status != LicenseStatus.FullLicensed)
			{
				// legacy licenses are stored in instance directories, so they need to be searched
				foreach (string instancedir in DirectoryUtilities.GetElementDirectories(amFileShare))
				{
					LicenseInfo instanceLicense = this.ReadLicenseDirectory(Path.Combine(instancedir, "config"));
					if (instanceLicense.Status == LicenseStatus.FullLicensed && !instanceLicense.IsExpressLicense)
					{
						license = instanceLicense;
						// The copy into the share overwrites any file with the same name, so later
						// scans of the share find it. The returned Path still points at the
						// instance copy.
						File.Copy(license.Path, Path.Combine(amFileShare, Path.GetFileName(license.Path)), overwrite: true);
						return license;
					}
				}
			}
			return license;
		}

		private LicenseInfo ReadLicenseDirectory(string licenseDirectory)
		{
			// The first full non-express license wins. Otherwise the last full express license
			// seen is used, and failing that the result of the last file read. LicenseInfo.Empty
			// is used when the folder is missing or has no .lic files.
			LicenseInfo license = LicenseInfo.Empty;
			LicenseInfo expressLicense = LicenseInfo.Empty;
			if (Directory.Exists(licenseDirectory))
			{
				foreach (string licensePath in Directory.GetFiles(licenseDirectory, "*.lic"))
				{
					license = this.ReadLicense(licensePath);
					if (license.Status == LicenseStatus.FullLicensed && !license.IsExpressLicense)
						// license found. stop processing
						break; 
					if (license.Status == LicenseStatus.FullLicensed && license.IsExpressLicense)
						// express license found. keep processing, looking for another license type
						expressLicense = license;
				}
			}

			if (license.Status != LicenseStatus.FullLicensed || license.IsExpressLicense)
			{
				if (expressLicense.Status != LicenseStatus.FullLicensed)
				{
					// return the basic status of the license (empty/invalid/expired etc)
					return license;
				}
				// return the express license info
				return expressLicense;
			}

			// return the license info
			return license;
		}

		/// <summary>The read license.</summary>
		/// <param name="path">The path.</param>
		/// <returns>The <see cref="LicenseInfo"/>.</returns>
		public LicenseInfo ReadLicense(string path)
		{
			LicenseInfo license = LicenseInfo.Empty;
			LicenseStatus status = LicenseStatus.NotLicensed;
			try
			{
				// A missing file gives NotLicensed. A failed signature, too few fields or any
				// exception gives InvalidLicense. Expiry is checked before domain, so an expired
				// license for a wrong domain reports ExpiredLicense.
				if (File.Exists(path))
				{
					LicenseSignature licenseSignature = LicenseSignature.FromFile(path);
					if (this.IsTrialLicense(licenseSignature))
					{
						List<string> licenseContents = this.ParseLicenseFile(licenseSignature.UnsignedString);

						this.ConvertOldFormat(licenseContents);

						if (this.IsValidLicense(licenseContents))
						{
							string currentDomain = IPGlobalProperties.GetIPGlobalProperties().DomainName;

							this.SetLicenseInfo(license, licenseContents);

							if (LicensingUtilities.IsExpired(license))
							{
								status = LicenseStatus.ExpiredLicense;
							}
							else
							{
								if (!LicensingUtilities.IsDomainValid(license.LicensedDomains.ToList(), currentDomain))
								{
									status = LicenseStatus.UnlicensedDomain;
								}
								else
								{
									status = LicenseStatus.FullLicensed;
								}
							}
						}
						else
						{
							status = LicenseStatus.InvalidLicense;
						}
					}
					else
					{
						status = LicenseStatus.InvalidLicense;
					}
				}
				else
				{
					status = LicenseStatus.NotLicensed;
				}
			}
			catch (Exception)
			{
				// Signify an invalid license if an exception occurs
				status = LicenseStatus.InvalidLicense;
			}
			finally
			{
				// Path and Status are set in finally, so the exception path still returns the file
				// path with InvalidLicense.
				license.Path = path;
				license.Status = status;
			}
			return license;
		}

		private List<string> ParseLicenseFile(string unsignedString)
		{
			return new System.Text.ASCIIEncoding().GetString(Convert.FromBase64String(unsignedString)).Split(';').ToList();
		}

		/// <summary>
		/// Returns true when the unsigned part is non-empty and its signature verifies. With
		/// TrialString "Trial" the signature covers the Base64-decoded bytes; otherwise it covers
		/// the ASCII bytes of the Base64 text.
		/// </summary>
		private bool IsTrialLicense(LicenseSignature licenseSignature)
		{
			if (!string.IsNullOrEmpty(licenseSignature.UnsignedString) && this.VerifySignedHash(licenseSignature.UnsignedString, licenseSignature.SignedString, PublicKey, licenseSignature.TrialString == "Trial"))
			{
				return true;
			}
			return false;
		}

		private void ConvertOldFormat(List<string> oldLicenseFormat)
		{
			Edition newEdition;

			// When field 4 does not parse as Edition, EnterpriseFull is inserted at index 4 and
			// "0" is appended as the user count. A list shorter than five fields throws here, and
			// ReadLicense turns that into InvalidLicense.
			if (!Enum.TryParse(oldLicenseFormat[4], out newEdition))
			{
				oldLicenseFormat.Insert(4, Edition.EnterpriseFull.ToString());
				oldLicenseFormat.Add("0");
			}
		}

		private bool IsValidLicense(List<string> licenseContents)
		{
			// Only the field count is checked. Short or malformed lists fail in SetLicenseInfo,
			// which ReadLicense also catches.
			if (licenseContents.Count > 3)
			{
				return true;
			}
			return false;
		}

		private bool IsNewLicense(List<string> licenseContents)
		{
			int maxComputers;
			// An integer first field, the computer limit, marks the newer layout.
			return int.TryParse(licenseContents[0], out maxComputers);
		}

		/// <summary>
		/// Newer layout: max computers, customer, expiry ticks, email, edition, then domains, then
		/// creation ticks, express flag and max users. With 12 fields the domains sit at indices 5
		/// to 8. Ticks are read as UTC and converted to local time.
		/// </summary>
		private void SetLicenseInfo(LicenseInfo licenseInfo, List<string> licenseContents)
		{
			List<String> licensedDomains = new List<string>();

			if (this.IsNewLicense(licenseContents))
			{
				licenseInfo.Customer = licenseContents[1];
				licenseInfo.CustomerEmail = licenseContents[3];
				//Licensed domains begin at index 5 and end before index (length - 3).
				for (int i = 5; i < (licenseContents.Count - 3); i++)
				{
					licensedDomains.Add(licenseContents[i]);
				}
				licenseInfo.LicensedDomains = licensedDomains.ToArray();
				licenseInfo.ExpirationDate = DateTime.SpecifyKind(new DateTime(Convert.ToInt64(licenseContents[2])), DateTimeKind.Utc).ToLocalTime();
				licenseInfo.MaxComputers = int.Parse(licenseContents[0]);
				licenseInfo.MaxUserCount = int.Parse(licenseContents[licenseContents.Count - 1]);
				licenseInfo.Edition = (Edition)Enum.Parse(typeof(Edition), licenseContents[4]);
			}
			else
			{
				// Older layout: customer, expiry ticks, email and edition. The domain loop then
				// takes indices 4 to count-3.
				licenseInfo.Customer = licenseContents[0];
				licenseInfo.CustomerEmail = licenseContents[2];
				licenseInfo.MaxUserCount = int.Parse(licenseContents[licenseContents.Count - 1]);
				licenseInfo.Edition = (Edition)Enum.Parse(typeof(Edition), licenseContents[3]);
				for (int i = 4; i < (licenseContents.Count - 2); i++)
				{
					licensedDomains.Add(licenseContents[i]);
				}
				licenseInfo.ExpirationDate = DateTime.SpecifyKind(new DateTime(Convert.ToInt64(licenseContents[1])), DateTimeKind.Utc).ToLocalTime();
			}
			licenseInfo.CreationDate = DateTime.SpecifyKind(new DateTime(Convert.ToInt64(licenseContents[licenseContents.Count - 3])), DateTimeKind.Utc).ToLocalTime();
			licenseInfo.IsExpressLicense = bool.Parse(licenseContents[licenseContents.Count - 2]);
		}

		/// <summary>
		/// Checks an RSA PKCS#1 signature over the SHA-1 hash of the data. A CryptographicException
		/// is written to the console and reported as false. A malformed Base64 signature throws
		/// before the try, and ReadLicense catches that.
		/// </summary>
		private bool VerifySignedHash(string stringToVerify, string signedString, string publicKey, bool trial = false)
		{
			var encoder = new System.Text.ASCIIEncoding();

			// I use the rsa public key since I want the signer to be able 
			// to verify the hash using his public key
			// "(new ASCIIEncoding()).GetBytes(dataString)" converts dataString to a byte array
			var originalData = (trial) ? Convert.FromBase64String(stringToVerify) : encoder.GetBytes(stringToVerify);

			// converts signedString(a string) to its original byte array form
			var signedData = Convert.FromBase64String(signedString);
			try
			{
				using (var rsa = new RSACryptoServiceProvider())
				{
					// set rsa to hold the public key
					rsa.FromXmlString(publicKey);
					using (var sha1 = new SHA1CryptoServiceProvider())
					{
						// verify that signedData is the signed value of
						// data using the private key paired with rsaParameters
						return rsa.VerifyData(originalData, sha1, signedData);
					}
				}
			}
			catch (CryptographicException e)
			{
				Console.WriteLine(e.Message);
				return false;
			}
		}
	}
}

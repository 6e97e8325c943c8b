/*
 * Shared helpers for the providers and the manager: locating the configured license file through
 * config.xml, matching the machine's domain against the licensed domains, and deciding expiry and
 * the final status.
 */
namespace AutomationMachine.Licensing.AMLicenseReader {
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Net.NetworkInformation;
	using System.Xml.Linq;

	using AutomationMachine.Data;
	using AutomationMachine.Data.Licensing;
	using AutomationMachine.Licensing.AMLicenseReader.LicensingEntities;

	internal static class LicensingUtilities {

		/// <summary>
		/// Returns the License element joined to the share, or empty when config.xml is absent,
		/// cannot be parsed or lacks the element. Load errors are swallowed.
		/// </summary>
		public static string GetLicensePath(string amFileShare)
		{
			string configPath = $@"{amFileShare}\config.xml";

			if (File.Exists(configPath))
			{
				try
				{
					XDocument doc = XDocument.Load(configPath);
					if (doc.Root != null)
					{
						XElement xElement = doc.Root.Element("License");
						if (xElement != null)
						{
							return Path.Combine(amFileShare, xElement.Value);
						}
					}
				}
				catch (Exception) { }
			}
			return string.Empty;
		}

		public static bool IsDomainValid(IEnumerable<string> domains, string currentDomain)
		{
			// An entry matches when it is "*", equals the current domain ignoring case, or is a
			// wildcard entry. An empty domain list never matches.
			return domains.Any(licenseDomain => CheckForWildcardedDomain(licenseDomain, currentDomain) || string.Compare(licenseDomain.ToLower(), "*", StringComparison.OrdinalIgnoreCase) == 0);
		}

		private static bool CheckForWildcardedDomain(string licenseDomain, string currentDomain)
		{
			bool verified;
			string lwrLicenseDomain = licenseDomain.ToLower();
			string lwrCurrentDomain = currentDomain.ToLower();

			if (lwrLicenseDomain.Contains('*'))
			{
				// The first character is dropped and the rest must appear anywhere in the current
				// domain, so "*.corp.local" matches "eu.corp.local".
				string normalized = lwrLicenseDomain.Remove(0, 1);
				verified = lwrCurrentDomain.Contains(normalized);
			}
			else
			{
				verified = (string.Compare(lwrLicenseDomain, lwrCurrentDomain, StringComparison.OrdinalIgnoreCase) == 0);
			}
			return verified;
		}

		public static bool IsExpired(LicenseInfo licenseInfo)
		{
			// Today is midnight, so the license stays valid through its whole expiry day. A
			// creation date in the future also counts as expired.
			if (DateTime.Today.CompareTo(licenseInfo.ExpirationDate) > 0)
			{
				return true;
			}
			if (DateTime.Now.CompareTo(licenseInfo.CreationDate) < 0)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Expiry is checked before domain, and the status ends as ExpiredLicense, UnlicensedDomain
		/// or FullLicensed.
		/// </summary>
		public static void SetLicenseStatus(LicenseInfo licenseInfo)
		{
			if (LicensingUtilities.IsExpired(licenseInfo))
			{
				licenseInfo.Status = LicenseStatus.ExpiredLicense;
				return;
			}
			string currentDomain = IPGlobalProperties.GetIPGlobalProperties().DomainName;
			if (!LicensingUtilities.IsDomainValid(licenseInfo.LicensedDomains, currentDomain))
			{
				licenseInfo.Status = LicenseStatus.UnlicensedDomain;
				return;
			}
			licenseInfo.Status = LicenseStatus.FullLicensed;
		}

	}
}

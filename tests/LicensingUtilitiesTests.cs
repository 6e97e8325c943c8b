/*
 * Checks the domain and expiry rules of the licensing utilities with table-driven cases.
 */
namespace AutomationMachine.Licensing.AMLicenseReader.Tests
{
	using System;

	using AutomationMachine.Licensing.AMLicenseReader.LicensingEntities;

	using Xunit;

	public class LicensingUtilitiesTests
	{
		[Theory]
		[InlineData("corp.example.com", "corp.example.com", true)]
		[InlineData("CORP.example.com", "corp.EXAMPLE.com", true)]
		[InlineData("*.example.com", "corp.example.com", true)]
		[InlineData("*", "other.org", true)]
		[InlineData("example.com", "corp.example.com", false)]
		[InlineData("*.example.com", "other.org", false)]
		public void DomainIsValidWhenItMatchesExactlyOrByWildcard(string licensedDomain, string currentDomain, bool expected)
		{
			// Matching ignores case; "*." matches any subdomain and "*" matches anything, but a
			// parent domain does not match its subdomain.
			Assert.Equal(expected, LicensingUtilities.IsDomainValid(new[] { licensedDomain }, currentDomain));
		}

		[Theory]
		[InlineData(-10, -1, true)]
		[InlineData(-10, 0, false)]
		[InlineData(1, 30, true)]
		[InlineData(-10, 30, false)]
		public void LicenseIsExpiredAfterItsExpirationDayOrBeforeItsCreation(int createdDaysFromNow, int expiresDaysFromToday, bool expected)
		{
			// Expired means the expiry day has passed or the creation date lies ahead. Expiry
			// today (0) is still valid, yesterday (−1) is expired, and a creation date tomorrow
			// counts as expired even with 30 days left.
			var license = new LicenseInfo { CreationDate = DateTime.Now.AddDays(createdDaysFromNow), ExpirationDate = DateTime.Today.AddDays(expiresDaysFromToday) };

			Assert.Equal(expected, LicensingUtilities.IsExpired(license));
		}
	}
}

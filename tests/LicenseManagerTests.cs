/*
 * Drives the license manager against a temporary share and registry folder set up by Share. The
 * share folder is aged to move it into or out of the grace period. The tests cover the grace
 * period, which license files are found in the share, a license named in config.xml and reading
 * single files by extension. They also cover refusing to apply a license that is not full, and the
 * registry key's write time.
 */
namespace AutomationMachine.Licensing.AMLicenseReader.Tests
{
	using System;
	using System.IO;

	using AutomationMachine.Data.Licensing;
	using AutomationMachine.Licensing.AMLicenseReader.Exceptions;
	using AutomationMachine.Licensing.AMLicenseReader.LicensingEntities;

	using Xunit;

	public class LicenseManagerTests
	{
		// A legacy license whose signature no key verifies: no license can be made here.
		private const string UnverifiableLicense = "MTA7Q9OljO1aMMZ3UVvpXPuxDUD5GK6elPIqO23sK7HzcAFbjWUcw3CCnCduDhl0TKdZFJpyIDvy\nt5vsioI2qMGzHTVcXSUbLH8vrjTkv2WwabDtvZY7\n";

		[Fact]
		public void NewShareWithoutLicenseRunsInGracePeriod()
		{
			using (var share = new Share())
			{
				// Aged two days, the share has 3 days left, so the grace period spans five days
				// from the folder's write time (5 − 2 = 3).
				share.Age(2);
				var manager = new LicenseManager();

				LicenseInfo license = manager.GetCurrentLicense();

				Assert.Equal(LicenseStatus.FullLicensed, license.Status);
				Assert.True(license.IsGracePeriod);
				Assert.Equal(3, manager.GetCurrentGracePeriod());
				// Only the date is compared, since the time part depends on when the share was
				// aged.
				Assert.Equal(DateTime.Today.AddDays(3), license.ExpirationDate.Date);
				// During grace, CheckLicense passes, even with arguments 100 and 0, while
				// CheckLicenseGracePeriod and TryGetLicense throw; the message states the days
				// left.
				manager.CheckLicense();
				manager.CheckLicense(100, 0);
				Assert.Throws<GracePeriodException>(() => manager.CheckLicenseGracePeriod());
				Assert.Contains("grace period (3 days remaining)", Assert.Throws<NotLicensedException>(() => manager.TryGetLicense()).Message);
			}
		}

		[Fact]
		public void ShareOlderThanGracePeriodIsNotLicensed()
		{
			using (var share = new Share())
			{
				// Ten days is past the grace period, so the status falls to NotLicensed and
				// CheckLicenseGracePeriod no longer throws.
				share.Age(10);
				var manager = new LicenseManager();

				Assert.Equal(LicenseStatus.NotLicensed, manager.GetCurrentLicense().Status);
				Assert.False(manager.GetCurrentLicense().IsGracePeriod);
				Assert.Throws<NotLicensedException>(() => manager.CheckLicense());
				Assert.Throws<NotLicensedException>(() => manager.CheckLicense(1, 0));
				Assert.Throws<NotLicensedException>(() => manager.TryGetLicense());
				manager.CheckLicenseGracePeriod();
			}
		}

		[Theory]
		[InlineData("old.lic", LicenseStatus.InvalidLicense)]
		[InlineData("instance/config/old.lic", LicenseStatus.NotLicensed)]
		public void LicenseFilesOfShareAndInstancesAreSearched(string file, LicenseStatus expected)
		{
			using (var share = new Share())
			{
				// The share is aged after writing, because writing a file changes the folder's
				// times.
				share.Write(file, UnverifiableLicense);
				share.Age(10);

				// The unverifiable file at the share root gives InvalidLicense; placed under
				// instance/config, it gives NotLicensed.
				Assert.Equal(expected, new LicenseManager().GetCurrentLicense().Status);
			}
		}

		[Fact]
		public void LicenseNamedByConfigIsReadAndNoGracePeriodApplies()
		{
			using (var share = new Share())
			{
				// The share is not aged, yet the license named in config.xml decides the result.
				// Its InvalidLicense status and path are returned, no grace period hides it, and
				// other.lic is passed over.
				share.Write("other.lic", UnverifiableLicense);
				string path = share.Write("current.licx", "not a license");
				share.Write("config.xml", "<Configuration><License>current.licx</License></Configuration>");
				var manager = new LicenseManager();

				LicenseInfo license = manager.GetCurrentLicense();

				Assert.Equal(LicenseStatus.InvalidLicense, license.Status);
				Assert.Equal(path, license.Path);
				Assert.Throws<InvalidLicenseException>(() => manager.CheckLicense());
			}
		}

		[Theory]
		[InlineData("missing.lic", null, LicenseStatus.NotLicensed)]
		[InlineData("legacy.lic", UnverifiableLicense, LicenseStatus.InvalidLicense)]
		[InlineData("current.licx", "not a license", LicenseStatus.InvalidLicense)]
		[InlineData("current.amlic", "bm90IGEgbGljZW5zZQ==", LicenseStatus.InvalidLicense)]
		public void ReadLicenseGivesStatusAndPath(string file, string content, LicenseStatus expected)
		{
			using (var share = new Share())
			{
				string path = Path.Combine(share.Root, file);
				// With null content no file is written, which covers a missing path; the other
				// cases cover .lic, .licx and Base64 .amlic files.
				if (content != null) File.WriteAllText(path, content);

				LicenseInfo license = new LicenseManager().ReadLicense(path);

				Assert.Equal(expected, license.Status);
				Assert.Equal(path, license.Path);
			}
		}

		[Fact]
		public void ApplyLicenseRefusesLicenseThatIsNotFull()
		{
			using (var share = new Share())
			{
				string path = Path.Combine(share.Root, "new.lic");
				File.WriteAllText(path, UnverifiableLicense);
				var manager = new LicenseManager();

				Assert.Throws<InvalidLicenseException>(() => manager.ApplyLicense(path));
				Assert.Throws<NotLicensedException>(() => manager.ApplyLicense(Path.Combine(share.Root, "missing.lic")));
				// Neither refusal leaves a file behind in the share.
				Assert.Empty(Directory.GetFiles(share.Folder));
			}
		}

		[Fact]
		public void RegistryKeyCreationDateIsTheKeysLastWriteTime()
		{
			using (var share = new Share())
			{
				var written = new DateTime(2020, 5, 17, 10, 30, 0);
				// The key folder's write time stands for when the registry key was written, and
				// the manager is expected to return it as is.
				Directory.SetLastWriteTime(share.KeyFolder, written);

				Assert.Equal(written, new LicenseManager().GetRegistryKeyCreationDate());
			}
		}
	}
}

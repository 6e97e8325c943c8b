namespace AutomationMachine.Licensing.AMLicenseReader.LicensingEntities
{
	using System;

	using AutomationMachine.Data.Licensing;

	[Serializable]
	public class LicenseInfo
	{
		/// <summary>
		/// Gets a new license that is not licensed; every call gives its own instance, as callers change it.
		/// </summary>
		public static LicenseInfo Empty
		{
			get { return new LicenseInfo { Status = LicenseStatus.NotLicensed }; }
		}

		public string Path { get; set; }

		public LicenseStatus Status { get; set; }

		public Edition Edition { get; set; }

		public string Customer { get; set; }

		public string CustomerEmail { get; set; }

		public string[] LicensedDomains { get; set; }

		public DateTime CreationDate { get; set; }

		public DateTime ExpirationDate { get; set; }

		public int MaxComputers { get; set; }

		public int MaxUserCount { get; set; }

		public bool IsExpressLicense { get; set; }

		public bool IsGracePeriod { get; set; }
	}
}

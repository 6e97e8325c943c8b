/*
 * Decrypts and deserializes license files into LicenseInfo through DecryptedDeserializer, using an
 * RSA public key and an AES key. Read handles raw files and ReadFromBase64 handles Base64 files.
 * Both then set Path and convert the dates to local time. Decryption or signature failures raise
 * InvalidLicenseException, which the calling providers turn into InvalidLicense status.
 */
namespace AutomationMachine.Licensing.AMLicenseReader
{
	using System.Runtime.Serialization.Formatters.Binary;

	using AutomationMachine.Data.Licensing;
	using AutomationMachine.Licensing.AMLicenseReader.LicensingEntities;
	using AutomationMachine.Licensing.AMLicenseReader.Backwards;
	using AutomationMachine.Licensing.AMLicenseReader.Exceptions;
	using AutomationMachine.Serialization;

	internal class LicenseReader : DecryptedDeserializer<LicenseInfo>
	{
		private const string PublicKey = "<RSAKeyValue><Modulus>3C5QWo4H+yR+3IxQq0rNoB0BM0qQohJ2/v73mvBYwLlOOGu6MDEPufF+597UqCFBhZRZVwaLtfsJYmbk6cxfIo/eBzpIAbVUNT7tY4bQQquBLstD7m8kfKx545v/lRYReJiXyja7XywtPOipneTi8NlFQ5SN2+7BcvO0a37NtSlsfwrZN8oMPIEWaOUPh5msrMlIsYzKJ2maC8ftCKjhSydImOFnb/58513WW6yFCr9Dir99v01qTr6PEzXmZjr0cIL35f377E2kHtIl6fNLNcErAW0O9qT7PJm2eoGZmgNq8V6PpOlKQZAVNCwfU97mgmFDF5k3eNpBcOWTSq1w0Q==</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
		private const string AesKey = @"<AES_KEY_PLACEHOLDER>";

		/// <summary>
		/// The constructor is private, so instances exist only briefly inside Read and
		/// ReadFromBase64.
		/// </summary>
		private LicenseReader() : base(PublicKey, AesKey) { }

		internal static LicenseInfo Read(string path)
		{
			var license = new LicenseReader().DecryptAndDeserialize(path);
			AdjustLicenseFields(license, path);
			return license;
		}

		internal static LicenseInfo ReadFromBase64(string path)
		{
			var license = new LicenseReader().DecryptAndDeserializeFromBase64File(path);
			AdjustLicenseFields(license, path);
			return license;
		}

		private static void AdjustLicenseFields(LicenseInfo license, string path)
		{
			// A null result from the deserializer is returned unchanged.
			if (license != null)
			{
				// Path keeps the combined path that the provider passed in.
				license.Path = path;
				license.CreationDate = license.CreationDate.ToLocalTime();
				license.ExpirationDate = license.ExpirationDate.ToLocalTime();
			}

		}

		protected override void OnCryptographicOperationError()
		{
			throw new InvalidLicenseException();
		}

		protected override void OnFailedVerificationOfSignedHash()
		{
			throw new InvalidLicenseException();
		}

		protected override void CustomizeBinaryFormatter(BinaryFormatter formatter)
		{
			// The binder maps the older AutomationMachine.Data.Licensing type names onto this
			// assembly's entity types, so licenses serialized with those names still load.
			formatter.Binder = new SerializationBinderFor2015R2();
		}
	}

}

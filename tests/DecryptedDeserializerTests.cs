/*
 * Checks the signed and encrypted reader end to end. A helper builds data in the layout the reader
 * expects. The facts confirm that raw and Base64 files read back the same license, that altered
 * bytes fire the verification hook, and that a wrong AES key fires the error hook instead. A
 * theory checks that SerializationBinderFor2015R2 resolves former type names to the current types.
 */
namespace AutomationMachine.Licensing.AMLicenseReader.Tests
{
	using System;
	using System.IO;
	using System.Linq;
	using System.Runtime.Serialization.Formatters.Binary;
	using System.Security.Cryptography;

	using AutomationMachine.Data.Licensing;
	using AutomationMachine.Licensing.AMLicenseReader.Backwards;
	using AutomationMachine.Licensing.AMLicenseReader.LicensingEntities;
	using AutomationMachine.Serialization;

	using Xunit;

	public class DecryptedDeserializerTests
	{
		/// <summary>
		/// Bytes 1 to 32 make a 32-byte key, so AES-256; reversed, they give the wrong key used
		/// below.
		/// </summary>
		private static readonly byte[] AesKey = Enumerable.Range(1, 32).Select(i => (byte)i).ToArray();

		/// <summary>
		/// Records which hook fired, so a test can tell a bad signature from a failed decryption.
		/// </summary>
		private sealed class TestDeserializer : DecryptedDeserializer<LicenseInfo>
		{
			public TestDeserializer(string publicKey, byte[] aesKey) : base(publicKey, Convert.ToBase64String(aesKey)) { }

			public bool FailedVerification { get; private set; }
			public bool CryptographicError { get; private set; }

			protected override void OnFailedVerificationOfSignedHash() { this.FailedVerification = true; }

			protected override void OnCryptographicOperationError() { this.CryptographicError = true; }
		}

		private static byte[] SignAndEncrypt(RSACryptoServiceProvider rsa, LicenseInfo license)
		{
			byte[] plain;
			using (var stream = new MemoryStream())
			{
				new BinaryFormatter().Serialize(stream, license);
				plain = stream.ToArray();
			}
			using (var aes = Aes.Create())
			{
				aes.Key = AesKey;
				// The IV is stored in front of the ciphertext, so the reader recovers it from the
				// data whatever its value.
				aes.IV = new byte[16];
				byte[] signedData = aes.IV.Concat(aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length)).ToArray();
				// The signature comes first, then the IV and ciphertext. With the 1024-bit keys
				// used here the signature is 128 bytes, matching KeySize / 8 in the reader.
				return rsa.SignData(signedData, new SHA1CryptoServiceProvider()).Concat(signedData).ToArray();
			}
		}

		[Fact]
		public void ReadsBackWhatWasSignedAndEncryptedAndRefusesAlteredBytes()
		{
			using (var rsa = new RSACryptoServiceProvider(1024))
			{
				string path = Path.GetTempFileName();
				byte[] data = SignAndEncrypt(rsa, new LicenseInfo { Customer = "Customer", Status = LicenseStatus.FullLicensed });
				try
				{
					File.WriteAllBytes(path, data);
					Assert.Equal("Customer", new TestDeserializer(rsa.ToXmlString(false), AesKey).DecryptAndDeserialize(path).Customer);

					File.WriteAllText(path, Convert.ToBase64String(data));
					Assert.Equal(LicenseStatus.FullLicensed, new TestDeserializer(rsa.ToXmlString(false), AesKey).DecryptAndDeserializeFromBase64File(path).Status);

					// Flipping one bit of the last ciphertext byte changes the signed bytes, so
					// verification fails before decryption is tried.
					data[data.Length - 1] ^= 1;
					File.WriteAllBytes(path, data);
					var deserializer = new TestDeserializer(rsa.ToXmlString(false), AesKey);
					Assert.Null(deserializer.DecryptAndDeserialize(path));
					Assert.True(deserializer.FailedVerification);
				}
				finally
				{
					File.Delete(path);
				}
			}
		}

		[Fact]
		public void WrongAesKeyIsACryptographicError()
		{
			using (var rsa = new RSACryptoServiceProvider(1024))
			{
				string path = Path.GetTempFileName();
				try
				{
					File.WriteAllBytes(path, SignAndEncrypt(rsa, new LicenseInfo()));
					// Only the AES key differs, so the signature still verifies and the failure
					// comes from decryption.
					var deserializer = new TestDeserializer(rsa.ToXmlString(false), AesKey.Reverse().ToArray());

					Assert.Null(deserializer.DecryptAndDeserialize(path));
					Assert.True(deserializer.CryptographicError);
					// This confirms that the two failure paths stay apart.
					Assert.False(deserializer.FailedVerification);
				}
				finally
				{
					File.Delete(path);
				}
			}
		}

		[Theory]
		[InlineData("AutomationMachine.Data.Licensing.LicenseInfo", typeof(LicenseInfo))]
		[InlineData("AutomationMachine.Data.Licensing.Edition", typeof(Edition))]
		[InlineData("AutomationMachine.Data.Licensing.LicenseStatus", typeof(LicenseStatus))]
		public void Binder2015R2MapsFormerTypesIntoThisAssembly(string typeName, Type expected)
		{
			// The former assembly name is passed with each former type name, and each case expects
			// the type listed beside it.
			Assert.Equal(expected, new SerializationBinderFor2015R2().BindToType("AutomationMachine.Data, Version=8.0.0.0, Culture=neutral, PublicKeyToken=null", typeName));
		}
	}
}

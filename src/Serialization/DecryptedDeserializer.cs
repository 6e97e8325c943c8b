/*
 * Turns a stored blob into a T in three steps: check the RSA signature, then decrypt, then
 * binary-deserialize. Each step works on the bytes the previous one accepted. A bad signature or a
 * cryptographic failure is reported through an overridable hook and yields default(T) instead of
 * an exception. Subclasses supply both keys and may adjust the formatter before it reads.
 */
namespace AutomationMachine.Serialization
{
	using System;
	using System.IO;
	using System.Linq;
	using System.Runtime.Serialization.Formatters.Binary;
	using System.Security.Cryptography;

	/// <summary>
	/// Reads an object from signed and encrypted data: an RSA signature (SHA-1) of the rest,
	/// then a 16-byte IV and the AES-CBC encrypted, binary-formatted object.
	/// </summary>
	public abstract class DecryptedDeserializer<T>
	{
		/// <summary>
		/// The AES block size in bytes, which is the IV length that CBC needs.
		/// </summary>
		private const int IvLength = 16;

		private string PublicKey { get; set; }
		private string AesKey { get; set; }

		/// <param name="publicKey">The RSA public key, as XML.</param>
		/// <param name="aesKey">The AES key, as Base64 text.</param>
		protected DecryptedDeserializer(string publicKey, string aesKey)
		{
			this.PublicKey = publicKey;
			this.AesKey = aesKey;
		}

		public T DecryptAndDeserialize(string path)
		{
			return this.DecryptAndDeserialize(File.ReadAllBytes(path));
		}

		public T DecryptAndDeserializeFromBase64File(string path)
		{
			return this.DecryptAndDeserialize(Convert.FromBase64String(File.ReadAllText(path)));
		}

		private T DecryptAndDeserialize(byte[] data)
		{
			try
			{
				byte[] signedData;
				using (var rsa = new RSACryptoServiceProvider())
				{
					rsa.FromXmlString(this.PublicKey);
					// The split comes from the key and not a stored length: a 1024-bit key makes
					// the first 128 bytes the signature.
					int signatureLength = rsa.KeySize / 8;
					byte[] signature = data.Take(signatureLength).ToArray();
					signedData = data.Skip(signatureLength).ToArray();
					using (var sha1 = new SHA1CryptoServiceProvider())
					{
						// A failed check returns after the hook without decrypting anything; for
						// reference types the result is null.
						if (!rsa.VerifyData(signedData, sha1, signature))
						{
							this.OnFailedVerificationOfSignedHash();
							return default(T);
						}
					}
				}

				byte[] plainData;
				using (var aes = Aes.Create())
				{
					aes.Mode = CipherMode.CBC;
					aes.Key = Convert.FromBase64String(this.AesKey);
					// The IV lies inside the signed bytes, so it is covered by the signature as
					// well.
					aes.IV = signedData.Take(IvLength).ToArray();
					byte[] cipherData = signedData.Skip(IvLength).ToArray();
					using (ICryptoTransform decryptor = aes.CreateDecryptor())
					{
						// A wrong key or damaged padding usually shows up here as a
						// CryptographicException.
						plainData = decryptor.TransformFinalBlock(cipherData, 0, cipherData.Length);
					}
				}

				var formatter = new BinaryFormatter();
				// The hook runs before Deserialize, so a subclass can, for example, set a binder.
				this.CustomizeBinaryFormatter(formatter);
				using (var stream = new MemoryStream(plainData))
				{
					return (T)formatter.Deserialize(stream);
				}
			}
			catch (CryptographicException)
			{
				// Only cryptographic errors are turned into the hook and default(T); file, Base64
				// and deserialization errors reach the caller.
				this.OnCryptographicOperationError();
				return default(T);
			}
		}

		protected virtual void OnFailedVerificationOfSignedHash() { }

		protected virtual void OnCryptographicOperationError() { }

		protected virtual void CustomizeBinaryFormatter(BinaryFormatter formatter) { }
	}
}

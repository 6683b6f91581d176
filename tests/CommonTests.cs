/*
 * Xunit tests of TaskItem's handler call and of Encryption.Encrypt. Each cipher text is checked by
 * decrypting it here with TripleDES, and test parallelization is turned off for the whole
 * assembly.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Xunit;
using Zenlavia.Common;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	public class CommonTests
	{
		[Fact]
		public void ExecuteHandlerCallsHandlerWithTaskAsSenderAndDoesNothingWithoutOne()
		{
			object sender = null;
			EventArgs args = null;
			TaskItem task = new TaskItem("Short", "Long", (s, e) => { sender = s; args = e; });
			task.ExecuteHandler();
			Assert.Same(task, sender);
			Assert.Same(EventArgs.Empty, args);

			// With a null handler the test passes only if the call throws nothing.
			new TaskItem("Short", "Long", null).ExecuteHandler();
		}

		/// <summary>
		/// Uses ECB mode and PKCS7 padding, the settings the tests expect Encrypt to use; other
		/// settings make the assertions fail.
		/// </summary>
		static string Decrypt(string cipher, byte[] key)
		{
			using (TripleDESCryptoServiceProvider des = new TripleDESCryptoServiceProvider { Key = key, Mode = CipherMode.ECB, Padding = PaddingMode.PKCS7 })
			{
				byte[] data = Convert.FromBase64String(cipher);
				return Encoding.UTF8.GetString(des.CreateDecryptor().TransformFinalBlock(data, 0, data.Length));
			}
		}

		[Fact]
		public void EncryptGivesBase64ThatTheSameKeyDecrypts()
		{
			// With the flag true, the key is expected to be the MD5 hash of the key text: 16
			// bytes, a two-key TripleDES key.
			string hashed = Encryption.Encrypt("Gizli metin", "anahtar", true);
			Assert.Equal("Gizli metin", Decrypt(hashed, new MD5CryptoServiceProvider().ComputeHash(Encoding.UTF8.GetBytes("anahtar"))));

			string rawKey = "0123456789abcdefghijklmn";
			// Twenty-four characters give 24 UTF-8 bytes, a valid three-key length when used raw.
			string raw = Encryption.Encrypt("Gizli metin", rawKey, false);
			Assert.Equal("Gizli metin", Decrypt(raw, Encoding.UTF8.GetBytes(rawKey)));
			Assert.NotEqual(hashed, raw);
		}

		[Fact]
		public void EncryptWithRawKeyOfWrongLengthThrows()
		{
			// Five bytes is no valid TripleDES key length.
			Assert.ThrowsAny<CryptographicException>(() => Encryption.Encrypt("text", "short", false));
		}
	}
}

/*
 * Encrypts strings to bytes or Base64 and decrypts them back. The try methods do not throw:
 * too-short data, key or padding errors, and bad or null Base64 all give false with an empty
 * string.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

// AES-256-CBC; the key is the SHA-256 of the key string, a random IV leads the cipher text.
public class ISec
{
	private readonly byte[] m_key;

	public ISec(string key)
	{
		using (SHA256 sha = SHA256.Create())
		{
			// Any key string maps to a 32-byte key, which selects AES-256.
			m_key = sha.ComputeHash(Encoding.UTF8.GetBytes(key));
		}
	}

	public byte[] Encrypt(string plainText)
	{
		using (Aes aes = Aes.Create())
		{
			aes.Key = m_key;
			aes.GenerateIV();
			using (MemoryStream ms = new MemoryStream())
			{
				ms.Write(aes.IV, 0, aes.IV.Length);
				using (CryptoStream cs = new CryptoStream(ms, aes.CreateEncryptor(), CryptoStreamMode.Write))
				{
					byte[] data = Encoding.UTF8.GetBytes(plainText);
					cs.Write(data, 0, data.Length);
				}
				// The array is read after the CryptoStream is disposed, because disposing writes
				// the final padded block; MemoryStream.ToArray still works once the stream is
				// closed. The output is 16 IV bytes plus padded blocks, so 5 UTF-8 bytes give 16 +
				// 16 = 32 bytes.
				return ms.ToArray();
			}
		}
	}

	public string EncryptS(string plainText)
	{
		return Convert.ToBase64String(Encrypt(plainText));
	}

	public bool TryDecrypt(byte[] cipher, out string plainText)
	{
		plainText = string.Empty;
		// Sixteen bytes or fewer can hold at most the IV and no cipher block.
		if (cipher == null || cipher.Length <= 16)
		{
			return false;
		}
		try
		{
			using (Aes aes = Aes.Create())
			{
				aes.Key = m_key;
				byte[] iv = new byte[16];
				Array.Copy(cipher, iv, 16);
				aes.IV = iv;
				using (ICryptoTransform decryptor = aes.CreateDecryptor())
				{
					byte[] data = decryptor.TransformFinalBlock(cipher, 16, cipher.Length - 16);
					plainText = Encoding.UTF8.GetString(data);
				}
			}
			return true;
		}
		catch (CryptographicException)
		{
			return false;
		}
	}

	public bool TryDecryptS(string cipherText, out string plainText)
	{
		plainText = string.Empty;
		try
		{
			return TryDecrypt(Convert.FromBase64String(cipherText), out plainText);
		}
		catch (FormatException)
		{
			return false;
		}
		catch (ArgumentNullException)
		{
			return false;
		}
	}
}

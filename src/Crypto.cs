using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// AES-256 (CBC) with an HMAC-SHA256 over the result. Layout: 16 byte IV, cipher text, 32 byte MAC.
/// Both the AES key and the MAC key come from SHA-512 of the key text. Any damaged or foreign data
/// makes the decrypt calls throw CryptographicException.
/// </summary>
public static class Crypto
{
	private const int ivLength = 16;
	private const int macLength = 32;

	public static byte[] Encrypt(string text, string key)
	{
		return EncryptBytes(Encoding.UTF8.GetBytes(text), key);
	}

	public static string Decrypt(byte[] data, string key)
	{
		return Encoding.UTF8.GetString(DecryptBytes(data, key));
	}

	public static void EncryptFile(string inputPath, string outputPath, string key)
	{
		File.WriteAllBytes(outputPath, EncryptBytes(File.ReadAllBytes(inputPath), key));
	}

	/// <summary>
	/// Writes the plain bytes as they are, so binary content (a zip) survives.
	/// </summary>
	public static void DecryptFile(string inputPath, string outputPath, string key)
	{
		File.WriteAllBytes(outputPath, DecryptBytes(File.ReadAllBytes(inputPath), key));
	}

	public static string DecryptFile(string path, string key)
	{
		return Decrypt(File.ReadAllBytes(path), key);
	}

	private static byte[] EncryptBytes(byte[] plain, string key)
	{
		byte[] aesKey, macKey;
		DeriveKeys(key, out aesKey, out macKey);

		using (Aes aes = Aes.Create())
		{
			aes.Key = aesKey;
			aes.GenerateIV();
			byte[] cipher = aes.EncryptCbc(plain, aes.IV);

			byte[] result = new byte[ivLength + cipher.Length + macLength];
			Buffer.BlockCopy(aes.IV, 0, result, 0, ivLength);
			Buffer.BlockCopy(cipher, 0, result, ivLength, cipher.Length);
			byte[] mac = HMACSHA256.HashData(macKey, new ReadOnlySpan<byte>(result, 0, ivLength + cipher.Length));
			Buffer.BlockCopy(mac, 0, result, ivLength + cipher.Length, macLength);
			return result;
		}
	}

	private static byte[] DecryptBytes(byte[] data, string key)
	{
		// The smallest valid input holds the IV, one cipher block and the MAC.
		if (data == null || data.Length < ivLength + 16 + macLength || (data.Length - ivLength - macLength) % 16 != 0)
			throw new CryptographicException("Encrypted data has a wrong length.");

		byte[] aesKey, macKey;
		DeriveKeys(key, out aesKey, out macKey);

		int signedLength = data.Length - macLength;
		byte[] mac = HMACSHA256.HashData(macKey, new ReadOnlySpan<byte>(data, 0, signedLength));
		if (!CryptographicOperations.FixedTimeEquals(mac, new ReadOnlySpan<byte>(data, signedLength, macLength)))
			throw new CryptographicException("Encrypted data is damaged or has another key.");

		using (Aes aes = Aes.Create())
		{
			aes.Key = aesKey;
			return aes.DecryptCbc(new ReadOnlySpan<byte>(data, ivLength, signedLength - ivLength), new ReadOnlySpan<byte>(data, 0, ivLength));
		}
	}

	private static void DeriveKeys(string key, out byte[] aesKey, out byte[] macKey)
	{
		byte[] hash = SHA512.HashData(Encoding.UTF8.GetBytes(key));
		aesKey = new byte[32];
		macKey = new byte[32];
		Buffer.BlockCopy(hash, 0, aesKey, 0, 32);
		Buffer.BlockCopy(hash, 32, macKey, 0, 32);
	}
}

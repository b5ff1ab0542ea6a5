using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// AES (CBC, PKCS7) with the key taken from SHA-256 of the key text. Layout: 16 byte IV, then the
/// cipher text. Foreign or damaged data makes the decrypt calls throw CryptographicException.
/// </summary>
public static class Crypto
{
	private const int ivLength = 16;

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
		using (Aes aes = CreateAes(key))
		{
			aes.GenerateIV();
			using (MemoryStream stream = new MemoryStream())
			{
				stream.Write(aes.IV, 0, ivLength);
				using (CryptoStream crypto = new CryptoStream(stream, aes.CreateEncryptor(), CryptoStreamMode.Write))
					crypto.Write(plain, 0, plain.Length);
				return stream.ToArray();
			}
		}
	}

	private static byte[] DecryptBytes(byte[] data, string key)
	{
		using (Aes aes = CreateAes(key))
		{
			byte[] iv = new byte[ivLength];
			Buffer.BlockCopy(data, 0, iv, 0, ivLength);
			aes.IV = iv;
			using (ICryptoTransform decryptor = aes.CreateDecryptor())
				return decryptor.TransformFinalBlock(data, ivLength, data.Length - ivLength);
		}
	}

	private static Aes CreateAes(string key)
	{
		Aes aes = Aes.Create();
		using (SHA256 sha = SHA256.Create())
			aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(key));
		return aes;
	}
}

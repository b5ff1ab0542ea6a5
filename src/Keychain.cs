using System.Security.Cryptography;
using System.Text;
using UnityEngine;

/// <summary>
/// Checksums of the player files, kept apart from the files themselves (in PlayerPrefs), each under
/// the name the caller gives.
/// </summary>
public static class Keychain
{
	/// <summary>
	/// SHA-256 of the string's UTF-8 bytes, as lowercase hex.
	/// </summary>
	public static string CreateChecksumForString(string str)
	{
		byte[] hash;
		using (SHA256 sha = SHA256.Create())
			hash = sha.ComputeHash(Encoding.UTF8.GetBytes(str));
		StringBuilder sb = new StringBuilder(hash.Length * 2);
		foreach (byte b in hash)
			sb.Append(b.ToString("x2"));
		return sb.ToString();
	}

	public static void SaveChecksum(string checksum, string name)
	{
		PlayerPrefs.SetString(name, checksum);
		PlayerPrefs.Save();
	}

	/// <summary>
	/// An empty string when no checksum is saved under the name.
	/// </summary>
	public static string LoadChecksum(string name)
	{
		return PlayerPrefs.GetString(name);
	}

	public static void RenameChecksumKey(string oldName, string newName)
	{
		if (oldName == newName || !PlayerPrefs.HasKey(oldName))
			return;

		PlayerPrefs.SetString(newName, PlayerPrefs.GetString(oldName));
		PlayerPrefs.DeleteKey(oldName);
		PlayerPrefs.Save();
	}
}

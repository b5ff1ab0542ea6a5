using System;
using System.IO;
using System.Security.Cryptography;
using UnityEngine;

namespace Ixtefen
{
	/// <summary>
	/// Files of the game, named by paths relative to Application.persistentDataPath.
	/// </summary>
	public static class FileUtils
	{
		/// <summary>
		/// A trailing slash is kept, so GetFullPath("Data/") + name is a file in that folder.
		/// </summary>
		public static string GetFullPath(string path)
		{
			return Application.persistentDataPath + "/" + path;
		}

		public static bool IsFileExists(string path)
		{
			return File.Exists(GetFullPath(path));
		}

		/// <summary>
		/// With force an existing file under the new name is replaced; without it the rename fails.
		/// Returns false when the file is missing or cannot be moved.
		/// </summary>
		public static bool RenameFile(string path, string newPath, bool force)
		{
			string from = GetFullPath(path);
			string to = GetFullPath(newPath);
			if (!File.Exists(from))
				return false;

			try
			{
				if (force && File.Exists(to))
					File.Delete(to);
				File.Move(from, to);
			}
			catch (IOException)
			{
				return false;
			}
			catch (UnauthorizedAccessException)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// The decrypted text of a persistent file, or null when it is missing or cannot be decrypted.
		/// </summary>
		public static string LoadEncryptedFile(string path, string key)
		{
			if (!IsFileExists(path))
				return null;

			try
			{
				return Crypto.Decrypt(File.ReadAllBytes(GetFullPath(path)), key);
			}
			catch (Exception e)
			{
				Debug.LogWarning("Encrypted file could not be read: " + path + " " + e.Message);
				return null;
			}
		}

		/// <summary>
		/// The decrypted text of a TextAsset in Resources (path without extension), or null when
		/// there is none or it cannot be decrypted.
		/// </summary>
		public static string LoadEncryptedResources(string path, string key)
		{
			TextAsset asset = Resources.Load<TextAsset>(path);
			if (asset == null)
				return null;

			try
			{
				return Crypto.Decrypt(asset.bytes, key);
			}
			catch (CryptographicException e)
			{
				Debug.LogWarning("Encrypted resource could not be read: " + path + " " + e.Message);
				return null;
			}
		}
	}
}

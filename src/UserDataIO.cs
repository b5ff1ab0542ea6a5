/*
 * Reads and writes user data files encrypted with Crypto, using keys from UserDData. On iPhone and
 * Android each save also stores a checksum of the written bytes under filename + "_CheckSum"
 * through Keychain, and each load checks it first. A load that fails the checksum or the
 * decryption renames the file to a backup and returns null, so callers treat it as missing.
 */
using System;
using System.Text;
using System.IO;
using System.Security.Cryptography;

public static class UserDataIO
{    
	private static string checksumSubFix = "_CheckSum";

	#region Public Methods

	public static string LoadFile(string filename)
    {
		return LoadFile(filename, filename + checksumSubFix);
	}

    public static bool SaveFile(string data, string filename, bool isSourceEncrypted = false)
    {
        return SaveFile(data, filename, filename + checksumSubFix, isSourceEncrypted);
    }
	
    public static bool RenameFile(string filename, string newFilename, bool force = true)
    {
        bool result = Ixtefen.FileUtils.RenameFile(filename, newFilename, force);
        // The checksum key is moved only after a successful rename, so it stays paired with its
        // file.
        if (result)
            Keychain.RenameChecksumKey(filename + checksumSubFix, newFilename + checksumSubFix);
        return result;
    }
	
    #endregion

    #region Private Methods

    private static string LoadFile(string filename, string checksumName)
    {
        if (!Ixtefen.FileUtils.IsFileExists(filename))
            return null;

        byte[] data = null;
        try 
        {
            data = File.ReadAllBytes(Ixtefen.FileUtils.GetFullPath(filename));
        } 
        catch (FileNotFoundException) 
        {
            return null;
        }

        if (UnityEngine.Application.platform == UnityEngine.RuntimePlatform.IPhonePlayer
            || UnityEngine.Application.platform == UnityEngine.RuntimePlatform.Android)
        {
            // The checksum covers the raw file bytes read as ASCII, the same form SaveFile used,
            // so an unmodified file matches.
            if (!IsChecksumCorrect(Encoding.ASCII.GetString(data), checksumName))
            {
                BackupData(filename, "CheckSum_Error");
                return null;
            }
        }

        try 
        {
            return Crypto.Decrypt(data, UserDData.GP12());
        } 
        catch (CryptographicException) 
        {
            BackupData(filename, "Cyrpto_Error");
            return null;
        }
    }

    private static void BackupData(string filename, string backupReason)
    {
        // For example "Save" with reason "CheckSum_Error" becomes "Save_CheckSum_Error", or
        // "Save_CheckSum_Error_Last" if that name is already taken.
        string filenameBackup = filename + "_" + backupReason;
        if (Ixtefen.FileUtils.IsFileExists(filenameBackup))
            filenameBackup += "_Last";
        RenameFile(filename, filenameBackup);
    }

    private static bool SaveFile(string data, string filename, string checksumName, bool isSourceEncrypted = false)
    {
        byte[] result = null;
        if (!isSourceEncrypted)
            result = Crypto.Encrypt(data, UserDData.GP11());
        else
        {
            // Text that is already encrypted is copied as raw chars at two bytes each, so "ab"
            // becomes 4 bytes.
            result = new byte[data.Length * sizeof(char)];
            Buffer.BlockCopy(data.ToCharArray(), 0, result, 0, result.Length);
        }

        try 
        {
            File.WriteAllBytes(Ixtefen.FileUtils.GetFullPath(filename), result);
        } 
        catch (SystemException) 
        {
            return false;
        }

        // Android ve iOs platformlarında checksum keychainde tutulacak
        if (UnityEngine.Application.platform == UnityEngine.RuntimePlatform.IPhonePlayer
            || UnityEngine.Application.platform == UnityEngine.RuntimePlatform.Android)
        {
            // Reached only after the file write succeeded, so a failed save leaves the previous
            // checksum in place.
            var content = Encoding.ASCII.GetString(result);
            var checksum = Keychain.CreateChecksumForString(content);
            Keychain.SaveChecksum(checksum, checksumName);
        }

        return true;
    }

    private static bool IsChecksumCorrect(string data, string name)
    {
        var checkSumSaved = Keychain.LoadChecksum(name);
        // A missing checksum counts as a mismatch, so a file saved without one is rejected on
        // these platforms.
        if (string.IsNullOrEmpty(checkSumSaved))
            return false;

        var checkSumNow = Keychain.CreateChecksumForString(data);
        if (checkSumSaved != checkSumNow)
            return false;
        return true;
    }

    #endregion
}

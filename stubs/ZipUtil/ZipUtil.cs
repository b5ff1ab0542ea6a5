// Stands in for the ZipUtil plug-in: Unzip extracts a zip archive into a folder, handing on to
// System.IO.Compression (files already there are overwritten).
using System.IO.Compression;

public class ZipUtil
{
	public static void Unzip(string zipFilePath, string location)
	{
		ZipFile.ExtractToDirectory(zipFilePath, location, true);
	}
}

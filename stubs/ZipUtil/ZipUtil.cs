// Replacement for the ZipUtil native unzip plug-in: extracts the downloaded lobby and machine
// archives with System.IO.Compression. Every entry is written under the target folder, folders are
// created as needed and existing files are overwritten.
using System.IO.Compression;

public class ZipUtil
{
    public static void Unzip(string zipFilePath, string location)
    {
        ZipFile.ExtractToDirectory(zipFilePath, location, true);
    }
}

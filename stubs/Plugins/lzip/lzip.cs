// Stand-in for the lzip zip plug-in: extracts zip archives through System.IO.Compression and sets Unix file permissions; only the members the code calls.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;

#pragma warning disable CS8981 // the plug-in's class name is lower case
public static class lzip
{
    // Returns the number of entries extracted, or a negative value on error (missing or bad archive,
    // encrypted entries, which System.IO.Compression cannot read). progress[0] gets the number of files
    // extracted; fileBuffer, when given, is read instead of zipArchive; the callers pass null for it and for proc.
    public static int decompress_File(string zipArchive, string outPath, int[] progress, byte[] fileBuffer, int[] proc, string password)
    {
        try
        {
            using Stream input = fileBuffer != null ? new MemoryStream(fileBuffer) : File.OpenRead(zipArchive);
            using var archive = new ZipArchive(input, ZipArchiveMode.Read);
            foreach (ZipArchiveEntry entry in archive.Entries)
                if (entry.IsEncrypted) return -2;
            archive.ExtractToDirectory(outPath, true);
            int count = archive.Entries.Count(e => e.Name != "");
            if (progress != null && progress.Length > 0) progress[0] = count;
            return count;
        }
        catch (Exception e) when (e is IOException || e is InvalidDataException || e is UnauthorizedAccessException || e is NotSupportedException)
        {
            return -1;
        }
    }

    // Returns 0 on success, -1 when the path is missing or the mode cannot be set (also on Windows, which has no Unix modes).
    public static int setFilePermissions(string filePath, string user, string group, string other)
    {
        if (OperatingSystem.IsWindows() || (!File.Exists(filePath) && !Directory.Exists(filePath))) return -1;
        UnixFileMode mode = UnixFileMode.None;
        if (user.Contains('r')) mode |= UnixFileMode.UserRead;
        if (user.Contains('w')) mode |= UnixFileMode.UserWrite;
        if (user.Contains('x')) mode |= UnixFileMode.UserExecute;
        if (group.Contains('r')) mode |= UnixFileMode.GroupRead;
        if (group.Contains('w')) mode |= UnixFileMode.GroupWrite;
        if (group.Contains('x')) mode |= UnixFileMode.GroupExecute;
        if (other.Contains('r')) mode |= UnixFileMode.OtherRead;
        if (other.Contains('w')) mode |= UnixFileMode.OtherWrite;
        if (other.Contains('x')) mode |= UnixFileMode.OtherExecute;
        try
        {
            File.SetUnixFileMode(filePath, mode);
            return 0;
        }
        catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
        {
            return -1;
        }
    }
}

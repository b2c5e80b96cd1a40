using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using ICSharpCode.SharpZipLib.BZip2;
using ICSharpCode.SharpZipLib.Tar;

namespace ObsaTra.Model
{
    /// <summary>
    /// File helpers: a module file is a tar archive, compressed with BZip2, of the folder that
    /// holds its SQLite databases, named "&lt;name&gt;.&lt;main version&gt;.taltanor".
    /// </summary>
    public static class FileUtilities
    {
        private const string TaltanorExtension = ".taltanor";

        /// <summary>
        /// Packs the files of the folder (not those listed in filesToExclude) into a tar.bz2 file.
        /// </summary>
        public static bool CreateTarBZip2(string sourceFolder, string tarFileName, List<string> filesToExclude)
        {
            try
            {
                string targetFolder = Path.GetDirectoryName(Path.GetFullPath(tarFileName));
                if (!string.IsNullOrEmpty(targetFolder)) Directory.CreateDirectory(targetFolder);
                HashSet<string> excluded = new HashSet<string>((filesToExclude ?? new List<string>()).Select(Path.GetFullPath));
                using (FileStream fileStream = File.Create(tarFileName))
                using (BZip2OutputStream bzip2Stream = new BZip2OutputStream(fileStream))
                using (TarArchive tarArchive = TarArchive.CreateOutputTarArchive(bzip2Stream, Encoding.UTF8))
                {
                    foreach (string file in Directory.GetFiles(sourceFolder, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
                    {
                        string fullPath = Path.GetFullPath(file);
                        if (excluded.Contains(fullPath) || fullPath == Path.GetFullPath(tarFileName)) continue;
                        TarEntry entry = TarEntry.CreateEntryFromFile(fullPath);
                        entry.Name = Path.GetRelativePath(sourceFolder, fullPath).Replace('\\', '/');
                        tarArchive.WriteEntry(entry, false);
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "CreateTarBZip2 " + tarFileName + ": " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Unpacks a tar.bz2 file into the folder; gives "" on success, else the error text.
        /// </summary>
        public static string ExtractTarBZip2(string targetFolder, string tarFileName)
        {
            try
            {
                Directory.CreateDirectory(targetFolder);
                using (FileStream fileStream = File.OpenRead(tarFileName))
                using (BZip2InputStream bzip2Stream = new BZip2InputStream(fileStream))
                using (TarArchive tarArchive = TarArchive.CreateInputTarArchive(bzip2Stream, Encoding.UTF8))
                {
                    tarArchive.ExtractContents(targetFolder, false);
                }
                return string.Empty;
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        /// <summary>
        /// Unpacks into a new folder named after the time stamp in the program's temp folder and
        /// gives that folder, or null where the file could not be unpacked.
        /// </summary>
        public static string ExtractTarBZip2ToTempFolder(string tarFileName, string timeStamp)
        {
            string targetFolder = Path.Combine(Util.GetTaltanorTmpFolder(), timeStamp);
            string result = ExtractTarBZip2(targetFolder, tarFileName);
            if (result != string.Empty)
            {
                LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "Error at open File " + tarFileName + "\r" + result);
                return null;
            }
            return targetFolder;
        }

        /// <summary>
        /// Gives the file name with the main version in front of the extension, e.g. "anlage" and
        /// "52.0.0" give "anlage.52.taltanor".
        /// </summary>
        public static string SetTaltanorExtension(string fileName, string version)
        {
            string baseName = StripTaltanorExtension(fileName);
            int majorVersion = DBUtilities.GetSystemVersion(version);
            string versionPart = majorVersion != int.MinValue ? majorVersion.ToString() : version;
            if (string.IsNullOrEmpty(versionPart) || baseName.EndsWith("." + versionPart))
            {
                return baseName + TaltanorExtension;
            }
            return baseName + "." + versionPart + TaltanorExtension;
        }

        /// <summary>
        /// Takes the main version out of the name, e.g. "anlage.52.taltanor" and "52" give
        /// "anlage.taltanor".
        /// </summary>
        public static string RemoveVersion(string fileName, string majorVersion)
        {
            string baseName = StripTaltanorExtension(fileName);
            if (!string.IsNullOrEmpty(majorVersion) && baseName.EndsWith("." + majorVersion))
            {
                baseName = baseName.Substring(0, baseName.Length - majorVersion.Length - 1);
            }
            return baseName + TaltanorExtension;
        }

        private static string StripTaltanorExtension(string fileName)
        {
            fileName = fileName ?? string.Empty;
            return fileName.EndsWith(TaltanorExtension, StringComparison.OrdinalIgnoreCase)
                ? fileName.Substring(0, fileName.Length - TaltanorExtension.Length)
                : fileName;
        }

        /// <summary>
        /// Name of a backup file without its extension: the name, the version and the running
        /// number, e.g. "anlage_52.0.0_3".
        /// </summary>
        public static string GetBackupFilename(string name, string version, int index)
        {
            string baseName = Path.GetFileName(StripTaltanorExtension(name));
            return baseName + "_" + version + "_" + index.ToString();
        }

        public static bool IsValidFileName(string fileName)
        {
            return !string.IsNullOrWhiteSpace(fileName) && fileName.IndexOfAny(Path.GetInvalidFileNameChars()) < 0
                && fileName.IndexOfAny(new[] { '/', '\\', ':', '*', '?', '"', '<', '>', '|' }) < 0;
        }

        public static bool SaveTextFile(string fileName, List<string> lines)
        {
            try
            {
                File.WriteAllLines(fileName, lines, Encoding.UTF8);
                return true;
            }
            catch (Exception e)
            {
                LogWriter.Instance.Log(MessageType.ERROR, "SaveTextFile " + fileName + ": " + e.Message);
                return false;
            }
        }

        public static string GetDownloadsPath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");
        }

        public static string GetFileHashMD5(string filePath)
        {
            using (MD5 md5 = MD5.Create())
            using (FileStream stream = File.OpenRead(filePath))
            {
                return Convert.ToHexString(md5.ComputeHash(stream)).ToLowerInvariant();
            }
        }

        public static string GetFileHashSH1(string filePath)
        {
            using (SHA1 sha1 = SHA1.Create())
            using (FileStream stream = File.OpenRead(filePath))
            {
                return Convert.ToHexString(sha1.ComputeHash(stream)).ToLowerInvariant();
            }
        }

        /// <summary>
        /// One MD5 over the names and contents of the folder's files whose names start with the
        /// prefix, in name order; "unknown" where the folder can't be read.
        /// </summary>
        public static string GetFolderHashMD5(string folder, string fileNamePrefix)
        {
            try
            {
                using (MD5 md5 = MD5.Create())
                {
                    foreach (string file in Directory.GetFiles(folder, fileNamePrefix + "*").OrderBy(f => f, StringComparer.Ordinal))
                    {
                        byte[] name = Encoding.UTF8.GetBytes(Path.GetFileName(file));
                        md5.TransformBlock(name, 0, name.Length, null, 0);
                        byte[] content = File.ReadAllBytes(file);
                        md5.TransformBlock(content, 0, content.Length, null, 0);
                    }
                    md5.TransformFinalBlock(Array.Empty<byte>(), 0, 0);
                    return Convert.ToHexString(md5.Hash).ToLowerInvariant();
                }
            }
            catch (Exception)
            {
                return "unknown";
            }
        }
    }
}

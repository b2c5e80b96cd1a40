/*
 * Packs and unpacks backup archives of the SQLite databases. Erzeugen copies each *.sqlite file
 * from the temp folder, minus excluded names, into Export/var/obsatra/db, packs the Export folder
 * as tar.bz2 and deletes it again. Auspacken extracts an archive, moves the databases from that
 * subpath up into the extraction folder and removes the var tree.
 */
using ObsaTra.Model;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ObsaTra.Desktop.Masken;

/// <summary>
/// Sicherungspaket: die Datenbanken liegen unter Export/var/obsatra/db
/// und werden als tar.bz2 gepackt; beim Auspacken kommen sie wieder flach
/// in den Arbeitsordner.
/// </summary>
internal static class BackupDatei
{
    private const string DeviceRootDir = "var";
    private static readonly string DeviceDbSubpath =
        Path.Combine("var", "obsatra", "db");

    internal static void Erzeugen(string tempFolder, string zielDatei,
        List<string> ausschliessen)
    {
        string exportPfad = Path.Combine(tempFolder, "Export");
        string device = Path.Combine(exportPfad, DeviceRootDir);
        // Vorhandenen var-Zweig entfernen, damit er nicht doppelt in der
        // Sicherung landet.
        if (Directory.Exists(device))
        {
            // A leftover var tree is removed, so File.Copy below, which does not overwrite, starts
            // from an empty database folder.
            Directory.Delete(device, true);
        }
        string deviceDb = Path.Combine(exportPfad, DeviceDbSubpath);
        if (!Directory.Exists(deviceDb))
        {
            Directory.CreateDirectory(deviceDb);
        }
        foreach (var file in new DirectoryInfo(tempFolder).GetFiles("*.sqlite"))
        {
            // Exclusions match by file name only, so a full path in the list excludes the database
            // with the same name.
            if (ausschliessen.Any(x => Path.GetFileName(x) == file.Name))
            {
                continue;
            }
            File.Copy(file.FullName, Path.Combine(deviceDb, file.Name));
        }
        LogWriter.Instance.Log(MessageType.INFO,
            "Packen " + exportPfad + " --> " + zielDatei);
        FileUtilities.CreateTarBZip2(exportPfad, zielDatei, ausschliessen);
        Directory.Delete(exportPfad, true);
    }

    internal static void Auspacken(string backupDatei, string zeitstempel)
    {
        string arbeit = FileUtilities.ExtractTarBZip2ToTempFolder(backupDatei, zeitstempel);
        var deviceDb = new DirectoryInfo(Path.Combine(arbeit, DeviceDbSubpath));
        if (deviceDb.Exists)
        {
            foreach (var file in deviceDb.GetFiles("*.sqlite"))
            {
                // Cutting the subpath out of the full path turns work/var/obsatra/db/x.sqlite into
                // a path directly in the work folder.
                File.Move(file.FullName,
                    file.FullName.Replace(DeviceDbSubpath, ""));
            }
        }
        Directory.Delete(Path.Combine(arbeit, DeviceRootDir), true);
    }
}

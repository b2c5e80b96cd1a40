/*
 * Turns a configured update source into a concrete path and finds the USB stick that belongs to a
 * source of the form [USB]\pfad. FindUsbPath goes through the given drive names one by one.
 * ToUsbPath shortens each name, Resolve puts it in place of the placeholder, and the first drive
 * whose resolved path is an existing file wins. The drive list comes in as a parameter, filled by
 * GetRemovableDriveNames, so the matching works on any list of names. No state is shared.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ObsaTra.Model.Update
{
    /// <summary>
    /// Interpretiert die konfigurierte Update-Quelle (rein, ohne UI und Netzwerkzugriff testbar).
    /// Sonderform USB: <c>[USB]\pfad</c> — der Platzhalter wird vor der Verwendung durch den aktuell
    /// eingesteckten USB-Stick ersetzt.
    /// </summary>
    public static class UpdateSource
    {
        /// <summary>
        /// Platzhalter, der vor der Verwendung durch den angesteckten USB-Stick ersetzt wird.
        /// </summary>
        public const string UsbPlaceholder = "[USB]";

        /// <summary>
        /// Gibt an, ob die Quelle als USB-Quelle mit Platzhalter gekennzeichnet ist.
        /// </summary>
        public static bool IsUsb(string source)
        {
            // The match is case-sensitive and may sit anywhere in the string. A null or empty
            // source counts as not USB.
            return !string.IsNullOrEmpty(source) && source.Contains(UsbPlaceholder);
        }

        /// <summary>
        /// Alle vorhandenen Wechselmedien (USB-Sticks); im Gegensatz zu <see cref="DriveInfo.GetDrives" />
        /// kommt die Liste ohne festplattengebundene Laufwerke aus.
        /// </summary>
        public static IEnumerable<string> GetRemovableDriveNames()
        {
            // ToList takes a snapshot when called, so the drives are not queried again each time
            // the list is enumerated.
            return DriveInfo.GetDrives().Where(drive => drive.DriveType == DriveType.Removable).Select(drive => drive.Name).ToList();
        }

        /// <summary>
        /// Wandelt ein Laufwerk in den USB-Pfad ein: liefert für <c>E:\</c> den Wert <c>E:</c>.
        /// </summary>
        public static string ToUsbPath(string driveName)
        {
            // The separator is dropped so it is not doubled: "E:\" becomes "E:", and "[USB]\pfad"
            // resolves to "E:\pfad". A null name stays null.
            return driveName?.Replace(@":\", ":");
        }

        /// <summary>
        /// Sucht den Wechselmedium-Laufwerksbuchstaben, unter dem für eine USB-Quelle eine
        /// Versionsmeldung liegt.
        /// </summary>
        /// <param name="source">Quelle, die den USB-Platzhalter enthält.</param>
        /// <param name="removableDriveNames">Vorhandene Wechselmedien (<c>E:\</c>, <c>F:\</c>, ...).</param>
        /// <returns>USB-Pfad (z. B. <c>E:</c>), an dem die Versionsmeldung liegt; sonst null.</returns>
        public static string FindUsbPath(string source, IEnumerable<string> removableDriveNames)
        {
            if (removableDriveNames == null)
            {
                return null;
            }
            // Drives are tried in list order. Only the first drive holding the file is returned.
            foreach (string driveName in removableDriveNames)
            {
                string usbPath = ToUsbPath(driveName);
                // A source without the placeholder stays unchanged, so the first drive is returned
                // whenever that fixed file exists. A null source gives false here.
                if (File.Exists(Resolve(source, usbPath)))
                {
                    return usbPath;
                }
            }
            return null;
        }

        /// <summary>
        /// Ersetzt den <see cref="UsbPlaceholder" /> für einen konkreten USB-Pfad.
        /// Ohne USB-Platzhalter oder ohne USB-Pfad wird die Quelle unverändert zurückgegeben.
        /// </summary>
        public static string Resolve(string source, string usbPath)
        {
            if ((source == null) || (usbPath == null))
            {
                return source;
            }
            // Every occurrence of the placeholder is replaced, not only the first.
            return source.Replace(UsbPlaceholder, usbPath);
        }
    }
}

/*
 * Holds the data for one firmware update of a device: the module, IP address, installed version,
 * chosen update file and its md5 companion. SetUpdateFile reads SsaVersion.Major, so the installed
 * version should be set before the file is chosen. GetZielVersion parses the target version from
 * the file name, and IsDowngrade compares it with the installed one. The two static methods
 * convert between update file names and list display text in opposite directions.
 * DisplayConvertToUpdate needs the major version to restore the archive extension, because the
 * display text drops it.
 */
using ObsaTra.Model.Components;
using ObsaTra.Model.Data;
using ObsaTra.Model.Tools;

namespace ObsaTra.Model.Validater
{
    internal class UpdateSsaData
    {
        public TaltanorModule TaltanorModule { get; set; }
        public Module Module { get; set; }
        public string IPAddress { get; set; }
        public SsaVersion SsaVersion { get; set; }
        /// <summary>
        /// Set only through SetUpdateFile, which also derives UpdateFileMd5.
        /// </summary>
        public string UpdateFile { get; private set; }
        public string UpdateFileMd5 { get; private set; }

        public bool AutoUpdateDirect { get; set; }

        public UpdateSsaData()
        {
            // Created up front so reads of SsaVersion.Major never hit a null SsaVersion.
            SsaVersion = new SsaVersion();
        }

        internal void SetUpdateFile(string filename)
        {
            UpdateFile = filename;
            // The null-or-empty test comes first, so IsUpdateHX2 only runs on a non-empty name.
            if (string.IsNullOrEmpty(filename) || IsUpdateHX2())
            {
                //OBSATRA-14888: hx2 update hat keinen md5
                UpdateFileMd5 = String.Empty;
                return;
            }
            // Version 5, OBSATRA-13131, OBSATRA-14887 ssa21.U.tar hat keine md5 mehr
            if (SsaVersion.Major < 62)
            {
                UpdateFileMd5 = filename + ".md5";
            }
            else
            {
                UpdateFileMd5 = String.Empty;
            }
        }

        internal SsaVersion GetZielVersion()
        {
            SsaVersion zielVersion = new SsaVersion();
            zielVersion.InitByUpdateFileName(UpdateFile);
            return zielVersion;
        }

        internal bool IsDowngrade()
        {
            bool downgrade;
            var zielVersion = GetZielVersion();

            // Only major numbers count. Example: installed 62 and target 61 is a downgrade, but a
            // lower minor within the same major is not.
            if (zielVersion.Major < SsaVersion.Major) downgrade = true;
            else downgrade = false;

            return downgrade;
        }

        internal bool IsUpdateHX2()
        {
            // Case-insensitive. Requires UpdateFile to be set.
            return UpdateFile.ToUpper().EndsWith("HX2");
        }

        /// <summary>
        /// Zur Anzeige des Zielupdates: Was ist es? SSA16, SSA21, fileübergreifend
        /// </summary>
        /// <returns></returns>
        internal int GetUpdatePlattform()
        {
            // Case-sensitive. SSA21 is tested first. A name with neither marker, such as an
            // all-platform ".U.tar" file, gives 0.
            if (UpdateFile.Contains("SSA21")) return 21;
            if (UpdateFile.Contains("SSA16")) return 16;
            return 0;
        }
         
        internal static string UpdateConvertToDisplay(string item, bool isDevelopmentMode)
        {
            string displayString = isDevelopmentMode ? Ausgabetexte.Testversion + " " + item : item;

            // Replace removes every occurrence, not just the suffix. A ".tar.gz" name does not end
            // with ".tar", so only the second block strips it. Example: "X.SSA21U.tar" becomes
            // "X.SSA21U" and then "X (SSA21)".
            if (displayString.EndsWith(".tar"))
            {
                displayString = displayString.Replace(".tar", "");
            }

            if (displayString.EndsWith(".tar.gz"))
            {
                displayString = displayString.Replace(".tar.gz", "");
            }

            if (displayString.EndsWith(".SSA16U"))
            {
                displayString = displayString.Replace(".SSA16U", " (SSA16)");
            }

            if (displayString.EndsWith(".SSA21U"))
            {
                displayString = displayString.Replace(".SSA21U", " (SSA21)");
            }

            if (displayString.EndsWith(".U"))
            {
                displayString = displayString.Replace(".U", " (Alle)");
            }

            // Every "RC" gets a hyphen. DisplayConvertToUpdate removes it again.
            if (displayString.Contains("RC"))
            {
                displayString = displayString.Replace("RC", "-RC");
            }

            return displayString;
        }

        internal static string DisplayConvertToUpdate(string item, int majorVersion)
        {
            if (item == null) return "";

            string displayString = item;

            // Removes the development-mode prefix added by UpdateConvertToDisplay.
            if (displayString.Contains(Ausgabetexte.Testversion + " ")) displayString = displayString.Replace(Ausgabetexte.Testversion + " ", "");

            if (displayString.EndsWith(" (SSA16)"))
            {
                displayString = displayString.Replace(" (SSA16)", ".SSA16U");
            }

            if (displayString.EndsWith(" (SSA21)"))
            {
                displayString = displayString.Replace(" (SSA21)", ".SSA21U");
            }

            if (displayString.EndsWith(" (Alle)"))
            {
                displayString = displayString.Replace(" (Alle)", ".U");
            }

            if (displayString.Contains("-RC"))
            {
                displayString = displayString.Replace("-RC", "RC");
            }
            // The extension comes from majorVersion alone. Example: "X (SSA21)" with 62 gives
            // "X.SSA21U.tar", and with 61 it gives "X.SSA21U.tar.gz".
            if (majorVersion >= 62) displayString += ".tar";
            else displayString += ".tar.gz";

            return displayString;


        }
    }
}

/*
 * Represents a four-part version (Major, Variant, Minor, RC) that can be read from an update file
 * name or from a version string, and written back as text. The two parsers handle missing parts
 * differently. ToString leaves out an RC of zero, and equality and hashing use all four numbers.
 */
using System;
using System.Text.RegularExpressions;

namespace ObsaTra.Model.Tools
{
    public class SsaVersion : IEquatable<SsaVersion>
    {
        public int Major { get; set; }
        public int Variant { get; set; }
        public int Minor { get; set; }
        public int RC { get; set; }

        public SsaVersion()
        {
            Major = 0;
            Variant = 0;
            Minor = 0;
            RC = 0;
        }

            public void InitByUpdateFileName(string filename)
            {
                //bspw. SSAlpha_UPD_2.2.5RC4.sac
                Regex r = new Regex(@"(\d+)\.(\d+)\.(\d+)(?:\.?RC(\d+))?");
                // The first run of three dot-separated numbers wins, with an optional suffix
                // written as RC4 or .RC4. For the example name, the groups are 2, 2, 5 and 4.
                // Without a match, all fields keep their current values.
                Match m = r.Match(filename);
                if (m.Success)
                {
                    Major = Convert.ToInt32(m.Groups[1].Value);
                    Variant = Convert.ToInt32(m.Groups[2].Value);
                    Minor = Convert.ToInt32(m.Groups[3].Value);
                    // A missing RC group sets RC to 0 rather than keeping the old value.
                    RC = Convert.ToInt32(m.Groups[4].Success ? m.Groups[4].Value : "0");
                }
            }

            //Akzeptiert Strings der Form: Major.Variant.Minor oder Major.Variant.Minor RCrc
            public void InitByVersion(string versionString)
            {
                // Null or empty input leaves every field unchanged; any other input overwrites all
                // four.
                if (string.IsNullOrEmpty(versionString)) return;

                // Turning RC into a dot makes the RC number the fourth part. "2.2.5 RC4" becomes
                // "2.2.5 .4", and its parts parse as 2, 2, 5 and 4 because int.TryParse allows
                // surrounding white space.
                versionString = versionString.Replace("RC", ".");
                Major   = GetVersionPart(versionString, 0);           
                Variant = GetVersionPart(versionString, 1);
                Minor   = GetVersionPart(versionString, 2);
                RC      = GetVersionPart(versionString, 3);
            }


            /// <summary>
            /// Splits the whole string on every call and returns 0 for a part that is missing or
            /// not an integer, so "2.2" gives a Minor of 0 and an RC of 0.
            /// </summary>
            private int GetVersionPart(string versionString, int index)
            {
                var versionParts = versionString.Split('.');               
                if (versionParts.Length > index)
                {                        
                    if(int.TryParse(versionParts[index], out int i))
                    {
                        return i;
                    }
                    else
                    {
                        return 0;
                    }                                    
                }
                else
                {
                    return 0;
                }
            }
        

        /// <summary>
        /// Output such as "2.2.5 RC4" parses back to the same four values through InitByVersion.
        /// </summary>
        public override string ToString() 
        {
            string text = Major + "." + Variant + "." + Minor;
            if (RC != 0)
            {
                text += " RC" + RC;
            }
            return text;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as SsaVersion);
        }

        public bool Equals(SsaVersion other)
        {
            return other != null &&
                   Major == other.Major &&
                   Variant == other.Variant &&
                   Minor == other.Minor &&
                   RC == other.RC;
        }

        public override int GetHashCode()
        {
            unchecked // Overflow is fine, just wrap
            {
                int hash = -602116186;
                hash = hash * -1521134295 + Major.GetHashCode();
                hash = hash * -1521134295 + Variant.GetHashCode();
                hash = hash * -1521134295 + Minor.GetHashCode();
                hash = hash * -1521134295 + RC.GetHashCode();
                return hash;
            }
        }
    }
}

/*
 * Maps between the two server IDs and their display names.
 */
namespace ObsaTra.Model.PWA
{

    public static class PwaUtils
    {
        internal static List<string> GetPwaServerIDs()
        {
            List<string> ret = new List<string>();
            ret.Add("productive");
            ret.Add("devapp");
            return ret;
        }

        /// <summary>
        /// Only "devapp" gives the development name; any other ID, null included, gives "APP
        /// Server".
        /// </summary>
        internal static string GetPwaName(string pwaID)
        {
            if ("devapp".Equals(pwaID))
            {
                return "Entwicklungs-Server";
            }

            return "APP Server";
            
        }

        /// <summary>
        /// This is the reverse mapping: any name except the development one, even an unknown one,
        /// gives "productive".
        /// </summary>
        internal static string GetPwaId(string pwaName)
        {
            if ("Entwicklungs-Server".Equals(pwaName))
            {
                return "devapp";
            }

            return "productive";

        }

        /// <summary>
        /// True for every name except the development server name, null included.
        /// </summary>
        internal static bool IsProductivePwaServer(string pwaName)
        {
            return ("productive".Equals(PwaUtils.GetPwaId(pwaName)));
        }

    }
}

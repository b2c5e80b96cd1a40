/*
 * Holds the two process-wide HTTP clients for the module API: one for regular JSON calls and one
 * with its own timeout for downloads. It also holds the WLAN quality read when the clients are
 * created. SetOnline builds both clients from the configured timeouts, and SetOffline disposes and
 * clears them. IsOnline depends only on both clients being present.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;

namespace ObsaTra.Model.Client
{
    public static class ObsaTraClient
    {
        public static HttpClient ApiClient { get; private set; }

        /// <summary>
        /// Is required to download images or other files 
        /// </summary>
        public static HttpClient ApiDownloadClient { get; private set; }

        /// <summary>
        /// value between 0 and 100, -1 if unknown
        /// </summary>
        public static short WlanQuality { get; private set; }

        public static bool IsOnline
        {
            get 
            {
                // Counts as online only while both clients exist; if either one is missing, the
                // client is offline.
                return !(ApiClient == null || ApiDownloadClient == null);
            }
        }

        public static void SetOnline()
        { 
            InitializeClient();
        }

        public static void SetOffline()
        {
            ApiClient?.Dispose();
            ApiDownloadClient?.Dispose();

            ApiClient = null;
            ApiDownloadClient = null;
            WlanQuality = -1;
        }

        private static void InitializeClient()
        {
            int apiTimeout = ObsaTraConfig.Instance.GetConfigValueInt(ObsaTraConfigEnum.HTTP_API_TIMEOUT);
            int apiDownloadTimeout = ObsaTraConfig.Instance.GetConfigValueInt(ObsaTraConfigEnum.HTTP_API_DOWNLOAD_TIMEOUT);
            uint? wlanQuality = WifiHelper.GetCurrentSignalQuality();
            WlanQuality = wlanQuality != null ? Convert.ToInt16(wlanQuality) : (short)-1;

            // A zero for either timeout leaves the client offline, and SetOffline also resets
            // WlanQuality to -1, replacing the value read just above.
            if (apiTimeout == 0 || apiDownloadTimeout == 0)
            {
                ObsaTraClient.SetOffline();
                return;
            }

            ApiClient = new HttpClient();
            ApiClient.DefaultRequestHeaders.Accept.Clear();
            ApiClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            // The configured values are seconds, so a setting of 30 gives each request on this
            // client a 30 second limit.
            ApiClient.Timeout = TimeSpan.FromSeconds(apiTimeout);

            ApiDownloadClient = new HttpClient();
            ApiDownloadClient.DefaultRequestHeaders.Accept.Clear();
            ApiDownloadClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            ApiDownloadClient.Timeout = TimeSpan.FromSeconds(apiDownloadTimeout);
        }
    }
}

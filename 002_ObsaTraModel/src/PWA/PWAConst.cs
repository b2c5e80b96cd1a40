/*
 * Holds compile-time constants for the PWA code: timeouts and intervals in seconds, task type
 * strings, tunnel ports and URL, and request paths. Because these are const, their values are
 * copied into calling code when it is compiled, so changing one means rebuilding every assembly
 * that uses it.
 */
using ObsaTra.Model.PWA;

namespace ObsaTra.Model.PWA
{
    public static class PwaConst
    {
        public const int TimeoutSeconds = 30;
        /// <summary>
        /// 900 seconds is 15 minutes.
        /// </summary>
        public const int TokenExpiresInSeconds = 900;

        //=> must be correspond with server task types ( server/backend/src/routes/device/tasks.ts )
        public const string TaskDeployConfig = "deploy_config";
        public const string TaskUploadConfig = "upload_config";
        public const string TaskUploadLogs = "upload_logs";
        public const string TaskFirmwareUpdate = "firmware_update";
        public const string TaskSetTaskInterval = "set_taskinterval";
        public const string TaskCreateTunnel = "tunnel";
        public const string TaskRestartObsatra = "restart";
        public const string TaskDeleteReset = "delete_reset";

        /// <summary>
        /// 22, 80 and 5900 are the standard ports for SSH, HTTP and VNC.
        /// </summary>
        public const int TunnelPortSsh = 22;
        public const int TunnelPortWebInterface = 80;
        public const int TunnelPortVnc = 5900;
        public const string RemoteTunnelUrl = "http://remote.tunnel-service.example/";

        public const int CheckDeviceOnlineStateSec = 4;
        public const int UpdateSetTaskIntervalSec = 180;

        // after this interval without an answer from pwa, the ssa tries to
        // transmit pending task report and starts default local task
        public const int DefaultSsaSetTaskIntervalSec = 6;

        public const string PathDevice = "/obsaTraConfiguration/v1/devices";
        /// <summary>
        /// The concatenation happens at compile time and gives
        /// "/obsaTraConfiguration/v1/devices/info/".
        /// </summary>
        public const string PathDeviceInfo = PathDevice + "/info/";
        public const string PathToken = "/obsaTraConfiguration/token";
        public const string PathTask = "obsaTraConfiguration/v1/devices/task/";
        public const string PathFile = "obsaTraConfiguration/v1/devices/file/";
        public const string PathFileInfo = "obsaTraConfiguration/v1/devices/file/info/";
    }
}

/*
 * Probes every address in a search range for an obsaTra module over TCP and HTTP. The range is
 * expanded, known addresses are dropped, and one probe task starts per address. All probes share
 * one semaphore that caps them at 48 in flight, and one HttpClient with a 700 ms timeout. Each
 * probe checks port 80 with a 500 ms connect limit, asks the moduleinfo endpoint, falls back to
 * the version endpoint, and reads the serial number only for the log. A failure inside a probe
 * becomes null, and nulls are filtered out of the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using ObsaTra.Model.Components;

namespace ObsaTra.Model.Client
{
    /// <summary>
    /// Sucht obsaTra-Module über TCP.
    ///
    /// Statt eines UDP-Broadcasts wird jede Adresse im angegebenen Suchbereich direkt per TCP angesprochen. Dabei wird zunächst mit einem
    /// kurzen harten Connect-Timeout geprüft, ob auf Port 80 ein Listener antwortet. Ist der Port offen, wird das Modul über den
    /// /config-REST-Endpunkt identifiziert.
    /// </summary>
    internal class TcpSearchHelper
    {
        private const int HTTP_PORT = 80;
        /// <summary>
        /// Milliseconds allowed for the TCP connect of one address, enforced in IsPortOpenAsync.
        /// </summary>
        private const int CONNECT_TIMEOUT = 500;
        /// <summary>
        /// Milliseconds per HTTP request; an identified module costs two or three requests in a row
        /// (moduleinfo or version, then serial), each with this limit.
        /// </summary>
        private const int HTTP_TIMEOUT = 700;
        /// <summary>
        /// If every connect times out, 254 addresses need at least six rounds of 48 slots at 500
        /// ms, so about 3 s for the port checks alone.
        /// </summary>
        private const int MAX_PARALLEL = 48;

        /// <summary>
        /// Liefert alle obsaTras im Suchbereich die über TCP erreichbar sind.
        /// </summary>
        /// <param name="searchNetworks">Suchbereich, wird über SearchTargets.Expand aufgelöst.</param>
        /// <param name="ignoreAddresses">Im Suchbereich liegende, bereits bekannte Adressen, die übersprungen werden.</param>
        internal async Task<IReadOnlyList<TaltanorModule>> SearchObsaTrasAsync(string searchNetworks, ICollection<string> ignoreAddresses)
        {
            List<IPAddress> targets = SearchTargets.Expand(searchNetworks)
                .Where(x => ignoreAddresses == null || !ignoreAddresses.Contains(x.ToString()))
                .ToList();

            // Returns before any HttpClient or semaphore is created.
            if (targets.Count == 0) return new List<TaltanorModule>();

            LogWriter.Instance.Log(MessageType.INFO, "TcpSearchHelper fragt " + targets.Count + " Adressen über TCP/HTTP ab.");

            // Both objects are disposed only after Task.WhenAll has completed, so no probe can
            // still be using them.
            using (var httpClient = new HttpClient())
            using (var throttle = new SemaphoreSlim(MAX_PARALLEL))
            {
                httpClient.Timeout = TimeSpan.FromMilliseconds(HTTP_TIMEOUT);

                // All probe tasks are created at once and most wait on the semaphore. WhenAll
                // keeps the result order of the targets.
                TaltanorModule[] probeResults = await Task.WhenAll(targets.Select(x => ProbeAsync(x, httpClient, throttle))).ConfigureAwait(false);
                List<TaltanorModule> foundModules = probeResults.Where(x => x != null).ToList();

                LogWriter.Instance.Log(MessageType.INFO, "TcpSearchHelper beendet die Suche. Es wurden " + foundModules.Count + " obsatras über TCP/HTTP gefunden.");
                return foundModules;
            }
        }

        private async Task<TaltanorModule> ProbeAsync(IPAddress target, HttpClient httpClient, SemaphoreSlim throttle)
        {
            // The wait happens before the try, so the finally block releases only a slot that was
            // actually acquired.
            await throttle.WaitAsync().ConfigureAwait(false);
            try
            {
                // A closed or silent port costs no HTTP request.
                if (!await IsPortOpenAsync(target).ConfigureAwait(false)) return null;
                return await IdentifyAsync(target, httpClient).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // Logged as INFO because unreachable hosts are the normal case in a range scan.
                LogWriter.Instance.Log(MessageType.INFO, "TcpSearchHelper: " + target + " konnte nicht abgefragt werden: " + ex.Message);
                return null;
            }
            finally
            {
                throttle.Release();
            }
        }

        /// <summary>
        /// Prüft den TCP-Port mit hartem Timeout, da TcpClient.ConnectAsync selbst keinen Connect-Timeout kennt.
        /// </summary>
        private static async Task<bool> IsPortOpenAsync(IPAddress target)
        {
            using (var tcpClient = new TcpClient(AddressFamily.InterNetwork))
            {
                // The connect keeps running after a timeout. Leaving the using block disposes the
                // client and so ends it.
                Task connectTask = tcpClient.ConnectAsync(target, HTTP_PORT);

                // Whichever task finishes first decides. If the delay wins, the port counts as
                // closed.
                if (await Task.WhenAny(connectTask, Task.Delay(CONNECT_TIMEOUT)).ConfigureAwait(false) != connectTask)
                {
                    // The abandoned connect may still fail later, so its exception is observed
                    // here.
                    ObserveResult(connectTask);
                    return false;
                }

                try
                {
                    await connectTask.ConfigureAwait(false);
                }
                catch (SocketException)
                {
                    // A refused or unreachable connect means no listener. Other exception types go
                    // up to the catch in ProbeAsync.
                    return false;
                }

                return tcpClient.Connected;
            }
        }

        /// <summary>
        /// Ein ConnectAsync, das nach dem Timeout noch scheitert, darf nicht unbeobachtet bleiben.
        /// </summary>
        private static void ObserveResult(Task task)
        {
            // Reading Exception marks the fault as observed. OnlyOnFaulted skips the continuation
            // for tasks that end in any other way.
            task.ContinueWith(x => { var _ = x.Exception; }, TaskContinuationOptions.OnlyOnFaulted);
        }

        private static async Task<TaltanorModule> IdentifyAsync(IPAddress target, HttpClient httpClient)
        {
            string ip = target.ToString();

            // moduleinfo is tried first. version is asked only when moduleinfo yields no parsable
            // answer.
            TaltanorModule foundTaltanorModule = await IdentifyByModuleInfoAsync(ip, httpClient).ConfigureAwait(false);
            if (foundTaltanorModule == null) foundTaltanorModule = await IdentifyByVersionAsync(ip, httpClient).ConfigureAwait(false);
            // When neither endpoint gives a usable answer, the host is not treated as an obsaTra.
            if (foundTaltanorModule == null) return null;

            // The serial number is used only for the log line below and is null when its request
            // fails.
            string serialString = await GetApiTextAsync(httpClient, ip, "serial").ConfigureAwait(false);

            LogWriter.Instance.Log(MessageType.INFO, "TcpSearchHelper: obsaTra unter " + ip + " gefunden." +
                " Version: " + foundTaltanorModule.Version +
                ", Modulbezeichnung: " + (string.IsNullOrEmpty(foundTaltanorModule.ModuleName) ? "unbekannt" : foundTaltanorModule.ModuleName) +
                ", Seriennummer: " + (serialString == null ? "unbekannt" : serialString.Trim()));

            return foundTaltanorModule;
        }

        private static async Task<TaltanorModule> IdentifyByModuleInfoAsync(string ip, HttpClient httpClient)
        {
            string moduleInfoString = await GetApiTextAsync(httpClient, ip, "moduleinfo").ConfigureAwait(false);

            ModuleInfoResponse moduleInfo = ModuleInfoResponse.Parse(moduleInfoString);

            if (moduleInfo == null) return null;

            LogWriter.Instance.Log(MessageType.INFO, "TcpSearchHelper: moduleinfo von " + ip + ": " + moduleInfoString.Trim());

            // The module is created with the version from moduleinfo. ApplyTo then copies the
            // remaining parsed fields onto it.
            var probeModule = NewTaltanorModule(ip, moduleInfo.Version);
            moduleInfo.ApplyTo(probeModule);
            return probeModule;
        }

        private static async Task<TaltanorModule> IdentifyByVersionAsync(string ip, HttpClient httpClient)
        {
            string versionString = await GetApiTextAsync(httpClient, ip, "version").ConfigureAwait(false);

            // The raw version text must pass the plausibility check before it is trimmed and
            // stored.
            if (!ModuleInfoResponse.IsPlausibleVersion(versionString)) return null;

            return NewTaltanorModule(ip, versionString);
        }

        /// <summary>
        /// Erstellt ein über TCP gefundenes TaltanorModule mit validierter IP-Adresse.
        /// </summary>
        /// <param name="ip">Ziel-IP</param>
        /// <param name="version">Versionsstring des Ziels.</param>
        private static TaltanorModule NewTaltanorModule(string ip, string version)
        {
            // The flags record that the module was found by TCP and not by UDP broadcast.
            var probeModule = new TaltanorModule(ip)
            {
                AnswerUDP = false,
                AnswerTCP = true
            };

            // Trimming removes surrounding whitespace such as a trailing line break from the HTTP
            // body.
            probeModule.SetVersion(version.Trim());
            probeModule.SetIpValidated(ip);

            return probeModule;
        }

        private static async Task<string> GetApiTextAsync(HttpClient httpClient, string ip, string endpoint)
        {
            string url = "http://" + ip + "/config/" + ObsaTraClientProzessor.ApiVersion + "/" + endpoint;

            try
            {
                using (HttpResponseMessage response = await httpClient.GetAsync(url).ConfigureAwait(false))
                {
                    // A non-success status gives null, the same as a network failure, so callers
                    // cannot tell the two apart.
                    if (!response.IsSuccessStatusCode) return null;

                    return await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                }
            }
            catch (Exception)
            {
                // HttpClient timeouts and connection errors also end here as null.
                return null;
            }
        }
    }
}

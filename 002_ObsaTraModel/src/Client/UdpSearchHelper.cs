/*
 * Finds modules by UDP broadcast. One socket is created for each usable local IPv4 address, bound
 * to that address, and given its own receive loop on the thread pool. Then the ASCII text
 * "Version" is sent to the subnet broadcast address on port 62529. Each loop blocks on Receive
 * until no datagram arrives within the receive timeout. It parses every reply containing "obsatra"
 * into a TaltanorModule and stores it in a ConcurrentDictionary shared by all loops. The search
 * waits for every loop, closes the sockets and returns the modules, with duplicates merged by IP
 * address.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using ObsaTra.Model.Components;

namespace ObsaTra.Model.Client
{
    /// <summary>
    /// Sucht obsaTra-Module im Netz über UDP.
    ///
    /// Der Broadcast geht über die subnetzgerechte Broadcast-Adresse jedes lokalen Netzwerkadapters. Das beschränkt das Senden zuverlässig
    /// auf die lokal angeschlossenen Netze. Es hilft allerdings nicht bei Netzkonfigurationen, die Broadcast unterdrücken. Dort greift
    /// die Suche über TCP.
    /// </summary>
    internal class UdpSearchHelper
    {
        /// <summary>
        /// Destination port of the broadcast. Replies come back to the port the system assigns at
        /// Bind.
        /// </summary>
        private const int TALTANOR_UDP_PORT = 62529;
        /// <summary>
        /// Used when the constructor gets zero or a negative value.
        /// </summary>
        private const int DEFAULT_UDP_TIMEOUT = 750;

        /// <summary>
        /// IOControl-Code, mit dem unter Windows abgeschaltet wird, dass eine ICMP-Port-unreachable Rückmeldung eines zuvor gesendeten Datagramms
        /// den nächsten Empfang mit WSAECONNRESET abbricht.
        /// </summary>
        private const int SIO_UDP_CONNRESET = -1744830452;

        /// <summary>
        /// This applies to each Receive call, so every reply restarts the wait. A loop ends only
        /// after this much silence, and the whole search can take longer while replies keep coming.
        /// </summary>
        private readonly int udpTimeout;
        private readonly Regex ipRegex = new Regex(@"\b(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\b");

        internal UdpSearchHelper(int argUdpTimeout)
        {
            // For example, 0 or -5 become 750 ms.
            udpTimeout = (argUdpTimeout > 0) ? argUdpTimeout : DEFAULT_UDP_TIMEOUT;
        }

        /// <summary>
        /// Liefert alle über UDP erreichbaren obsaTras im Netz.
        /// </summary>
        internal async Task<IReadOnlyList<TaltanorModule>> SearchObsaTrasAsync()
        {
            LogWriter.Instance.Log(MessageType.INFO, "UdpSearchHelper startet die Suche nach obsaTras...");

            // Keyed by IP address, so a module that answers on several adapters is counted once.
            var foundModules = new ConcurrentDictionary<string, TaltanorModule>();
            var tasks = new List<Task>();
            var sockets = new List<Socket>();

            SearchViaBroadcast(foundModules, tasks, sockets);

            // Completes only when every receive loop has timed out or ended on an error.
            await Task.WhenAll(tasks).ConfigureAwait(false);

            foreach (Socket socket in sockets)
            {
                // Errors on close are ignored, so one bad socket does not stop the others from
                // closing.
                try { socket.Close(); } catch { }
            }

            LogWriter.Instance.Log(MessageType.INFO, "UdpSearchHelper beendet die Suche. Es wurden " + foundModules.Count + " obsatras im Netz gefunden.");
            return foundModules.Values.ToList();
        }

        /// <summary>
        /// Sendet den "Version"-Broadcast über alle lokalen IPv4-Netzwerkadapter.
        /// </summary>
        private void SearchViaBroadcast(ConcurrentDictionary<string, TaltanorModule> foundModules, List<Task> tasks, List<Socket> sockets)
        {
            // The same request bytes go out on every adapter.
            byte[] sendBuffer = Encoding.ASCII.GetBytes("Version");

            foreach (LocalAddress localAddress in GetLocalIPv4Addresses())
            {
                try
                {
                    // Any exception in this block skips only this adapter. The other adapters are
                    // still used.
                    var bcSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                    bcSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, true);
                    bcSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.IpTimeToLive, true);
                    bcSocket.ReceiveTimeout = udpTimeout;
                    // Set before any datagram is sent, so an ICMP error from the broadcast cannot
                    // abort the first Receive.
                    DisableUdpConnReset(bcSocket);
                    // Port 0 lets the system pick a free port. Binding to the adapter address
                    // sends the broadcast out through that adapter.
                    bcSocket.Bind(new IPEndPoint(localAddress.Address, 0));
                    sockets.Add(bcSocket);

                    // The loop starts before SendTo, so replies are read as soon as they arrive.
                    Task task = Task.Run(() => ReceiveLoop(bcSocket, foundModules));
                    tasks.Add(task);

                    IPAddress broadcastAddress = GetBroadcastAddress(localAddress.Address, localAddress.Mask);
                    bcSocket.SendTo(sendBuffer, new IPEndPoint(broadcastAddress, TALTANOR_UDP_PORT));

                    LogWriter.Instance.Log(MessageType.INFO, "UdpSearchHelper sendet Broadcast über " + localAddress.AdapterName + " (" + localAddress.Address + ") an " + broadcastAddress + ".");
                }
                catch (Exception ex)
                {
                    LogWriter.Instance.Log(MessageType.WARNING, "UdpSearchHelper: Broadcast über " + localAddress.AdapterName + " (" + localAddress.Address + ") nicht möglich: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Liefert alle aktiven, nicht-Loopback IPv4-Adressen der lokalen Netzwerkadapter inklusive ihrer Subnetzmaske. Adressen ohne brauchbare
        /// Subnetzmaske, also ohne IPv4Mask bzw. mit einer Maske wie 0.0.0.0 oder 255.255.255.255, werden mit einem Log-Hinweis übersprungen.
        /// Auf diesen Netzen liefe der Broadcast fehl.
        /// </summary>
        private static IEnumerable<LocalAddress> GetLocalIPv4Addresses()
        {
            var addresses = new List<LocalAddress>();

            foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces())
            {
                // Adapters that are down or loopback are skipped before their properties are read.
                if (networkInterface.OperationalStatus != OperationalStatus.Up) continue;
                if (networkInterface.NetworkInterfaceType == NetworkInterfaceType.Loopback) continue;

                IPInterfaceProperties properties;

                try
                {
                    // If reading the properties throws, only this adapter is skipped.
                    properties = networkInterface.GetIPProperties();
                }
                catch (Exception ex)
                {
                    LogWriter.Instance.Log(MessageType.INFO, "UdpSearchHelper: Adapter " + networkInterface.Name + " wird übersprungen: " + ex.Message);
                    continue;
                }

                foreach (UnicastIPAddressInformation unicast in properties.UnicastAddresses)
                {
                    // Only IPv4 is used, because broadcast exists only there.
                    if (unicast.Address.AddressFamily != AddressFamily.InterNetwork) continue;
                    if (IPAddress.IsLoopback(unicast.Address)) continue;

                    byte[] octets = unicast.Address.GetAddressBytes();
                    if (octets[0] == 169 && octets[1] == 254) continue; // Link-local Adressen

                    if (!HasUsableMask(unicast.IPv4Mask))
                    {
                        LogWriter.Instance.Log(MessageType.INFO, "UdpSearchHelper: " + unicast.Address + " auf " + networkInterface.Name + " hat keine für Broadcast nutzbare Subnetzmaske und wird übersprungen.");
                        continue;
                    }

                    // An adapter with several IPv4 addresses yields one entry for each, and later
                    // one socket for each.
                    addresses.Add(new LocalAddress(networkInterface.Name, unicast.Address, unicast.IPv4Mask));
                }
            }

            return addresses;
        }

        /// <summary>
        /// Eine Subnetzmaske muss ungleich 0.0.0.0 und ungleich 255.255.255.255 sein, damit eine echte Broadcast-Adresse daraus ableitbar ist.
        /// </summary>
        private static bool HasUsableMask(IPAddress mask)
        {
            // A missing or non-IPv4 mask cannot yield a broadcast address.
            if (mask == null) return false;
            if (mask.AddressFamily != AddressFamily.InterNetwork) return false;

            byte[] octets = mask.GetAddressBytes();

            bool isUnnumberedMask = (octets[0] == 0 && octets[1] == 0 && octets[2] == 0 && octets[3] == 0);
            bool isHostRouteMask = (octets[0] == 255 && octets[1] == 255 && octets[2] == 255 && octets[3] == 255);

            return (isUnnumberedMask == false && isHostRouteMask == false);
        }

        /// <summary>
        /// Unter Windows bricht eine ICMP-Port-unreachable Rückmeldung eines zuvor gesendeten Datagramms den nächsten Empfang standardmäßig mit
        /// WSAECONNRESET ab. Das wird hier per IOControl(SIO_UDP_CONNRESET) ausgeschaltet. Auf anderen Betriebssystemen kann das IOControl
        /// eine Exception werfen, weswegen es hier in einen try/catch-Block verpackt ist.
        /// </summary>
        private static void DisableUdpConnReset(Socket socket)
        {
            try
            {
                // If this fails, the socket is still used, and the receive loop skips
                // ConnectionReset errors instead.
                socket.IOControl(SIO_UDP_CONNRESET, new byte[4], null);
            }
            catch (Exception ex)
            {
                LogWriter.Instance.Log(MessageType.INFO, "UdpSearchHelper: SIO_UDP_CONNRESET konnte nicht gesetzt werden: " + ex.Message);
            }
        }

        /// <summary>
        /// Leitet aus Adresse und Subnetzmaske die zugehörige Broadcast-Adresse ab.
        /// </summary>
        private static IPAddress GetBroadcastAddress(IPAddress address, IPAddress subnetMask)
        {
            byte[] address_bytes = address.GetAddressBytes();
            byte[] mask_bytes = subnetMask.GetAddressBytes();

            // Both values are IPv4 here. A mismatch throws, and the per-adapter catch in
            // SearchViaBroadcast handles it.
            if (address_bytes.Length != mask_bytes.Length) throw new ArgumentException("Address and mask length mismatch.");

            byte[] broadcast_bytes = new byte[address_bytes.Length];

            for (int i = 0; i < broadcast_bytes.Length; i++)
            {
                broadcast_bytes[i] = (byte)(address_bytes[i] | (mask_bytes[i] ^ 255));
            }

            return new IPAddress(broadcast_bytes);
        }

        /// <summary>
        /// Empfangsschleife eines Sockets bis zum Timeout.
        /// </summary>
        private void ReceiveLoop(Socket socket, ConcurrentDictionary<string, TaltanorModule> foundModules)
        {
            // One buffer is reused for every reply, and only the first receivedLength bytes are
            // decoded each time.
            byte[] receiveBuffer = new byte[1024];

            while (true)
            {
                int receivedLength;

                try
                {
                    // Blocks until a datagram arrives or udpTimeout passes.
                    receivedLength = socket.Receive(receiveBuffer);
                }
                catch (SocketException ex) when (ex.SocketErrorCode == SocketError.TimedOut)
                {
                    // The timeout is the normal end of the loop.
                    break;
                }
                catch (SocketException ex) when (ex.SocketErrorCode == SocketError.ConnectionReset)
                {
                    // ConnectionReset is skipped and the loop keeps listening.
                    continue;
                }
                catch (ObjectDisposedException)
                {
                    // The socket was closed, so the loop ends.
                    break;
                }
                catch (SocketException ex)
                {
                    LogWriter.Instance.Log(MessageType.WARNING, "UdpSearchHelper: Empfang abgebrochen (" + ex.SocketErrorCode + "): " + ex.Message);
                    // Any other socket error ends only this adapter's loop.
                    break;
                }

                // ASCII decoding turns bytes above 127 into '?'.
                string receivedString = Encoding.ASCII.GetString(receiveBuffer, 0, receivedLength);

                LogWriter.Instance.Log(MessageType.INFO, "UdpSearchHelper: Response: " + receivedString);

                // Only replies whose text contains "obsatra" in any case count, so other devices
                // answering on the same port are ignored.
                if (receivedString.ToLower().Contains("obsatra"))
                {
                    TaltanorModule taltanorModule;
                    try
                    {
                        // A reply whose first line is too short is logged as a warning and
                        // skipped. The loop then reads the next datagram.
                        taltanorModule = ParseModuleFromResponse(receivedString);
                    }
                    catch (ArgumentOutOfRangeException ex)
                    {
                        LogWriter.Instance.Log(MessageType.WARNING, "UdpSearchHelper: Antwort nicht auswertbar: " + ex.Message);
                        continue;
                    }
                    // The key is the address from the second reply line. TryAdd keeps the first
                    // module stored for an address and ignores later ones.
                    foundModules.TryAdd(taltanorModule.GetIpAddress(), taltanorModule);
                }
            }
        }

        /// <summary>
        /// Erstellt aus einer UDP-Broadcast-Antwort ein TaltanorModule.
        /// </summary>
        private TaltanorModule ParseModuleFromResponse(string callbackString)
        {
            // Line endings are shown as markers so that the whole reply fits on one log line.
            string debugString = callbackString.Replace("\r\n", "[CRNL]").Replace("\n", "[NL]").Replace("\r", "[CR]");
            LogWriter.Instance.Log(MessageType.INFO, "ParseModuleFromResponse: " + debugString);

            // This value stays as the address when the reply has only one non-empty line.
            var taltanorModule = new TaltanorModule("?.?.?.?")
            {
                AnswerUDP = true,
                AnswerTCP = false
            };

            // Lines are split at "\n" only and empty lines are dropped, so the positions below
            // count non-empty lines.
            string[] elements = callbackString.Split(new string[] { "\n" }, StringSplitOptions.RemoveEmptyEntries);

            // The first line must be at least 13 characters long, since the first 13 are cut off
            // before the version. A shorter line throws, and the receive loop skips that reply.
            taltanorModule.SetVersion(elements[0].Remove(0, 13));

            if (elements.Count() > 1)
            {
                string[] IPs = elements[1].Split('/');
                taltanorModule.IpAddress = IPs[0];
            }

            // The second address is stored only if the regex finds an IPv4 address in it.
            if (elements.Count() > 2)
            {
                string[] IPs = elements[2].Split('/');
                if (ipRegex.Match(IPs[0]).Success) taltanorModule.IpAddress2 = IPs[0];
            }

            // The third address follows the same rule as the second.
            if (elements.Count() > 3)
            {
                string[] IPs = elements[3].Split('/');
                if (ipRegex.Match(IPs[0]).Success) taltanorModule.IpAddress3 = IPs[0];
            }

            // Key=value lines are recognised at any position, even among the first four. A
            // repeated key overwrites the earlier value.
            foreach (string element in elements)
            {
                if (element.StartsWith("MAC="))
                {
                    taltanorModule.MacAddress = element.Replace("MAC=", string.Empty);
                }
                else if (element.StartsWith("ModuleID="))
                {
                    // Values that do not parse leave the field unchanged. This holds for every
                    // numeric key below.
                    if (short.TryParse(element.Replace("ModuleID=", string.Empty), out short moduleId))
                    {
                        taltanorModule.SetModuleId(moduleId);
                    }
                }
                else if (element.StartsWith("InterconnectionStatus="))
                {
                    if (int.TryParse(element.Replace("InterconnectionStatus=", string.Empty), out int networkStatus))
                    {
                        // The integer is cast directly to the enum type.
                        taltanorModule.NetworkState = (TaltanorCompositeNetworkState)networkStatus;
                    }
                }
                else if (element.StartsWith("ConfigMaster="))
                {
                    if (int.TryParse(element.Replace("ConfigMaster=", string.Empty), out int configMaster))
                    {
                        taltanorModule.ConfigMaster = configMaster;
                    }
                }
                else if (element.StartsWith("Datamaster="))
                {
                    if (int.TryParse(element.Replace("Datamaster=", string.Empty), out int dataMaster))
                    {
                        taltanorModule.DataMaster = dataMaster;
                    }
                }
                else if (element.StartsWith("ModuleName="))
                {
                    taltanorModule.ModuleName = element.Replace("ModuleName=", string.Empty);
                }
            }

            return taltanorModule;
        }

        /// <summary>
        /// Holds adapter name, address and mask as gathered in GetLocalIPv4Addresses, for socket
        /// setup and log texts.
        /// </summary>
        private sealed class LocalAddress
        {
            public LocalAddress(string adapterName, IPAddress address, IPAddress mask)
            {
                AdapterName = adapterName;
                Address = address;
                Mask = mask;
            }

            public string AdapterName { get; }

            public IPAddress Address { get; }

            public IPAddress Mask { get; }
        }
    }
}

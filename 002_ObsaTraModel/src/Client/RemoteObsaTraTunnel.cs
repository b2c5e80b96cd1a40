/*
 * Talks to the remote tunnel service over HTTPS. It asks for the next remote port, checks whether
 * that port is open, and triggers a refresh of the key list on the server. Each call builds and
 * disposes its own HttpClient, sends the x-taltanor-key header and expects a plain-text answer.
 * None of the methods lets an exception escape: transport errors, non-success status codes and
 * unusable bodies are logged and turned into a fallback result of 0 or false.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace ObsaTra.Model.Client
{
    internal class RemoteObsaTraTunnel
    {
        /// <summary>
        /// Sent as the x-taltanor-key header on every request of this class.
        /// </summary>
        private static readonly string taltanorKey = "YOUR_TALTANOR_KEY";

        /// <summary>
        /// Returns the port number sent in the body, or 0 when the request fails, the status is not
        /// successful or the body is not an integer, so callers must treat 0 as no port.
        /// </summary>
        public static async Task<int> GetNextRemotePort()
        {
            int remotePort = 0;
            string url = "https://remote.dispense-cloud.example/port_allocator.php";

            // Handler and client are disposed at the end of each call, so no connection is kept
            // between calls.
            using (HttpClientHandler clientHandler = new HttpClientHandler())
            {
                using (var client = new HttpClient(clientHandler))
                {
                    client.DefaultRequestHeaders.Add("Accept", "text/plain");
                    client.DefaultRequestHeaders.Add("x-taltanor-key", taltanorKey);
                    try
                    {
                        var response = await client.GetAsync(url);
                        if (response.IsSuccessStatusCode)
                        {
                            string answerContent = await response.Content.ReadAsStringAsync() ?? "";
                            try
                            {
                                // Trailing newlines are stripped before conversion, so a body of
                                // '40123\n' yields 40123. An empty or non-numeric body throws, is
                                // caught just below, and leaves the port at 0.
                                remotePort = Convert.ToInt32(answerContent.TrimEnd('\n'));
                            }
                            catch (Exception e) 
                            {
                                LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "RemoteObsaTraTunnel.GetReotePort(): " + answerContent + " konnte nicht in ein int umgewandelt werden!");
                            }
                        }
                        else
                        {
                            LogWriter.Instance.Log(MessageType.WARNING, TextMessageType.NO_SUCCESS.ToString() + " | GetReotePort(): " + response.ReasonPhrase.ToString());
                        }
                    }
                    catch (Exception e)
                    {
                        // Covers transport failures such as a timeout or an unreachable host; the
                        // port then stays 0.
                        LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, TextMessageType.ERROR.ToString() + " | " + e.Message);
                    }
                }
            }

            return remotePort;
        }

        public static async Task<bool> IsRemotePortOpen()
        {
            bool isRemotePortOpen = false;
            string url = "https://remote.dispense-cloud.example/port_is_open.php";
            // Starting from 'false' makes every failure path, including a non-success status or an
            // exception, end in a closed port.
            string answerContent = "false";

            using (HttpClientHandler clientHandler = new HttpClientHandler())
            {
                using (var client = new HttpClient(clientHandler))
                {
                    LogWriter.Instance.Log(MessageType.INFO, TextMessageType.REQUEST.ToString() + " | " + url);
                    client.DefaultRequestHeaders.Add("Accept", "text/plain");
                    client.DefaultRequestHeaders.Add("x-taltanor-key", taltanorKey);
                    try
                    {
                        var response = await client.GetAsync(url);
                        if (response.IsSuccessStatusCode)
                        {
                            answerContent = await response.Content.ReadAsStringAsync() ?? "";
                            answerContent = answerContent.TrimEnd('\n');
                        }
                        else
                        {
                            LogWriter.Instance.Log(MessageType.WARNING, TextMessageType.NO_SUCCESS.ToString() + " | IsReotePortOpen(): " + response.ReasonPhrase.ToString());
                        }
                    }
                    catch (Exception e)
                    {

                        LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, TextMessageType.ERROR.ToString() + " | " + e.Message);
                    }
                }
            }
            // Only the exact, case-sensitive body 'true' counts as open, after trailing newlines
            // are removed; 'True' or 'true ' yield false.
            if ("true".Equals(answerContent))
            {
                isRemotePortOpen = true;
            }
            
            return isRemotePortOpen;
        }

        /// <summary>
        /// Triggers the refresh of the key list on the remote server.
        /// </summary>
        public static async Task<bool> GetNewSsaKeysFromCloud()
        {
            // Starts as success and turns false only on a non-success status or an exception; the
            // response body is never read.
            bool result = true;
            string url = "https://remote.dispense-cloud.example/refresh_keylist.php";

            using (HttpClientHandler clientHandler = new HttpClientHandler())
            {
                using (var client = new HttpClient(clientHandler))
                {
                    client.DefaultRequestHeaders.Add("Accept", "text/plain");
                    client.DefaultRequestHeaders.Add("x-taltanor-key", taltanorKey);
                    try
                    {
                        // The GET itself triggers the refresh, so a success status is all that is
                        // checked.
                        var response = await client.GetAsync(url);
                        if (response.IsSuccessStatusCode)
                        {
                            LogWriter.Instance.Log(MessageType.INFO, "RemoteObsaTraTunnel.GetNewSsaKeysFromCloud(): Success");
                        }
                        else
                        {
                            LogWriter.Instance.Log(MessageType.WARNING, TextMessageType.NO_SUCCESS.ToString() + " | GetNewSsaKeysFromCloud(): " + response.ReasonPhrase.ToString());
                            result = false;
                        }
                    }
                    catch (Exception e)
                    {
                        LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, TextMessageType.ERROR.ToString() + " | RemoteObsaTraTunnel.GetNewSsaKeysFromCloud(): " + e.Message);
                        result = false;
                    }
                }
            }

            return result;
        }
    }
}

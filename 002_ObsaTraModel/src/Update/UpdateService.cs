using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace ObsaTra.Model.Update
{
    /// <summary>
    /// Vom Server erkannte Zielversion — Ergebnis einer Versionsprüfung.
    /// </summary>
    public sealed class UpdateInfo
    {
        /// <summary>
        /// Vom Server gemeldete Version; null, wenn die Quelle keine auswertbare Versionsangabe nennt.
        /// </summary>
        public Version Version { get; }

        /// <summary>
        /// Adresse — oder bei lokaler/USB-Installation der Dateiname — des Installationspakets.
        /// </summary>
        public string DownloadUrl { get; }

        /// <summary>
        /// Gibt an, ob der Server das Update als verbindlich kennzeichnet.
        /// </summary>
        public bool Mandatory { get; }

        /// <summary>
        /// Nimmt eine zerlegte Versionsmeldung auf.
        /// </summary>
        public UpdateInfo(Version version, string downloadUrl, bool mandatory)
        {
            Version = version;
            DownloadUrl = downloadUrl;
            Mandatory = mandatory;
        }
    }

    /// <summary>
    /// Erfragt die vom Server gemeldete Version und lädt das angebotene Installationspaket.
    /// </summary>
    public sealed class UpdateService
    {
        /// <summary>
        /// The version check gets a 30-second limit. A large installation package must not hit a
        /// fixed timeout, so downloads are limited only by the cancellation token.
        /// </summary>
        private static readonly HttpClient checkClient = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        private static readonly HttpClient downloadClient = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

        /// <summary>
        /// Liest die Versionsmeldung aus einer Adresse, einem Dateipfad oder einem UNC-/USB-Pfad.
        /// Gibt null zurück, wenn die Quelle nicht erreichbar ist.
        /// </summary>
        /// <param name="source">Internetadresse (http/https) oder Dateipfad bzw. UNC-Pfad.</param>
        /// <param name="cancellationToken">Bricht die Prüfung ab.</param>
        /// <returns>Vom Server gemeldete Version; null, wenn die Quelle nicht erreichbar ist.</returns>
        public async Task<UpdateInfo> CheckAsync(string source, CancellationToken cancellationToken)
        {
            // A missing source is treated like an unreachable one: the caller gets null, not an
            // exception.
            if (string.IsNullOrWhiteSpace(source))
            {
                LogWriter.Instance.Log(MessageType.WARNING, "Versionsprüfung: keine Update-Quelle konfiguriert.");
                return null;
            }
            string xml;
            try
            {
                if (IsHttp(source))
                {
                    // ConfigureAwait(false) is used because the result is never touched on the
                    // calling context.
                    using (HttpResponseMessage response = await checkClient.GetAsync(source, cancellationToken).ConfigureAwait(false))
                    {
                        response.EnsureSuccessStatusCode();
                        xml = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    }
                }
                else
                {
                    xml = File.ReadAllText(source);
                }
            }
            catch (Exception exc)
            {
                LogWriter.Instance.Log(MessageType.WARNING, "Versionsprüfung: Quelle " + source + " nicht erreichbar: " + exc.Message);
                return null;
            }
            try
            {
                // Malformed XML throws inside Parse and is handled by the catch below.
                XElement root = XDocument.Parse(xml).Root;
                if (root == null)
                {
                    LogWriter.Instance.Log(MessageType.WARNING, "Versionsprüfung: " + source + " enthält kein auswertbares XML.");
                    return null;
                }
                string versionText = ElementValue(root, "version");
                string downloadUrl = ElementValue(root, "url");
                // A missing element or any text other than true/false (case-insensitive) leaves
                // mandatory at false.
                bool.TryParse(ElementValue(root, "mandatory"), out bool mandatory);
                // Version and DownloadUrl may both be null here. IsUpdateAvailable and
                // DownloadAsync check them separately.
                return new UpdateInfo(ParseVersion(versionText), downloadUrl, mandatory);
            }
            catch (Exception exc)
            {
                LogWriter.Instance.Log(MessageType.WARNING, "Versionsprüfung: " + source + " konnte nicht zerlegt werden: " + exc.Message);
                return null;
            }
        }

        /// <summary>
        /// Gibt an, ob die vom Server gemeldete Version neuer ist als die installierte.
        /// </summary>
        /// <param name="info">Ergebnis der Versionsprüfung; null -> keine Aussage möglich.</param>
        /// <param name="installedVersion">Installierte Programmversion.</param>
        /// <returns>True, wenn die angebotene Version neuer ist.</returns>
        public static bool IsUpdateAvailable(UpdateInfo info, Version installedVersion)
        {
            // Any null gives false, and so does an equal version. A version without a build part
            // counts as lower: 1.0 is less than 1.0.0.
            return (info != null) && (info.Version != null) && (installedVersion != null) &&
                (info.Version > installedVersion);
        }

        /// <summary>
        /// Lädt das verlinkte Installationspaket in einen Zielordner.
        /// Der vom Server gemeldete Dateiname wird übernommen, damit Installer und Versionsdatei zueinander passen.
        /// </summary>
        /// <param name="info">Ergebnis der Versionsprüfung.</param>
        /// <param name="targetFolder">Zielordner; wird bei Bedarf angelegt.</param>
        /// <param name="progress">Anteil des geladenen Paketes (0 bis 1); null -> kein Fortschritt.</param>
        /// <param name="cancellationToken">Bricht den Download ab.</param>
        /// <returns>Pfad des gespeicherten Installationspakets.</returns>
        public async Task<string> DownloadAsync(UpdateInfo info, string targetFolder, IProgress<double> progress, CancellationToken cancellationToken)
        {
            if ((info == null) || string.IsNullOrWhiteSpace(info.DownloadUrl))
            {
                throw new InvalidOperationException("Die Update-Quelle nennt keine Adresse für das Installationspaket.");
            }
            // For http addresses the name comes from the URI path, so the query string and
            // fragment never reach the file name. Escaped characters are unescaped.
            string fileName = FileNameFrom(info.DownloadUrl);
            // An address that ends in a slash yields an empty name and is rejected here.
            if (string.IsNullOrEmpty(fileName))
            {
                throw new InvalidOperationException("Aus der Adresse " + info.DownloadUrl + " lässt sich kein Dateiname ableiten.");
            }
            // CreateDirectory does nothing if the folder already exists.
            Directory.CreateDirectory(targetFolder);
            string targetFile = Path.Combine(targetFolder, fileName);
            LogWriter.Instance.Log(MessageType.INFO, "Update: " + info.DownloadUrl + " -> " + targetFile);

            if (IsHttp(info.DownloadUrl))
            {
                // ResponseHeadersRead streams the body instead of buffering the whole package in
                // memory, which is what makes progress reporting possible.
                using (HttpResponseMessage response = await downloadClient.GetAsync(info.DownloadUrl, HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false))
                {
                    response.EnsureSuccessStatusCode();
                    // ContentLength is null when the server sends no length. No progress is
                    // reported then, but the copy still finishes.
                    long? total = response.Content.Headers.ContentLength;
                    using (Stream source = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
                    using (FileStream target = File.Create(targetFile))
                    {
                        await CopyAsync(source, target, total, progress, cancellationToken).ConfigureAwait(false);
                    }
                }
            }
            else
            {
                // Here DownloadUrl is a file or UNC path. Its length is known, so progress always
                // works on this path.
                using (FileStream source = File.OpenRead(info.DownloadUrl))
                using (FileStream target = File.Create(targetFile))
                {
                    await CopyAsync(source, target, source.Length, progress, cancellationToken).ConfigureAwait(false);
                }
            }
            LogWriter.Instance.Log(MessageType.INFO, "Update: " + targetFile + " vollständig geladen.");
            return targetFile;
        }

        /// <summary>
        /// Kopiert einen Datenstrom und meldet dabei den bereits übertragenen Anteil weiter.
        /// </summary>
        private static async Task CopyAsync(Stream source, Stream target, long? total, IProgress<double> progress, CancellationToken cancellationToken)
        {
            // 81920 bytes matches the Stream.CopyTo default and stays below the large-object-heap
            // threshold.
            byte[] buffer = new byte[81920];
            long copied = 0;
            int read;
            while ((read = await source.ReadAsync(buffer, 0, buffer.Length, cancellationToken).ConfigureAwait(false)) > 0)
            {
                await target.WriteAsync(buffer, 0, read, cancellationToken).ConfigureAwait(false);
                copied += read;
                // The total must be positive to avoid dividing by zero. Example: 40960 of 163840
                // bytes copied reports 0.25.
                if ((progress != null) && total.HasValue && (total.Value > 0))
                {
                    progress.Report((double)copied / total.Value);
                }
            }
        }

        private static bool IsHttp(string address)
        {
            // The scheme check ignores case. Every other scheme falls through to the file-path
            // branch.
            return address.StartsWith("http://", StringComparison.OrdinalIgnoreCase) ||
                address.StartsWith("https://", StringComparison.OrdinalIgnoreCase);
        }

        private static string FileNameFrom(string address)
        {
            if (IsHttp(address))
            {
                return Path.GetFileName(new Uri(address).LocalPath);
            }
            return Path.GetFileName(address);
        }

        /// <summary>
        /// Liest den getrimmten Text eines Unterelements; null, wenn es fehlt.
        /// </summary>
        private static string ElementValue(XElement item, string name)
        {
            XElement element = item.Element(name);
            return (element == null) ? null : element.Value.Trim();
        }

        /// <summary>
        /// Versionsmeldung des Servers (z. B. <c>1.0.0.2</c> oder nur <c>1.0</c>).
        /// </summary>
        private static Version ParseVersion(string versionText)
        {
            // Version.TryParse needs two to four numeric parts, so "1" or "1.0-beta" produce null,
            // not an error.
            if ((string.IsNullOrEmpty(versionText)) || (!Version.TryParse(versionText, out Version version)))
            {
                LogWriter.Instance.Log(MessageType.INFO, "Versionsprüfung: die Quelle nennt keine auswertbare Version (" + (versionText ?? "fehlt") + ").");
                return null;
            }
            return version;
        }
    }
}

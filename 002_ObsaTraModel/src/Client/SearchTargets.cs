/*
 * Turns the configured search area into the list of IPv4 addresses one scan probes, and checks
 * such a setting before it is stored. Expand and Validate share Parse, which splits the text and
 * expands each piece through ExpandEntry into a CIDR network, an address range or a single
 * address. Parse removes duplicates while keeping the first-seen order. Pieces that cannot be
 * expanded become German messages: Expand logs them as warnings and cuts the result to
 * MAX_TARGETS, while Validate returns them together with an over-limit message. Addresses are
 * handled as 32-bit unsigned integers, so ranges and masks become plain arithmetic.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

namespace ObsaTra.Model.Client
{
    /// <summary>
    /// Expands the "Suche nach angeschlossenen Modulen in diesem Bereich" setting into
    /// individual IP addresses. Accepts entries in CIDR notation "192.168.10.0/24",
    /// ranges "192.168.10.20-192.168.10.40" or "192.168.10.20-40", as well as single
    /// addresses, separated by ";", "," or whitespace.
    /// </summary>
    internal static class SearchTargets
    {
        /// <summary>
        /// Networks with a prefix length below this are not expanded into their addresses.
        /// </summary>
        internal const int MIN_PREFIX_LENGTH = 22;

        /// <summary>
        /// Upper bound of the number of addresses one scan probes. A configuration that
        /// resolves to more addresses is reduced to the beginning of this limit.
        /// </summary>
        internal const int MAX_TARGETS = 1024;

        /// <summary>
        /// Expands the configured search area into individual IP addresses, duplicates and
        /// network/broadcast addresses removed. Entries that cannot be expanded are skipped
        /// and reported to the log.
        /// </summary>
        internal static List<IPAddress> Expand(string searchNetworks)
        {
            List<string> notConvertible = new List<string>();
            List<IPAddress> targets = Parse(searchNetworks, notConvertible);

            foreach (string entry in notConvertible)
            {
                LogWriter.Instance.Log(MessageType.WARNING, "SearchTargets: " + entry);
            }

            // Truncation keeps the first 1024 addresses in configuration order, so addresses from
            // entries written later may not be probed at all.
            if (targets.Count > MAX_TARGETS)
            {
                LogWriter.Instance.Log(MessageType.WARNING, "SearchTargets: Es wurden " + targets.Count + " Zieladressen konfiguriert. Es werden nur die ersten " + MAX_TARGETS + " Adressen abgefragt.");
                targets.RemoveRange(MAX_TARGETS, targets.Count - MAX_TARGETS);
            }

            return targets;
        }

        /// <summary>
        /// Checks whether the configured search area expands into a usable, bounded set of
        /// addresses. Returns null if it does, otherwise a description of what is wrong.
        /// </summary>
        internal static string Validate(string searchNetworks)
        {
            List<string> errors = new List<string>();
            // The error list also collects the per-entry messages, so Validate reports bad entries
            // and the total count together.
            List<IPAddress> targets = Parse(searchNetworks, errors);

            if (targets.Count > MAX_TARGETS)
            {
                errors.Add("Insgesamt " + targets.Count + " Adressen. Erlaubt sind maximal " + MAX_TARGETS + ".");
            }

            if (errors.Count == 0)
            {
                return null;
            }

            return string.Join(Environment.NewLine, errors);
        }

        /// <summary>
        /// Expands the configured entries. Entries that cannot be expanded are reported
        /// in "errors" instead of being dropped silently.
        /// </summary>
        private static List<IPAddress> Parse(string searchNetworks, List<string> errors)
        {
            List<IPAddress> result = new List<IPAddress>();
            // Duplicates are detected by the text form of the address, so a host listed singly and
            // again inside a range is probed once, at its first position.
            HashSet<string> seen = new HashSet<string>();

            if (string.IsNullOrWhiteSpace(searchNetworks))
            {
                return result;
            }

            string[] entries = searchNetworks.Split(new[] { ';', ',', ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string rawEntry in entries)
            {
                string entry = rawEntry.Trim();
                if (entry.Length == 0)
                {
                    continue;
                }

                IEnumerable<IPAddress> addresses = ExpandEntry(entry, errors);
                foreach (IPAddress address in addresses)
                {
                    if (seen.Add(address.ToString()))
                    {
                        result.Add(address);
                    }
                }
            }

            return result;
        }

        private static IEnumerable<IPAddress> ExpandEntry(string entry, List<string> errors)
        {
            // An entry containing '/' is treated as CIDR even if it also contains '-'.
            if (entry.Contains("/"))
            {
                return ExpandCidr(entry, errors);
            }

            if (entry.Contains("-"))
            {
                return ExpandRange(entry, errors);
            }

            IPAddress address;
            if (!TryParseIPv4(entry, out address))
            {
                errors.Add("'" + entry + "' ist keine gültige IP-Adresse.");
                return new List<IPAddress>();
            }

            return new List<IPAddress> { address };
        }

        private static IEnumerable<IPAddress> ExpandCidr(string entry, List<string> errors)
        {
            List<IPAddress> result = new List<IPAddress>();

            string[] parts = entry.Split('/');
            IPAddress address;
            int prefixLength;
            if (parts.Length != 2 || !TryParseIPv4(parts[0], out address) || !int.TryParse(parts[1].Trim(), out prefixLength) || prefixLength < 0 || prefixLength > 32)
            {
                errors.Add("'" + entry + "' ist kein gültiges Netz in CIDR-Notation (z.B. 192.168.10.0/24).");
                return result;
            }

            // A /22 holds 1024 addresses, the largest network that fits MAX_TARGETS, so /21 and
            // wider are rejected instead of being expanded.
            if (prefixLength < MIN_PREFIX_LENGTH)
            {
                errors.Add("'" + entry + "' umfasst zu viele Adressen. Erlaubt ist maximal /" + MIN_PREFIX_LENGTH + ".");
                return result;
            }

            uint mask = prefixLength == 0 ? 0u : uint.MaxValue << (32 - prefixLength);
            uint first = ToUInt(address) & mask;
            uint last = first | ~mask;

            // A /31 has no separate network or broadcast address and a /32 is a single host, so
            // all of their addresses are kept.
            if (prefixLength >= 31)
            {
                AddRange(result, first, last);
                return result;
            }

            // Network address and broadcast address are not scan targets.
            for (uint candidate = first + 1; candidate < last; candidate++)
            {
                result.Add(ToIPAddress(candidate));
            }

            return result;
        }

        private static IEnumerable<IPAddress> ExpandRange(string entry, List<string> errors)
        {
            List<IPAddress> result = new List<IPAddress>();

            string[] parts = entry.Split('-');
            IPAddress from;
            if (parts.Length != 2 || !TryParseIPv4(parts[0], out from))
            {
                errors.Add("'" + entry + "' ist kein gültiger Bereich (z.B. 192.168.10.20-40).");
                return result;
            }

            string rest = parts[1].Trim();
            IPAddress to;
            uint toAddress, fromAddress;
            if (!rest.Contains("."))
            {
                byte lastOctet;
                if (!byte.TryParse(rest, out lastOctet))
                {
                    errors.Add("'" + entry + "' ist kein gültiger Bereich (z.B. 192.168.10.20-40).");
                    return result;
                }
                byte[] octets = from.GetAddressBytes();
                octets[3] = lastOctet;
                to = new IPAddress(octets);
            }
            else if (!TryParseIPv4(rest, out to))
            {
                errors.Add("'" + entry + "' ist kein gültiger Bereich (z.B. 192.168.10.20-192.168.10.40).");
                return result;
            }

            fromAddress = ToUInt(from);
            toAddress = ToUInt(to);

            if (toAddress < fromAddress)
            {
                errors.Add("'" + entry + "': Die Endadresse liegt vor der Startadresse.");
                return result;
            }
            if (toAddress - fromAddress >= MAX_TARGETS)
            {
                errors.Add("'" + entry + "' umfasst zu viele Adressen. Erlaubt sind maximal " + MAX_TARGETS + ".");
                return result;
            }

            AddRange(result, fromAddress, toAddress);
            return result;
        }

        private static void AddRange(List<IPAddress> result, uint firstAddress, uint lastAddress)
        {
            for (uint candidate = firstAddress; ; candidate++)
            {
                result.Add(ToIPAddress(candidate));
                if (candidate == lastAddress)
                {
                    break;
                }
            }
        }

        private static bool TryParseIPv4(string text, out IPAddress address)
        {
            address = null;

            string trimmed = text == null ? string.Empty : text.Trim();
            if (trimmed.Split('.').Length != 4)
            {
                return false;
            }

            IPAddress parsed;
            if (!IPAddress.TryParse(trimmed, out parsed) || parsed.AddressFamily != AddressFamily.InterNetwork)
            {
                return false;
            }

            address = parsed;
            return true;
        }

        private static uint ToUInt(IPAddress address)
        {
            byte[] octets = address.GetAddressBytes();
            return ((uint)octets[0] << 24) | ((uint)octets[1] << 16) | ((uint)octets[2] << 8) | octets[3];
        }

        private static IPAddress ToIPAddress(uint address)
        {
            // Each cast keeps the low eight bits of the shifted value, which reverses ToUInt.
            return new IPAddress(new[]
            {
                (byte)(address >> 24),
                (byte)(address >> 16),
                (byte)(address >> 8),
                (byte)address
            });
        }
    }
}

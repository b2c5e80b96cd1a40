/*
 * Models one search range of the module scan as a three-octet subnet plus a From and To last
 * octet, and converts between these entries and the configuration text. Parse splits the text on
 * ';', ',' and whitespace and hands each piece to ParseEntry, which accepts a /24 network, an
 * address range within one subnet, or a single address. Pieces it rejects are collected
 * separately. Build writes entries back joined by ';' in a form Parse can read again, and Validate
 * checks an edited entry and returns a German error message or null.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace ObsaTra.Model.Client
{
    /// <summary>
    /// A single entry of the search area as it can be entered in the settings:
    /// subnet (first three octets), "von" and optional "bis" octet. One entry covers
    /// at most one subnet, so an interval over several subnets is written as several
    /// entries. A missing "bis" octet defaults to the "von" octet.
    /// </summary>
    internal class SearchNetworkEntry
    {
        internal const int MAX_ENTRIES = 5;
        internal const int MIN_HOST = 0;
        internal const int MAX_HOST = 255;

        /// <summary>
        /// Matches three dot-separated decimal octets of 0 to 255 without leading zeros:
        /// '10.101.212' matches, while '10.101.256', '010.1.2' and a four-octet address do not.
        /// </summary>
        private static readonly Regex SUBNET_PATTERN = new Regex(
            @"^(25[0-5]|2[0-4][0-9]|1[0-9][0-9]|[1-9]?[0-9])(\.(25[0-5]|2[0-4][0-9]|1[0-9][0-9]|[1-9]?[0-9])){2}$");

        internal string Subnet { get; set; }

        internal int From { get; set; }

        internal int To { get; set; }

        /// <summary>
        /// Converts the raw text of the configuration into entries. Entries that can not be
        /// converted are returned in "notConvertible" instead of being silently dropped.
        /// </summary>
        internal static List<SearchNetworkEntry> Parse(string searchNetworks, out List<string> notConvertible)
        {
            List<SearchNetworkEntry> entries = new List<SearchNetworkEntry>();
            notConvertible = new List<string>();

            if (string.IsNullOrWhiteSpace(searchNetworks))
            {
                return entries;
            }

            // The Trim and empty check below catch pieces made only of whitespace that is not in
            // the separator list, such as a form feed.
            foreach (string rawEntry in searchNetworks.Split(new[] { ';', ',', ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string entry = rawEntry.Trim();
                if (entry.Length == 0)
                {
                    continue;
                }

                SearchNetworkEntry converted = ParseEntry(entry);
                if (converted == null)
                {
                    notConvertible.Add(entry);
                    continue;
                }

                entries.Add(converted);
            }

            return entries;
        }

        /// <summary>
        /// Serializes the entries back into the configuration format.
        /// </summary>
        internal static string Build(IEnumerable<SearchNetworkEntry> entries)
        {
            List<string> parts = new List<string>();
            foreach (SearchNetworkEntry entry in entries)
            {
                // Null entries and entries without a subnet are skipped, so a blank row from the
                // settings does not produce a piece like '.0'.
                if (entry == null || entry.IsEmpty())
                {
                    continue;
                }

                parts.Add(entry.ToConfigEntry());
            }

            return string.Join(";", parts);
        }

        internal bool IsEmpty()
        {
            return string.IsNullOrWhiteSpace(Subnet);
        }

        /// <summary>
        /// Checks the entry as a whole. Returns null if it is valid.
        /// </summary>
        internal string Validate()
        {
            // An entry without a subnet counts as valid because Build drops it anyway.
            if (IsEmpty())
            {
                return null;
            }

            string subnet = Subnet.Trim();
            if (!SUBNET_PATTERN.IsMatch(subnet))
            {
                return "'" + subnet + "' ist kein gültiges Subnetz (z.B. 10.101.212).";
            }
            if (From < MIN_HOST || From > MAX_HOST || To < MIN_HOST || To > MAX_HOST)
            {
                return "'" + subnet + "': Von und Bis müssen zwischen " + MIN_HOST + " und " + MAX_HOST + " liegen.";
            }
            if (To < From)
            {
                return "'" + subnet + "': Der Wert 'bis' liegt vor dem Wert 'von'.";
            }

            return null;
        }

        internal string ToConfigEntry()
        {
            string subnet = Subnet == null ? string.Empty : Subnet.Trim();

            if (From == To)
            {
                return subnet + "." + From;
            }

            return subnet + "." + From + "-" + To;
        }

        private static SearchNetworkEntry ParseEntry(string entry)
        {
            // The checks run in this order, so an entry containing both '/' and '-' is handled as
            // CIDR.
            if (entry.Contains("/"))
            {
                return ParseCidr(entry);
            }

            if (entry.Contains("-"))
            {
                return ParseRange(entry);
            }

            string subnet;
            int host;
            if (!TrySplitAddress(entry, out subnet, out host))
            {
                return null;
            }

            return new SearchNetworkEntry { Subnet = subnet, From = host, To = host };
        }

        private static SearchNetworkEntry ParseCidr(string entry)
        {
            string[] parts = entry.Split('/');
            int prefixLength;
            if (parts.Length != 2 || !int.TryParse(parts[1].Trim(), out prefixLength) || prefixLength != 24)
            {
                return null;
            }

            string subnet;
            int ignored;
            if (!TrySplitAddress(parts[0], out subnet, out ignored))
            {
                return null;
            }

            return new SearchNetworkEntry { Subnet = subnet, From = 1, To = 254 };
        }

        private static SearchNetworkEntry ParseRange(string entry)
        {
            string[] parts = entry.Split('-');
            string subnet;
            int from;
            if (parts.Length != 2 || !TrySplitAddress(parts[0], out subnet, out from))
            {
                return null;
            }

            string rest = parts[1].Trim();
            int to;
            if (rest.Contains("."))
            {
                string otherSubnet;
                if (!TrySplitAddress(rest, out otherSubnet, out to))
                {
                    return null;
                }
                // Comparing the subnet text is enough because the pattern forbids leading zeros,
                // so equal subnets always have equal text.
                if (!string.Equals(subnet, otherSubnet, StringComparison.Ordinal))
                {
                    return null;
                }
            }
            else if (!TryParseOctet(rest, out to))
            {
                return null;
            }

            if (to < from)
            {
                return null;
            }

            return new SearchNetworkEntry { Subnet = subnet, From = from, To = to };
        }

        /// <summary>
        /// Splits a full IPv4 address into the /24 subnet and the last octet.
        /// </summary>
        private static bool TrySplitAddress(string text, out string subnet, out int host)
        {
            subnet = null;
            host = 0;

            string trimmed = text == null ? string.Empty : text.Trim();
            int lastDot = trimmed.LastIndexOf('.');
            // A missing dot (-1) or a leading dot (0) leaves no subnet part.
            if (lastDot <= 0)
            {
                return false;
            }

            string candidate = trimmed.Substring(0, lastDot);
            if (!SUBNET_PATTERN.IsMatch(candidate))
            {
                return false;
            }

            if (!TryParseOctet(trimmed.Substring(lastDot + 1), out host))
            {
                return false;
            }

            subnet = candidate;
            return true;
        }

        private static bool TryParseOctet(string text, out int octet)
        {
            octet = 0;
            int value;
            // int.TryParse tolerates surrounding whitespace, a leading '+' and leading zeros, so
            // '+020' yields 20, unlike the stricter subnet pattern.
            if (!int.TryParse(text == null ? string.Empty : text.Trim(), out value))
            {
                return false;
            }
            if (value < MIN_HOST || value > MAX_HOST)
            {
                return false;
            }

            octet = value;
            return true;
        }
    }
}

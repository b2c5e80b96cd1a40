/*
 * Gathers stateless static helpers used across the model: a natural-order string comparer,
 * resource-based text lookup, and conversions between text, euros, cents and milli-units. It also
 * covers IPv4 conversions between dotted text and a packed long, version comparison by user level,
 * list equality checks, path lookups, AES string encryption and opening files through the shell.
 * The only shared state is the read-only resource manager and German culture used by the
 * translation methods, plus the logger and config singletons the methods call into. Most
 * converters catch failures and return a default, an empty string or zero instead of throwing, so
 * callers must check those values themselves.
 */
using ExcelDataReader;
using PdfSharp.Pdf.Filters;
using ObsaTra.Model;
using ObsaTra.Model.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO.Compression;
using System.Net;
using System.Net.Mail;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using static System.Net.WebRequestMethods;

namespace ObsaTra.Model
{
    public static class Util
    {
        /// <summary>
        /// Orders strings case-insensitively so that embedded digit runs compare by numeric value,
        /// e.g. "item9" sorts before "item10" because the tokens "9" and "10" compare as 9 and 10.
        /// </summary>
        public class NaturalStringComparer : IComparer<string>
        {
            /// <summary>
            /// Zero-width split at every boundary between a digit and a non-digit, so "ab12c"
            /// becomes "ab", "12", "c" with no characters lost.
            /// </summary>
            private static readonly Regex _re = new Regex(@"(?<=\D)(?=\d)|(?<=\d)(?=\D)",
                                                      RegexOptions.Compiled);

            public int Compare(string x, string y)
            {
                // Lowering both strings with the current culture makes every later comparison
                // case-insensitive.
                x = x.ToLower();
                y = y.ToLower();
                // Culture comparison of the common prefix only; when it matches, the shorter
                // string sorts first, e.g. "abc" against "abc1" gives -1.
                if (string.Compare(x, 0, y, 0, Math.Min(x.Length, y.Length)) == 0)
                {
                    // x is y at least until one string ends
                    if (x.Length == y.Length)
                    {
                        return 0;
                    }
                    else
                        if (x.Length < y.Length)
                    {
                        return -1;
                    }
                    else
                    {
                        return 1;
                    }
                }
                // from here on it's treated as TokenPerToken comparison
                string[] xparts = _re.Split(x);
                // Both strings are tokenized the same way, so equal positions hold comparable text
                // or digit runs as long as both start alike.
                string[] yparts = _re.Split(y);
                int i = 0;
                // Walks only the token count both strings share; the first token pair that differs
                // decides the order.
                while (i < xparts.Length && i < yparts.Length)
                {
                    int r = PartCompare(xparts[i], yparts[i]);
                    if (r != 0)
                    {
                        return r;
                    }
                    ++i;
                }
                // Reached when all shared tokens tie, e.g. "a01" and "a1" both yield the number 1,
                // so the whole strings decide.
                return x.CompareTo(y);
            }

            /// <summary>
            /// Compares two tokens numerically only when both parse as int; otherwise, including
            /// digit runs too long for an int, they compare as culture-sensitive text.
            /// </summary>
            private static int PartCompare(string x, string y)
            {
                int intX, intY;
                if (int.TryParse(x, out intX) && int.TryParse(y, out intY))
                {
                    return intX.CompareTo(intY);
                }
                return x.CompareTo(y);
            }
        }

        /// <summary>
        /// Looks up texts by key in the embedded resource set of this assembly; shared by
        /// Translate, Translate_DE and EnumTranslate.
        /// </summary>
        private static readonly ResourceManager translate = new ResourceManager("ObsaTra.Ausgabetexte", typeof(Util).Assembly);

        /// <summary>
        /// Fixed culture for Translate_DE, so its result does not depend on the current UI culture.
        /// </summary>
        private static readonly CultureInfo cultureInfoDe = new CultureInfo("de-DE");

        /// <summary>
        /// Builds the key from the enum type name and member name, e.g. MessageType.WARNING becomes
        /// "MessageType_WARNING"; Translate returns the key itself when no text exists for it.
        /// </summary>
        public static string EnumTranslate(this Enum myEnum)
        {
            if (myEnum == null)
            {
                return "";
            }
            return Translate(myEnum.GetType().Name + "_" + myEnum.ToString());
        }

        /// <summary>
        /// Starts an asynchronous connect and waits at most the timeout; an unfinished connect
        /// returns false and the using block disposes the client. EndConnect rethrows connection
        /// errors, and those, like name-resolution errors, end in the catch and yield false.
        /// </summary>
        public static bool IsPortOpen(string host, int port, TimeSpan timeout)
        {
            try
            {
                using (TcpClient tcpClient = new TcpClient())
                {
                    IAsyncResult asyncResult = tcpClient.BeginConnect(host, port, null, null);
                    bool wait = asyncResult.AsyncWaitHandle.WaitOne(timeout);
                    if (!wait)
                    {
                        return false;
                    }
                    tcpClient.EndConnect(asyncResult);
                    return wait;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Uses the current UI culture; a null key returns a visible marker, and a missing key
        /// returns the key unchanged so the caller always gets displayable text.
        /// </summary>
        public static string Translate(string argString)
        {
            if (argString == null)
                return "-- NULL --";

            string result = translate.GetString(argString);

            if (result == null)
            {
                return argString;
            }
            return result;
        }

        /// <summary>
        /// Unlike Translate there is no fallback to the key, so a missing entry comes back as null.
        /// </summary>
        public static string Translate_DE(string argString)
        {
            if (argString == null)
                return "-- NULL --";

            return translate.GetString(argString, cultureInfoDe);
        }

        /// <summary>
        /// Loggt in einzelfällen API Schnittstelle
        /// Vergleicht 2 Elemente und ab unterschied warnung
        /// </summary>
        public static void TestNachUpdate<T>(this T obj1, SmartProduct obj2)
        {
            bool compared;


            // Looks for a public instance EqualsDeep on the runtime type of obj1; without it,
            // plain Equals on obj1 as a SmartProduct is used.
            var method = obj1.GetType().GetMethod("EqualsDeep", BindingFlags.Instance | BindingFlags.Public);
            if (method == null)
            {
                compared = (obj1 as SmartProduct).Equals(obj2);
            }
            else
            {
                object[] miParameters = new object[1];
                miParameters[0] = obj2;
                // The reflective call passes obj2 as the only argument and unboxes the result, so
                // an EqualsDeep found here has to return bool.
                compared = (bool)method?.Invoke(obj1, miParameters);
            }

            // A mismatch logs both objects as warnings and then one error entry.
            if (!compared)
            {
                LogWriter.Instance.Log(MessageType.WARNING, "Daten nicht gleich!");
                LogWriter.Instance.Log(MessageType.WARNING, "Daten nicht gleich! IN: ", obj1 as SmartProduct);
                LogWriter.Instance.Log(MessageType.WARNING, "Daten nicht gleich! OUT: ",  obj2);
                LogWriter.Instance.Log(MessageType.ERROR,   "Daten nicht gleich!");
            }
        }


        /// <summary>
        /// Preallocates the list to the input count and keeps order and duplicates, one key per
        /// product.
        /// </summary>
        public static List<DBKey> GetDBKeys(List<SmartProduct> smartProducts)
        {
            List<DBKey> dbKeys = new(smartProducts.Count);
            foreach (SmartProduct smartProduct in smartProducts)
            {
                dbKeys.Add(smartProduct.DBKey);
            }
            return dbKeys;
        }

        public static string LongToIp(long ip)
        {
            string ipStr = string.Empty;
            if (ip != 0)
            {
                string hexValue = ip.ToString("X");
                while (hexValue.Length < 8)
                {
                    hexValue = "0" + hexValue;
                }
                for (int i = 0; i < 4; i++)
                {
                    ipStr += Convert.ToInt64(hexValue.Substring(i * 2, 2), 16).ToString();
                    if (i < 3)
                    {
                        ipStr += ".";
                    }
                }
            }
            return ipStr;
        }

        /// <summary>
        /// Convert.ToInt32 with base 16 throws on invalid text; the result is also written to the
        /// console, e.g. "1F" gives 31.
        /// </summary>
        public static int HexToInt(string hexValue)
        {
            int intValue = Convert.ToInt32(hexValue, 16);

            Console.WriteLine($"Der Dezimalwert von {hexValue}h ist: {intValue}");
            return intValue;
        }

        /// <summary>
        /// Commas become points and parsing uses the invariant culture, so "1,5" and "1.5" both
        /// give 1.5 whatever the current culture; null is treated as empty and fails.
        /// </summary>
        public static bool TryParseInput(string text, out double value)
        {
            // Komma oder Punkt als Dezimaltrennzeichen erlaubt
            text = (text ?? "").Trim();
            string textCommaOrPoint = text.Replace(',', '.');
            return double.TryParse(textCommaOrPoint, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }
        /// <summary>
        /// Returns defaultValue for null, empty or unparsable text, using the same comma-or-point
        /// rules as TryParseInput.
        /// </summary>
        public static double ToDoubleOrDefault(this string value, double defaultValue = 0)
        {
            if(!TryParseInput(value, out double valOut))
                return defaultValue;
            return valOut;
        }
        public static double ToDoubleFromInput(string text, double fallbackValue)
        {
            // Empty input deliberately yields double.MinValue, not fallbackValue; the fallback and
            // its warning apply only to non-empty text that does not parse.
            if (string.IsNullOrEmpty(text))
            {
                return double.MinValue; // z.B. Min-Alc. Eingabewert leer (Node max)
            }
            if (TryParseInput(text, out double rV))
            {
                return rV;
            }
            else
            {
                LogWriter.Instance.Log(MessageType.WARNING, $"Fehler beim Umwandeln des Strings {text} in einen Double.");
                return fallbackValue;
            }
        }

        /// <summary>
        /// Parses with the current culture; overflow and malformed text both return defaultValue.
        /// </summary>
        public static int ToIntOrDefault(this string value, int defaultValue = 0)
        {
            if (!int.TryParse(value, out int valOut))
                return defaultValue;
            return valOut;
        }

        /// <summary>
        /// Same as ToIntOrDefault but limited to the short range, so "40000" returns defaultValue.
        /// </summary>
        public static short ToInt16OrDefault(this string value, short defaultValue = 0)
        {
            if (!short.TryParse(value, out short valOut))
                return defaultValue;
            return valOut;
        }

        public static long IpToLong(string ip)
        {
            long longValue = 0;
            //Kein Wert eingegeben wird 0 zurückgegeben
            if (ip != string.Empty)
            {
                string[] intValues = ip.Split('.');
                string hexValue = string.Empty;
                foreach (string val in intValues)
                {
                    string hexTemp = Convert.ToInt64(val).ToString("X");
                    // Single-digit hex octets get a leading zero, e.g. 1 becomes "01", so every
                    // octet keeps exactly two digits.
                    if (hexTemp.ToString().Length == 1)
                    {
                        hexValue += "0";
                    }
                    hexValue += hexTemp;
                }
                longValue = Convert.ToInt64(hexValue, 16);
            }
            return longValue;
        }

        public static string DoubleToCurrencyString(double value)
        {
            // Formats as currency with two decimals in the current culture, e.g. 3.5 gives "3,50
            // €" under de-DE.
            return Convert.ToDecimal(value).ToString(string.Format("C{0}", 2));
        }
        
        /// <summary>
        /// Ein RechnungsElement in Datenbank Aufbewahrung
        /// </summary>
        internal static int EuroToCent(double euro)
        {
            // Convert.ToInt32 rounds to the nearest integer instead of truncating, e.g. 12.34
            // euros gives 1234 cents.
            return Convert.ToInt32(euro * 100);
        }

        internal static decimal? CentToEuro(int cent)
        {
            // Decimal division keeps the cents exact, e.g. 150 gives 1.50; the result is never
            // null despite the nullable type.
            return (decimal)cent / 100;
        }

        /// <param name="value">In Cent</param>
        public static string CentToCurrencyString(int value, bool withCurrencyKnz)
        {
            try
            {
                // With the flag the current-culture currency format is used, e.g. 150 gives "1,50
                // €" under de-DE; without it the plain decimal text "1,50".
                decimal? parsedValue = CentToEuro(value);
                if (withCurrencyKnz)
                {
                    return parsedValue?.ToString("C2");
                }

                return parsedValue?.ToString();
            }
            catch (Exception)
            {
                return "";
            }
        }

        public static int CurrencyStringToCent(string value, int defaultValue)
        {
            try
            {
                
                // NumberStyles.Currency accepts the currency symbol and group separators of the
                // current culture.
                if (decimal.TryParse(value, NumberStyles.Currency, CultureInfo.CurrentCulture,
                        out decimal parsedValue))
                {
                    // The cast truncates toward zero, e.g. 1.239 gives 123; an amount too large
                    // for int throws and the catch returns defaultValue.
                    return (int)(parsedValue * 100);
                }

                return defaultValue;
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Eingabe bisher in Euro und Cent vorhanden
        /// </summary>
        public static int EuroCentStringToCent(string value, int defaultValue)
        {
            if (string.IsNullOrEmpty(value))
                return defaultValue;

            try
            {
                //Leerzeichen löschen über split Befehl
                string valueStr = value.Split(' ')[0];

                // Points and commas are treated alike as the euro/cent separator; the euro part is
                // then scaled to cents.
                valueStr = valueStr.Replace(".", ",");
                decimal euro = Convert.ToDecimal(valueStr.Split(',')[0]);
                euro *= 100;

                string centStr = "";
                decimal cent = 0;
                if (valueStr.Contains(","))
                {
                    centStr = valueStr.Split(',')[1];
                    // One digit means tenths and two digits are taken as they are, so "12,5" gives
                    // 1200 + 50 = 1250; more digits are cut to the first two without rounding, so
                    // "12,345" gives 1234.
                    if (centStr.Length == 1)
                    {
                        cent = Convert.ToDecimal(centStr) * 10;
                    }
                    else if (centStr.Length == 2)
                    {
                        cent = Convert.ToDecimal(centStr);
                    }
                    else
                    {
                        cent = Convert.ToDecimal(centStr.Substring(0, 2));
                    }
                }

                return Convert.ToInt32(euro + cent);
            }
            catch (Exception)
            {
                // Any conversion failure, including non-numeric parts, returns defaultValue.
                return defaultValue;
            }
        }

        public static string MlToAmountString(double value, string knzLT1000, string knzKilo)
        {
            // 'Grenz' Wert für die Konvertierung in Liter
            double limit = 1000;

            // CompareTo returning -1 means value is below the limit; such values are shown
            // unchanged with knzLT1000.
            if (value.CompareTo(limit) == -1)
            {
                // Ausgabe als Milliliter, wenn 'value' kleiner als 1000 mL (1 Liter) ist
                return value + knzLT1000;
            }
            // Ausgabe als Liter, wenn 'value' 1000 mL (1 Liter) oder größer
            return ((decimal)value / 1000) + knzKilo;
        }

        /// <summary>
        /// Rechnet eine Milliangabe in eine Basisangabe um. 1 Liter = 1 Einheit; 1 Kilo = 1 Einheit; 1 Size-Einheit = 1 Einheit
        /// </summary>
        /// <param name="milliValue">In Milli-Einheit</param>
        /// <returns>In Basis-Einheit</returns>
        public static double MilliToBaseUnit(this int milliValue)
        {
            // Dividing by 1000.0 keeps the fraction, so 1500 gives 1.5 rather than 1.
            return (milliValue / 1000.0);
        }

        public static int BaseUnitToMilli(this double baseUnit)
        {
            // Inverse of MilliToBaseUnit with rounding to the nearest int, so 1.5 gives 1500.
            return Convert.ToInt32(baseUnit * 1000);
        }

        public static bool IsValidIp(long ip, bool emptyOk)
        {
            // Zero converts to an empty string, so for zero the result is exactly emptyOk.
            return Util.IsIP(Util.LongToIp(ip), emptyOk);
        }

        public static bool IsValidIp(string ip)
        {

            // IPAddress.TryParse is more lenient than IsIP: it also accepts IPv6 and short forms
            // such as "1".
            return IPAddress.TryParse(ip, out _);
        }

        public static bool IsValidEmail(string email)
        {
            try
            {
                var addr = new MailAddress(email);
                 return addr.Address == email;
            }
            catch
            {
                return false;
            }
        }

        public static bool IsIP(string iP, bool emptyOk)
        {
            // Both operands are already-evaluated bools, so the non-short-circuit & gives the same
            // result as &&.
            if (string.IsNullOrEmpty(iP) & emptyOk)
            {
                return true;
            }

            if (string.IsNullOrEmpty(iP))
            {
                return false;
            }


            return Regex.IsMatch(iP, @"\b((25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.){3}(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)$\b");
        }

        /// <summary>
        /// Returns the first element greater than actValue in list order, so the list must be
        /// ascending to get the next higher value; for [1, 5, 9] and 5 the result is 9.
        /// int.MinValue means no such element.
        /// </summary>
        public static int FindNextValue(List<int> intListe, int actValue)
        {
            int validNext = int.MinValue;

            foreach (int l in intListe)
            {
                if (l > actValue)
                {
                    return l;
                }
            }

            return validNext;
        }

        public static IEnumerable<string> CustomSort(this IEnumerable<string> list)
        {
            //Längen angleichen
            int maxLen = list.Select(s => s.Length).DefaultIfEmpty(0).Max();

            var listTokens = list.Select(s => new
            {
                OrgStr = s,
                SortStr = Regex.Replace(s, "(\\d+)|(\\D+)",
                    m => m.Value.PadLeft(maxLen, char.IsDigit(m.Value[0]) ? ' ' : '\xffff'))
            });

            // The original strings are returned in sort-key order; the query runs lazily and
            // enumerates the input more than once.
            return listTokens.OrderBy(a => a.SortStr).Select(a => a.OrgStr);
        }

        public static bool NewerVersion(Version actVersion, Version otherVersion, TaltanorUserLevel UpdateClass)
        {
            bool rV = false;
            // A lower major version is never newer; a higher major sets true, and the switch below
            // can only set true, so it wins at every level.
            if (otherVersion.Major < actVersion.Major)
            {
                return false;
            }
            if (otherVersion.Major > actVersion.Major)
            {
                rV = true;
            }
            switch (UpdateClass)
            {
                // Neuste Official Version
                case TaltanorUserLevel.CUSTOMER:
                    if (otherVersion.Minor > actVersion.Minor)
                    {
                        rV = true;
                    }
                    //In letzter "Generation" und letzten Revisionstand 
                    if (otherVersion.Minor == actVersion.Minor && otherVersion.Build == 0 && otherVersion.Revision >= actVersion.Revision) // in Debugmode auch hin
                    {
                        rV = true;
                    }
                    break;
                // Technicians compare minor and build only; revisions are ignored.
                case TaltanorUserLevel.TECHNICIAN:
                    // für Techniker reicht eine Spanne (z.B. .20 für alle Version aus der Vergangenheit)
                    if (otherVersion.Minor > actVersion.Minor || (otherVersion.Minor == actVersion.Minor && otherVersion.Build > actVersion.Build))
                    {
                        rV = true;
                    }

                    break;
                case TaltanorUserLevel.EXPERT_PLUS:
                // Both levels use a full minor, build, revision comparison that must be strictly
                // greater; levels not listed decide on the major version alone.
                case TaltanorUserLevel.DEVELOPMENT:
                    // für Debugger jedes Update an. Immer 
                    if (otherVersion.Minor > actVersion.Minor || (otherVersion.Minor == actVersion.Minor && otherVersion.Build > actVersion.Build) || (otherVersion.Minor == actVersion.Minor && otherVersion.Build == actVersion.Build && otherVersion.Revision > actVersion.Revision))
                    {
                        rV = true;
                    }
                    break;
            }

            return rV;

        }

        public static string AppendNewLine(string oldStr, string newString)
        {
            // An empty start returns only the new text, so no leading line break appears.
            if (string.IsNullOrEmpty(oldStr))
            {
                return newString;
            }
            return oldStr + Environment.NewLine + newString;
        }

        /// <returns>True wenn strings gleich nach .toLower() sind</returns>
        public static bool EqualLowerString(string string1, string string2)
        {
            // Null and empty are both mapped to "", so they compare equal to each other.
            if (string.IsNullOrEmpty(string1))
            {
                string1 = "";
            }
            if (string.IsNullOrEmpty(string2))
            {
                string2 = "";
            }
            return string1.ToLower().Equals(string2.ToLower());
        }

        public static bool EqualListDBKey(List<DBKey> listA, List<DBKey> listB)
        {
            // Prüfen, ob alle LIsteneinträge gleich sind => falls nicht fange ab finde ob Array Inhalt unterschiedlich ist oder nur Listen Einträge nicht
            List<DBKey> inBnotA = listB.Except(listA).ToList();
            // Except compares with DBKey equality as a set; both differences empty means the same
            // distinct elements, and the loop then checks position by position, so [k1, k2] and
            // [k2, k1] are not equal.
            List<DBKey> inAnotB = listA.Except(listB).ToList();

            if ((inBnotA.Count == 0) && (inAnotB.Count == 0))
            {
                for (int i = 0; i < listA.Count; i++)
                {
                    if (!(listB[i].Equals(listA[i])))
                    {
                        return false;
                    }
                }
            }
            else
            {
                return false;
            }

            return true;
        }

        public static string BusAndNumber(CanNode? canNode, int number)
        {

            // Produces "bus.number", e.g. bus 2 and number 7 give "2.7"; without a node the bus is
            // shown as "?".
            if (canNode is not null)
            {
                return (canNode.BusId) + "." + number;
            }
            return "?." + number;
        }


        public static string SecondsToTimeStamp(int time)
        {
            string Rv;
            try
            {
                // Seconds below a full minute are dropped and hours do not wrap at 24: 3725 gives
                // h = 1, m = (3725 - 3600) / 60 = 2, so "01:02", and 90000 gives "25:00".
                int h = time / 60 / 60;
                int m = (time - h * 60 * 60) / 60;

                string s = string.Empty;
                if (h < 10)
                {
                    s += "0";
                }

                s += h;
                s += ":";
                if (m < 10)
                {
                    s += "0";
                }

                s += m;
                Rv = s;
            }
            catch
            {
                Rv = "??:??";
            }

            return Rv;
        }

        public static int TimeStampToSeconds(string timestamp)
        {
            int Rv = 0;
            try
            {

                //Stunden und Minuten aufsplititen
                string[] split = timestamp.Split(':');
                // "01:02" gives 3600 + 120 = 3720; parts after the second are ignored.
                Rv += Convert.ToInt32(split[0]) * 60 * 60;
                Rv += Convert.ToInt32(split[1]) * 60;
            }
            catch { }

            return Rv;
        }

        public static string ReplaceGermanAccents(string input)
        {
            Dictionary<char, string> map = new()
            {
                { 'ä', "ae" }, { 'ö', "oe" }, { 'ü', "ue" },
                { 'Ä', "Ae" }, { 'Ö', "Oe" }, { 'Ü', "Ue" },
                { 'ß', "ss" }
            };

            // Maps one character at a time; characters not in the table are copied unchanged, so
            // "Größe" gives "Groesse".
            return input.Aggregate(new StringBuilder(), (sb, c) =>
                map.TryGetValue(c, out var rep) ? sb.Append(rep) : sb.Append(c)
            ).ToString();
        }
        public static string EscapeForExport(string argString)
        {
            if (argString == null)
            {
                return "";
            }

            // Only line feeds are turned into a backslash followed by n; carriage returns stay as
            // they are. UnescapeFromExport reverses exactly this replacement.
            return argString.Replace("\n", "\\n");
        }
        public static string UnescapeFromExport(string argString)
        {
            if (argString == null)
            {
                return "";
            }

            return argString.Replace("\\n", "\n");
        }

        public static string ToTechStringOrEmpty(this SmartProduct Value)
        {
            // Null-safe wrapper; null gives an empty string instead of calling the method.
            if (Value is not null)
            {
                return Value.GetTechnicalDescription();
            }

            return string.Empty;
        }

        #region TALTANOR Standard Funciton for Path

        //User: C:\Users\<user>\AppData\Roaming
        public static string GetTaltanorAppDateFolder()
        {
            // Per-user roaming application data folder with a fixed subfolder name.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "obsatra");
        }

        // so weit möglich kein Schreibzugriff!
        // C:\Program Files\ObsaTra, deswegen " AppContext.BaseDirectory" geht auch im Ubuntu und erkennt WIndows Verzeiknisse

        public static string GetTaltanorPgmFolder()
        {
            // Trailing separators are trimmed so callers can add path parts themselves without
            // doubling them.
            return AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        }
        public static string GetTaltanorTmpFolder()
        {
            // Reads the temp directory from the config singleton; missing values give an empty
            // string without logging an error.
            return ObsaTraConfig.Instance.GetConfigValueStr(ObsaTraConfigEnum.TEMP_DIRECTORY, string.Empty, logError: false);
        }
        #endregion
        public static string GetLocalIPAddress()
        {
            var host = Dns.GetHostEntry(Dns.GetHostName());
            foreach (var ip in host.AddressList)
            {
                // Returns the first IPv4 address in resolver order; hosts with only IPv6 addresses
                // get an empty string.
                if (ip.AddressFamily == AddressFamily.InterNetwork)
                {
                    return ip.ToString();
                }
            }
            return "";
        }

        //https://www.c-sharpcorner.com/article/crptography-in-c-sharp-encrypt-and-decrypt-strings/e
        public static string EncryptString(string key, string plainText)
        {
            try
            {
                byte[] iv = new byte[16];
                byte[] array;

                using (Aes aes = Aes.Create())
                {
                    // The key bytes are the UTF-8 encoding of the string, so it must encode to 16,
                    // 24 or 32 bytes or assigning Key throws and an empty string is returned after
                    // logging.
                    aes.Key = Encoding.UTF8.GetBytes(key);
                    // The IV is a fixed array that DecryptString builds the same way; both sides
                    // must match or decryption fails.
                    aes.IV = iv;

                    ICryptoTransform encryptor = aes.CreateEncryptor(aes.Key, aes.IV);

                    using (MemoryStream memoryStream = new())
                    {
                        using (CryptoStream cryptoStream = new((Stream)memoryStream, encryptor, CryptoStreamMode.Write))
                        {
                            // Disposing the writer flushes it and finishes the crypto stream,
                            // writing the final padded block, so the buffer is read only after
                            // this block closes.
                            using (StreamWriter streamWriter = new((Stream)cryptoStream))
                            {
                                streamWriter.Write(plainText);
                            }

                            array = memoryStream.ToArray();
                        }
                    }
                }

                // The ciphertext is returned as Base64 text, which is the input format
                // DecryptString expects.
                return Convert.ToBase64String(array);
            }
            catch (Exception exc)
            {
                LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, exc.Message);
            }

            return string.Empty;
        }

        // https://www.c-sharpcorner.com/article/crptography-in-c-sharp-encrypt-and-decrypt-strings/
        public static string DecryptString(string key, string cipherText)
        {
            if (cipherText is null)
            {
                return string.Empty;
            }
            try
            {
                byte[] iv = new byte[16];
                // Invalid Base64 throws here and is logged in the catch, like a wrong key or bad
                // padding, with an empty result.
                byte[] buffer = Convert.FromBase64String(cipherText);

                using (Aes aes = Aes.Create())
                {
                    aes.Key = Encoding.UTF8.GetBytes(key);
                    aes.IV = iv;
                    ICryptoTransform decryptor = aes.CreateDecryptor(aes.Key, aes.IV);

                    using (MemoryStream memoryStream = new(buffer))
                    {
                        using (CryptoStream cryptoStream = new((Stream)memoryStream, decryptor, CryptoStreamMode.Read))
                        {
                            using (StreamReader streamReader = new((Stream)cryptoStream))
                            {
                                return streamReader.ReadToEnd();
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, exc.Message);
            }

            return string.Empty;
        }



        public static bool OpenPdfWithDefaultViewer(string filePath)
        {
            // Same behaviour as OpenFileWithDefaultProgram; kept as a separate entry point for PDF
            // files.
            return OpenFileWithDefaultProgram(filePath);
        }
        public static bool OpenFileWithDefaultProgram(string filePath)
        {
            try
            {
                // With UseShellExecute the operating system picks the associated program; true
                // only means the launch call did not throw.
                Process.Start(new ProcessStartInfo
                {
                    FileName = filePath,
                    UseShellExecute = true
                });
            }
            catch (Exception ex)
            {
                LogWriter.Instance.Log(MessageType.WARNING, "Fehler beim Öffnen der Datei " + filePath + ": " + ex.Message);
                return false;
            }
            return true;
        }

        public static bool ListEquals(List<SmartProduct> listA, List<SmartProduct> listB)
        {
            // Prüfen, ob alle LIsteneinträge gleich sind => falls nicht fange ab finde ob Array Inhalt unterschiedlich ist oder nur Listen Einträge nicht
            List<SmartProduct> inBnotA = listB.Except(listA).ToList();
            // Same set-then-position check as EqualListDBKey, using SmartProduct equality for both
            // the set differences and the position loop.
            List<SmartProduct> inAnotB = listA.Except(listB).ToList();

            if ((inBnotA.Count == 0) && (inAnotB.Count == 0))
            {
                for (int i = 0; i < listA.Count; i++)
                {
                    if (!(listB[i].Equals(listA[i])))
                    {
                        return false;
                    }
                }
            }
            else
            {
                return false;
            }

            return true;
        }


        public static bool ListEquals<T>(IList<T> a, IList<T> b)
        {
            // Prüfen wietaug die Listenobjekte selbst sind
            if (ReferenceEquals(a, b))
            {
                return true;
            }

            // Prüfen, ob Listen vorhanden, welcher null ist
            if (a is null || b is null)
            {
                return false;
            }

            // Prüfen, ob alle LIsteneinträge gleich sind
            if (a.Count != b.Count)
            {
                return false;
            }

            // Iterieren alle Elemente
            for (int i = 0; i < a.Count; i++)
            {
                // The static object.Equals also handles null elements, so two null entries at the
                // same index count as equal.
                if (!Equals(a[i], b[i]))
                {
                    return false;
                }
            }

            return true;
        }

        public static bool ContainsGermanSpecialCharacters(string input)
        {
            // Prüft auf Umlaute, ß und Leerzeichen
            return Regex.IsMatch(input, @"[äöüÄÖÜß ]");
        }
    }
}

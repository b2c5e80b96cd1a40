/*
 * Maps each cash register protocol (CashEntryProtocolEnum) to its fixed rules: default address and
 * port, allowed interface and network kinds, the layout of the flag byte, which settings apply to
 * it, and its Bon-Parser profile. Every method is static and keeps no state, so call order does
 * not matter. ComputeFlags and DecodeFlags share the private bit positions and both pass through
 * ApplyFixedFlags, so encoding and decoding apply the same protocol overrides. For an unlisted
 * protocol, GetDefaultPort, GetValidInterfaceBaseTypes and GetValidNetworkProtocols log a warning
 * and return Int32.MinValue or an empty list rather than throw.
 */
namespace ObsaTra.Model.Mux
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using static ObsaTra.Model.ConverterHelper;
    using System.Security.Cryptography;
    using ObsaTra.Model.Data;

    /// <summary>
    /// Bündelt kassenprotokollspezifische Regeln, die mehrere Entry-Points betreffen.
    /// Methoden: Reine Mux-Logik ohne Verweis auf Konkretisierungen (Cash, MuxCash-Handle).
    /// </summary>
    internal static class MuxCash
    {
        /// <summary>
        /// Bit-Positionen für die Wirkungsweise der verschiedenen Optionen.
        /// </summary>
        private const int FlagBitCancellationWithMessage = 4; //x10
        /// <summary>
        /// Positions 0 to 4 are shared by ComputeFlags and DecodeFlags, so a flag byte uses only
        /// its low five bits: decoding ignores higher bits and encoding never sets them.
        /// </summary>
        private const int FlagBitPlu3Digits = 3;      //x08
        private const int FlagBitLoansWithNumberSending = 2;     //x04
        private const int FlagBitWaiterNumber3Digits = 1; //x02
        private const int FlagBitChecksum = 0;  //x01

        // ___ IP-ADRESS / PORT / INTERFACES ___

        /// <summary>
        /// Liefert die voreingestellte IP-Adresse für jenes Protokoll.
        /// Derzeit hat nur Tischcheck über HTTP eine voreingestellte IP.
        /// </summary>
        /// <param name="cashEntryProtocol">
        /// Das Ziel-Kassenprotokoll.
        /// </param>
        /// <param name="networkProtocol">
        /// Das verwendete Netzwerkprotokoll.
        /// </param>
        /// <returns>
        /// Die gelieferte IP, falls das Protokoll derartige Besonderheiten hat, ansonsten NULL.
        /// </returns>
        internal static string GetDefaultIpAddress(CashEntryProtocolEnum cashEntryProtocol, NetworkProtocolEnum networkProtocol)
        {
            // Only the pair TABLE_CHECK with HTTP has a preset address; every other combination,
            // TABLE_CHECK over UDP included, yields null, which callers must handle.
            if (
                    (cashEntryProtocol == CashEntryProtocolEnum.TABLE_CHECK) &&
                    (networkProtocol == NetworkProtocolEnum.HTTP)
            )
            {
                return "203.0.113.10";
            }

            return null;
        }

        /// <summary>
        /// Port zum Kommunizieren mit Cash/Kasse
        /// </summary>
        /// <param name="cashEntryProtocol">
        /// Das definierte Kassenprotokol der Kaufe.
        /// </param>
        /// <returns>
        /// Port als Integer.
        /// </returns>
        internal static Int32 GetDefaultPort(
                    CashEntryProtocolEnum cashEntryProtocol,
                    Cash cash
        )
        {
            // These protocols have no default port and return the same Int32.MinValue as the
            // unknown-protocol case at the end, but without the warning, so the value alone does
            // not tell the two cases apart.
            if (
                    (cashEntryProtocol == CashEntryProtocolEnum.E_PROTOKOL)
                    || (cashEntryProtocol == CashEntryProtocolEnum.PARSER_VECTRON)
                    || (cashEntryProtocol == CashEntryProtocolEnum.SCHULTES)
                    || (cashEntryProtocol == CashEntryProtocolEnum.MICROS)
                    || (cashEntryProtocol == CashEntryProtocolEnum.E_INTERN)
                    || (cashEntryProtocol == CashEntryProtocolEnum.VECTRON_STANDARD)
                    || (cashEntryProtocol == CashEntryProtocolEnum.HTTP)
            )
            {
                return Int32.MinValue;
            }

            // PARSER_OBSATRA, INFOR and PARSER_SINFONY_II share one port number.
            if (
                (cashEntryProtocol == CashEntryProtocolEnum.PARSER_OBSATRA)
               || (cashEntryProtocol == CashEntryProtocolEnum.INFOR)
                || cashEntryProtocol == CashEntryProtocolEnum.PARSER_SINFONY_II
            )
            {
                return 9100;
            }
            if (cashEntryProtocol == CashEntryProtocolEnum.VMPS)
            {
                return 28001;
            }
            if (cashEntryProtocol == CashEntryProtocolEnum.VMPS_CUSTOMERS)
            {
                return 28002;
            }

            // TABLE_CHECK is the only case that reads cash, so cash may be null for every other
            // protocol but must be set here. Over HTTP the port is 80, the standard HTTP port;
            // with no network interface or another network protocol it falls back to 28004.
            if (cashEntryProtocol == CashEntryProtocolEnum.TABLE_CHECK)
            {
                if (cash.NetworkInterface != null && cash.NetworkInterface.Protocol == NetworkProtocolEnum.HTTP)
                {
                    return 80;
                }

                return 28004;
            }

            // Reached only by protocols not handled above; the warning is written on every such
            // call.
            LogWriter.Instance.Log(
                    MessageType.WARNING,
                    "MuxCash: Für " + cashEntryProtocol.ToString() + " ist kein Port hinterlegt!"
            );
            return Int32.MinValue;
        }


        /// <summary>
        /// Ermittelt die unterstützten Schnittstellen(ports)/Varianten(i.e. Serial, Network/Ethernet)
        /// für das jeweilige Protokoll.
        /// </summary>
        /// <param name="cashEntryProtocol">
        /// Das Zielkassenprotokoll
        /// </param>
        /// <returns>
        /// Liste der unterstützten Protokolle.
        /// </returns>
        internal static List<InterfaceBaseTypeEnum> GetValidInterfaceBaseTypes(
                    CashEntryProtocolEnum cashEntryProtocol
        )
        {
            // Each branch builds a new list, so callers may change the result without affecting
            // later calls.
            switch (cashEntryProtocol)
            {
                case CashEntryProtocolEnum.VMPS:
                case CashEntryProtocolEnum.PARSER_OBSATRA:
                case CashEntryProtocolEnum.INFOR:
                    List<InterfaceBaseTypeEnum> interfacesVmpsLike = new List<InterfaceBaseTypeEnum>() {
                        InterfaceBaseTypeEnum.NONE,
                        InterfaceBaseTypeEnum.SERIAL_ONBOARD,
                        InterfaceBaseTypeEnum.NETWORK,
                    };

                    return interfacesVmpsLike;
                // These protocols are network-only; SERIAL_ONBOARD is not offered.
                case CashEntryProtocolEnum.VMPS_CUSTOMERS:
                case CashEntryProtocolEnum.TABLE_CHECK:
                case CashEntryProtocolEnum.PARSER_SINFONY_II:
                    List<InterfaceBaseTypeEnum> interfacesVMPSCustomers = new List<InterfaceBaseTypeEnum>() {
                        InterfaceBaseTypeEnum.NONE,
                        InterfaceBaseTypeEnum.NETWORK
                    };

                    return interfacesVMPSCustomers;
                // Fallback (neuere) anwendungsspezifische Kassenprotokolle
                case CashEntryProtocolEnum.E_PROTOKOL:
                case CashEntryProtocolEnum.PARSER_VECTRON:
                case CashEntryProtocolEnum.SCHULTES:
                case CashEntryProtocolEnum.MICROS:
                case CashEntryProtocolEnum.E_INTERN:
                case CashEntryProtocolEnum.VECTRON_STANDARD:
                    // NONE plus the onboard serial port; no network entry is offered for these
                    // protocols.
                    List<InterfaceBaseTypeEnum> interfacesFallback = new List<InterfaceBaseTypeEnum>() {
                        InterfaceBaseTypeEnum.NONE,
                        InterfaceBaseTypeEnum.SERIAL_ONBOARD,
                    };

                    return interfacesFallback;
                // The web cash protocol offers only the HTTP interface type and, unlike every
                // other branch, no NONE entry.
                case CashEntryProtocolEnum.HTTP:
                    return [
                        InterfaceBaseTypeEnum.HTTP
                    ];
                // An unknown protocol yields an empty list and a warning instead of an exception.
                default:
                    LogWriter.Instance.Log(
                            MessageType.WARNING,
                            "MuxCash: Für " + cashEntryProtocol.ToString() + " sind " +
                                            "keine Interfaces hinterlegt!"
                    );

                    // Leere Liste
                    return new List<InterfaceBaseTypeEnum>();
            }
        }

        // ___ FLAGS BERECHNEN / DEKODIEREN ___

        /// <summary>
        /// Berechnet das Flag-Byte aus den Einzelflags nach dem gültigen Kassenprotokoll.
        /// </summary>
        /// <returns>
        /// Kombinationsbyte, welches der Kassenbyteinstellung entspricht.
        /// </returns>
        internal static Int32 ComputeFlags(
                    CashEntryProtocolEnum cashEntryProtocol,
                    CashFlags flags)
        {
            // Overrides are applied before encoding, so the byte reflects what is sent. For
            // example, CancellationWithMessage and Checksum set give 0x10 | 0x01 = 0x11 (17);
            // under VECTRON_STANDARD, Plu3Digits set and Checksum clear still give 0x01.
            CashFlags effectiveFlags = ApplyFixedFlags(cashEntryProtocol, flags);

            return Bit((effectiveFlags.CancellationWithMessage), FlagBitCancellationWithMessage)
                    | Bit((effectiveFlags.Plu3Digits), FlagBitPlu3Digits)
                    | Bit((effectiveFlags.LoansWithNumberSending), FlagBitLoansWithNumberSending)
                    | Bit((effectiveFlags.WaiterNumber3Digits), FlagBitWaiterNumber3Digits)
                    | Bit((effectiveFlags.Checksum), FlagBitChecksum);
        }

        /// <summary>
        /// Reverses ComputeFlags by reading each flag from its bit and then applying the same
        /// overrides, so decoding 0x0E under VECTRON_STANDARD yields only Checksum true. For other
        /// protocols, ComputeFlags(DecodeFlags(x)) returns x &amp; 0x1F.
        /// </summary>
        internal static CashFlags DecodeFlags(
                    CashEntryProtocolEnum cashEntryProtocol,
                    Int32 flags)
        {
            return ApplyFixedFlags(cashEntryProtocol, new CashFlags()
            {
                CancellationWithMessage = IsBitSet(flags, FlagBitCancellationWithMessage),
                Plu3Digits = IsBitSet(flags, FlagBitPlu3Digits),
                LoansWithNumberSending = IsBitSet(flags, FlagBitLoansWithNumberSending),
                WaiterNumber3Digits = IsBitSet(flags, FlagBitWaiterNumber3Digits),
                Checksum = IsBitSet(flags, FlagBitChecksum),
            });
        }

        /// <summary>
        /// Returns the input unchanged for all protocols except VECTRON_STANDARD. For that one it
        /// builds a new CashFlags, leaving the caller's instance untouched: only
        /// CancellationWithMessage is taken over, the digit and loan flags are cleared and Checksum
        /// is forced on.
        /// </summary>
        private static CashFlags ApplyFixedFlags(CashEntryProtocolEnum cashEntryProtocol, CashFlags flags)
        {
            if (cashEntryProtocol != CashEntryProtocolEnum.VECTRON_STANDARD)
                return flags;

            return new CashFlags()
            {
                CancellationWithMessage = flags.CancellationWithMessage,
                Plu3Digits = false,
                LoansWithNumberSending = false,
                WaiterNumber3Digits = false,
                // Vectron_Standard sendet immer BCC als Checksum, unabhängig von der Einstellung
                Checksum = true,
            };
        }

        // ___ HILFSMETHODEN ___

        private static Int32 Bit(bool value, int bitNumber)
        {
            // Turns a flag into its mask; true with bitNumber 3 gives 1 << 3 = 8 (0x08), false
            // gives 0.
            return value ? (1 << bitNumber) : 0;
        }

        /// <summary>
        /// True when the masked bit is non-zero; for flags 0x11 and bit 4 the mask 0x10 is present,
        /// so the result is true.
        /// </summary>
        private static bool IsBitSet(Int32 flags, int bitNumber)
        {
            return ((flags & (1 << bitNumber)) is not 0);
        }

        /// <summary>
        /// Gibt an, ob der Schnittstellentyp eine Netzwerkschnittstelle verwendet.
        /// </summary>
        internal static Boolean UsesNetworkInterface(
                    InterfaceBaseTypeEnum type)
        {
            // Delegates to MuxInterface so both classes use one definition of which interface
            // types are network-based.
            return MuxInterface.UsesNetworkInterface(type);
        }

        /// <summary>
        /// Same delegation for serial interface types.
        /// </summary>
        internal static Boolean UsesSerialInterface(
                InterfaceBaseTypeEnum type)
        {
            return MuxInterface.UsesSerialInterface(type);
        }

        /// <summary>
        /// Derives the interface type of an existing configuration: HTTP and PARSER_SINFONY_II are
        /// fixed regardless of cash, otherwise the configured interfaces decide.
        /// </summary>
        internal static InterfaceBaseTypeEnum GetInterfaceBaseType(
            CashEntryProtocolEnum cashEntryProtocol,
            Cash cash)
        {
            // Für HTTP hardcoded.
            if (cashEntryProtocol == CashEntryProtocolEnum.HTTP)
                return InterfaceBaseTypeEnum.HTTP;

            // Hardcode um bestehenden PARSER_SINFONY zu schützen (PARSER_SINFONY_II nutzt nun Tischcheck Workflow)
            if (cashEntryProtocol == CashEntryProtocolEnum.PARSER_SINFONY_II) {
                return InterfaceBaseTypeEnum.NETWORK;
            }

            // Serial takes precedence, so a cash with both serial and network interfaces reports
            // SERIAL_ONBOARD; cash must be non-null from here on.
            if (cash.SerialInterface != null)
                return InterfaceBaseTypeEnum.SERIAL_ONBOARD;

            if (cash.NetworkInterface != null)
                return InterfaceBaseTypeEnum.NETWORK;

            // Neither interface is configured.
            return InterfaceBaseTypeEnum.NONE;
        }

        /// <summary>
        /// Each call returns a new list built from a collection expression.
        /// </summary>
        internal static List<NetworkProtocolEnum> GetValidNetworkProtocols(CashEntryProtocolEnum cashEntryProtocol)
        {
            switch (cashEntryProtocol)
            {
                // The VMPS variants use only UDP.
                case CashEntryProtocolEnum.VMPS:
                case CashEntryProtocolEnum.VMPS_CUSTOMERS:
                    return [ NetworkProtocolEnum.UDP ];
                // TABLE_CHECK is the only protocol with a choice; its HTTP option matches the
                // preset address in GetDefaultIpAddress and port 80 in GetDefaultPort.
                case CashEntryProtocolEnum.TABLE_CHECK:
                    return [ 
                        NetworkProtocolEnum.UDP,
                        NetworkProtocolEnum.HTTP
                    ];
                // Webkasse
                case CashEntryProtocolEnum.HTTP:
                    // The HTTP protocol lists UNKNOWN as its only network protocol.
                    return [ NetworkProtocolEnum.UNKNOWN ];
                // Fallback Kassenprotokoll-Liste.
                case CashEntryProtocolEnum.E_PROTOKOL:
                case CashEntryProtocolEnum.PARSER_VECTRON:
                case CashEntryProtocolEnum.SCHULTES:
                case CashEntryProtocolEnum.MICROS:
                case CashEntryProtocolEnum.E_INTERN:
                case CashEntryProtocolEnum.PARSER_OBSATRA:
                case CashEntryProtocolEnum.INFOR:
                case CashEntryProtocolEnum.VECTRON_STANDARD:
                case CashEntryProtocolEnum.PARSER_SINFONY_II:
                    // All protocols listed in this group use TCP.
                    return [ NetworkProtocolEnum.TCP ];
                // Unlisted protocols get a warning and an empty list.
                default:
                    LogWriter.Instance.Log(
                        MessageType.WARNING,
                        "MuxCash: Für " + cashEntryProtocol.ToString() + " ist kein Netzwerktyp hinterlegt!"
                    );
                    return [];
            }
        }

        // ___ DEFAULT-WERTE BEI PROTOKOLL-WECHSEL ___

        /// <summary>
        ///   Prohibited Bon Parser protocol downgrades for preloaded databases
        /// </summary>
        internal static bool IsProtocolAvailableForSelection(
            CashEntryProtocolEnum candidate,
            CashEntryProtocolEnum? currentProtocol,
            int majorVersion
        )
        {
            // PARSER_VECTRON is selectable only when no protocol is set yet or it is already the
            // current one; switching to it from any other protocol is refused.
            if (candidate == CashEntryProtocolEnum.PARSER_VECTRON)
            {
                return (currentProtocol == null || currentProtocol == CashEntryProtocolEnum.PARSER_VECTRON); // Downgradable from nothing preloaded database, else upgradable
            }

            // HTTP depends only on majorVersion: 48 returns false, 49 or higher returns true.
            if (candidate == CashEntryProtocolEnum.HTTP)
            {
                return majorVersion >= 49;
            }

            // Every other candidate is selectable, whatever the current protocol or version.
            return true;
        }

        /// <summary>
        /// Gibt den Standard-Schnittstellentyp für das jeweilige Protokoll zurück.
        /// Default: SERIAL_ONBOARD; Ausnahmen: VMPS, VMPS_CUSTOMERS, PARSER_OBSATRA, TABLE_CHECK, HTTP → NETWORK.
        /// </summary>
        internal static InterfaceBaseTypeEnum GetDefaultInterfaceBaseType(
                CashEntryProtocolEnum cashEntryProtocol
        )
        {
            // Unlike GetValidInterfaceBaseTypes, an unknown protocol gets no warning here and
            // falls to SERIAL_ONBOARD.
            switch (cashEntryProtocol)
            {
                case CashEntryProtocolEnum.VMPS:
                case CashEntryProtocolEnum.PARSER_OBSATRA:
                case CashEntryProtocolEnum.VMPS_CUSTOMERS:
                case CashEntryProtocolEnum.TABLE_CHECK:
                case CashEntryProtocolEnum.HTTP:
                    return InterfaceBaseTypeEnum.NETWORK;
                default:
                    return InterfaceBaseTypeEnum.SERIAL_ONBOARD;
            }
        }

        // ___ BON-PARSER-EIGENSCHAFTEN ___

        /// <summary>
        ///   Ist der Kassenprotokoll-Typ überhaupt einem Bon-Parser zugeordnet?
        /// </summary>
        internal static Boolean UsesBonParser(
            CashEntryProtocolEnum protocol)
        {
            // Only these two protocols are parsed through the Bon-Parser; INFOR has its own check
            // in SupportsInfor.
            return protocol is
                        CashEntryProtocolEnum.PARSER_OBSATRA
                    or
                        CashEntryProtocolEnum.PARSER_SINFONY_II;
        }

        internal static Boolean SupportsInfor(
            CashEntryProtocolEnum protocol)
        {
            return protocol == CashEntryProtocolEnum.INFOR;
        }

        internal static Boolean SupportsISBE(
            CashEntryProtocolEnum protocol)
        {
            // Both protocols support ISBE, but IsISBEEditable allows changing it only for
            // E_PROTOKOL.
            return protocol is
                        CashEntryProtocolEnum.E_PROTOKOL
                    or
                        CashEntryProtocolEnum.VECTRON_STANDARD;
        }

        internal static Boolean IsISBEEditable(
            CashEntryProtocolEnum protocol)
        {
            return protocol == CashEntryProtocolEnum.E_PROTOKOL;
        }

        /// <summary>
        /// TABLE_CHECK is the only protocol that takes an IP address setting.
        /// </summary>
        internal static Boolean SupportsIpAddress(
            CashEntryProtocolEnum protocol)
        {
            return protocol == CashEntryProtocolEnum.TABLE_CHECK;
        }

        /// <summary>
        /// As with the IP address, only TABLE_CHECK takes a response timeout.
        /// </summary>
        internal static Boolean SupportsAntwortTimeout(
            CashEntryProtocolEnum protocol)
        {
            return protocol == CashEntryProtocolEnum.TABLE_CHECK;
        }

        internal static Boolean SupportsGutscheinTicket(
            CashEntryProtocolEnum protocol)
        {
            // Negative check: every protocol except HTTP and TABLE_CHECK supports it, unknown
            // values included.
            return protocol is not CashEntryProtocolEnum.HTTP
                    && protocol is not CashEntryProtocolEnum.TABLE_CHECK;
        }

        /// <summary>
        /// Returns the settings a protocol fixes for its Bon-Parser; only PARSER_SINFONY_II has
        /// any, every other protocol gets a new empty dictionary.
        /// </summary>
        internal static Dictionary<String, String> GetBonParserFixedPresets(
            CashEntryProtocolEnum protocol)
        {
            var presets = new Dictionary<String, String>();

            if (protocol == CashEntryProtocolEnum.PARSER_SINFONY_II) {
                presets["Encoding"] = "IBM 850";
                // Enum values are stored as their integer text, the same format
                // GetBonParserDefaultProfile uses.
                presets["CancellationMode"] = ((int) BonParser.CancellationModeEnum.UNKNOWN).ToString();
                presets["ArticleLines"] = ((int) BonParser.ArticleLinesEnum.THREE).ToString();
                presets["ArticleSeparatorMode"] = ((int) BonParser.ArticleSeparatorModeEnum.TABLE_WAITER_SLOT).ToString();
                // The list markers are the reverse of the default profile, where the list starts
                // with dashes and ends with equal signs.
                presets["ArticleListStart"] = "====";
                presets["ArticleListEnd"] = "----";
            }

            return presets;
        }

        internal static Dictionary<String, String> GetBonParserDefaultProfile(
            CashEntryProtocolEnum protocol)
        {
            // Base values for every protocol before presets are applied; a new dictionary is built
            // on each call.
            var profile = new Dictionary<String, String>
            {
                ["Encoding"] = "IBM 850",

                ["DecimalPoint"] = ",",

                ["ArticleTextLength"] = "25",
                ["PluPrefix"] = "#",

                ["ArticleListStart"] = "----",
                ["ArticleListEnd"] = "====",

                ["ArticleSeparatorMode"] = ((int) BonParser.ArticleSeparatorModeEnum.SEPARATOR).ToString(),
                ["ArticleSeparatorText"] = "----",

                ["IdentificationText"] = "obsaTra",

                ["TablePrefix"] = "Tisch:",
                ["WaiterPrefix"] = "Bed.",

                ["CancellationMode"] = ((int) BonParser.CancellationModeEnum.UNKNOWN).ToString(),
                ["CancellationText"] = "0",

                ["ArticleLines"] = ((int) BonParser.ArticleLinesEnum.TWO).ToString(),
            };

            // Fixed presets overwrite defaults key by key, so for PARSER_SINFONY_II the result has
            // ArticleLines THREE, the swapped list markers and TABLE_WAITER_SLOT, while keys such
            // as PluPrefix keep their defaults.
            foreach (var preset in GetBonParserFixedPresets(protocol))
                profile[preset.Key] = preset.Value;

            return profile;
        }
    }
}

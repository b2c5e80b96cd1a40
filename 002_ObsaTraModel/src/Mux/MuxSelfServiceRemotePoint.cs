/*
 * Capability table for self-service remote point types: each Support method says whether a form
 * field or feature applies to a type, and further methods derive the URL label, the default and
 * allowed service point types and the billing model. The larger switches list the known types
 * explicitly and send anything else to ReportUnsupportedServiceType, which writes a serious error
 * to the log and notifies the user before a neutral result is returned. The single-feature checks
 * instead default to false without reporting. GetCreatableTypes combines IsCreatable,
 * GetBillingModel and GetAllowedPointTypes to filter every enum value by billing model and,
 * optionally, point type.
 */
using System;
using System.Runtime.CompilerServices;
using ObsaTra.Model.Data;

namespace ObsaTra.Model.Mux
{
    /**
     * <summary>
     * Harmonisiert Informationen zu Remote-Punkten.
     * </summary>
     */
    static class MuxSelfServiceRemotePoint
    {
        /**
         * <summary>
         * Meldet einen nicht unterstützten SelfserviceRemotePointEnum-Wert in einer Capability-Methode.
         * Ins Log kommen Typ und aufrufende Methode, dem Anwender wird ein Hinweis angezeigt.
         * </summary>
         */
        internal static void ReportUnsupportedServiceType(SelfserviceRemotePointEnum type, [CallerMemberName] string caller = "")
        {
            // CallerMemberName fills caller with the name of the calling method, so the log line
            // names the lookup that met the value; the int cast is logged as well because an
            // undefined value has no name and ToString then prints only the number.
            LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "SelfserviceRemotePoint: Der SelfserviceRemotePointEnum-Wert " + type + " (" + ((int) type) + ") wird in " + caller + " nicht unterstützt.");
            // Runs on every call that hits a default branch, so a form asking several capabilities
            // for one unknown type reports it once per question.
            LogWriter.Instance.LogUserNotification(MessageType.ERROR_SERIOUS, GetUnsupportedServiceTypeMessage(type));
        }

        /**
         * <summary>
         * Für Anwender formulierter Text des Konflikts.
         * </summary>
         */
        internal static string GetUnsupportedServiceTypeMessage(SelfserviceRemotePointEnum type)
        {
            // Paragraphs are separated by two Environment.NewLine sequences; like the log line,
            // the text shows both the name and the number of the type.
            return "Der Selfservice-Remote-Point-Typ " + type + " (" + ((int) type) + ") wird von dieser Konfigurator-Version nicht unterstützt."
                + System.Environment.NewLine + System.Environment.NewLine + "Die Einstellungen dieses Remote-Points bleiben unverändert erhalten, können hier aber nicht bearbeitet werden."
                + System.Environment.NewLine + System.Environment.NewLine + "Bitte eine passende Konfigurator-Version verwenden bzw. die Entwicklung informieren.";
        }

        /// <summary>
        /// Twelve types carry an API URL and four do not; any other value is reported and treated
        /// as having no URL.
        /// </summary>
        internal static bool SupportApiUrl(SelfserviceRemotePointEnum type)
        {
            switch (type)
            {
                case SelfserviceRemotePointEnum.SA_WALLET:
                case SelfserviceRemotePointEnum.IBELSA:
                case SelfserviceRemotePointEnum.FISKALTRUST:
                case SelfserviceRemotePointEnum.MYCOMPANEE:
                case SelfserviceRemotePointEnum.TIPOS:
                case SelfserviceRemotePointEnum.REMOTE_FEEDBACK:
                case SelfserviceRemotePointEnum.SA_PRE_ORDER_REMOTE:
                case SelfserviceRemotePointEnum.ZVT:
                case SelfserviceRemotePointEnum.NOVACOM:
                case SelfserviceRemotePointEnum.CASABLANCA:
                case SelfserviceRemotePointEnum.WINHOTEL:
                case SelfserviceRemotePointEnum.ZVT_PRE_AUTHENTIFICATION:
                    return true;

                case SelfserviceRemotePointEnum.SA_PRE_ORDER_LOCAL:
                case SelfserviceRemotePointEnum.MDB:
                case SelfserviceRemotePointEnum.SA_TICKET:
                case SelfserviceRemotePointEnum.SA_SIGNAL:
                    return false;

                default:
                    ReportUnsupportedServiceType(type);
                    return false;
            }
        }

        /// <summary>
        /// Login and password are decided separately: ZVT and ZVT_PRE_AUTHENTIFICATION need a
        /// password but no login, while every type with a login also has a password.
        /// </summary>
        internal static bool SupportLogin(SelfserviceRemotePointEnum type)
        {
            switch (type)
            {
                case SelfserviceRemotePointEnum.SA_WALLET:
                case SelfserviceRemotePointEnum.FISKALTRUST:
                case SelfserviceRemotePointEnum.MYCOMPANEE:
                case SelfserviceRemotePointEnum.SA_PRE_ORDER_REMOTE:
                case SelfserviceRemotePointEnum.NOVACOM:
                case SelfserviceRemotePointEnum.WINHOTEL:
                    return true;

                case SelfserviceRemotePointEnum.IBELSA:
                case SelfserviceRemotePointEnum.SA_PRE_ORDER_LOCAL:
                case SelfserviceRemotePointEnum.TIPOS:
                case SelfserviceRemotePointEnum.REMOTE_FEEDBACK:
                case SelfserviceRemotePointEnum.ZVT:
                case SelfserviceRemotePointEnum.MDB:
                case SelfserviceRemotePointEnum.SA_TICKET:
                case SelfserviceRemotePointEnum.CASABLANCA:
                case SelfserviceRemotePointEnum.SA_SIGNAL:
                case SelfserviceRemotePointEnum.ZVT_PRE_AUTHENTIFICATION:
                    return false;

                default:
                    ReportUnsupportedServiceType(type);
                    return false;
            }
        }

        internal static bool SupportPassword(SelfserviceRemotePointEnum type)
        {
            switch (type)
            {
                case SelfserviceRemotePointEnum.SA_WALLET:
                case SelfserviceRemotePointEnum.FISKALTRUST:
                case SelfserviceRemotePointEnum.MYCOMPANEE:
                case SelfserviceRemotePointEnum.SA_PRE_ORDER_REMOTE:
                case SelfserviceRemotePointEnum.ZVT:
                case SelfserviceRemotePointEnum.NOVACOM:
                case SelfserviceRemotePointEnum.WINHOTEL:
                case SelfserviceRemotePointEnum.ZVT_PRE_AUTHENTIFICATION:
                    return true;

                case SelfserviceRemotePointEnum.IBELSA:
                case SelfserviceRemotePointEnum.SA_PRE_ORDER_LOCAL:
                case SelfserviceRemotePointEnum.TIPOS:
                case SelfserviceRemotePointEnum.REMOTE_FEEDBACK:
                case SelfserviceRemotePointEnum.MDB:
                case SelfserviceRemotePointEnum.SA_TICKET:
                case SelfserviceRemotePointEnum.CASABLANCA:
                case SelfserviceRemotePointEnum.SA_SIGNAL:
                    return false;

                default:
                    ReportUnsupportedServiceType(type);
                    return false;
            }
        }

        /**
         * <summary>
         * Key und Secret verwenden je Remote-Point unterschiedliche Maskenlabel. Die Label liegen in den
         * jeweiligen Datenmasken.
         * </summary>
         */
        internal static bool SupportApiKey(SelfserviceRemotePointEnum type)
        {
            // Only IBELSA, NOVACOM, CASABLANCA and WINHOTEL have an API key; IBELSA alone also has
            // the client and system keys below.
            switch (type)
            {
                case SelfserviceRemotePointEnum.IBELSA:
                case SelfserviceRemotePointEnum.NOVACOM:
                case SelfserviceRemotePointEnum.CASABLANCA:
                case SelfserviceRemotePointEnum.WINHOTEL:
                    return true;

                case SelfserviceRemotePointEnum.SA_WALLET:
                case SelfserviceRemotePointEnum.SA_PRE_ORDER_LOCAL:
                case SelfserviceRemotePointEnum.FISKALTRUST:
                case SelfserviceRemotePointEnum.MYCOMPANEE:
                case SelfserviceRemotePointEnum.TIPOS:
                case SelfserviceRemotePointEnum.REMOTE_FEEDBACK:
                case SelfserviceRemotePointEnum.SA_PRE_ORDER_REMOTE:
                case SelfserviceRemotePointEnum.ZVT:
                case SelfserviceRemotePointEnum.MDB:
                case SelfserviceRemotePointEnum.SA_TICKET:
                case SelfserviceRemotePointEnum.SA_SIGNAL:
                case SelfserviceRemotePointEnum.ZVT_PRE_AUTHENTIFICATION:
                    return false;

                default:
                    ReportUnsupportedServiceType(type);
                    return false;
            }
        }

        /// <summary>
        /// This and the following single-feature checks up to SupportLocationUuid name only the
        /// types that answer true and default to false without reporting, so an unknown type simply
        /// hides the field.
        /// </summary>
        internal static bool SupportClientKey(SelfserviceRemotePointEnum type)
        {
            switch (type)
            {
                case SelfserviceRemotePointEnum.IBELSA:
                    return true;

                default:
                    return false;
            }
        }

        internal static bool SupportSystemKey(SelfserviceRemotePointEnum type)
        {
            switch (type)
            {
                case SelfserviceRemotePointEnum.IBELSA:
                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Only FISKALTRUST and SA_PRE_ORDER_REMOTE offer the PLU setting.
        /// </summary>
        internal static bool SupportPlu(SelfserviceRemotePointEnum type)
        {
            switch (type)
            {
                case SelfserviceRemotePointEnum.FISKALTRUST:
                case SelfserviceRemotePointEnum.SA_PRE_ORDER_REMOTE:
                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
        /// TIPOS and both ZVT types take a server port; the ZVT types are also addressed by IP, see
        /// ApiUrlIsIpAddress.
        /// </summary>
        internal static bool SupportServerPort(SelfserviceRemotePointEnum type)
        {
            switch (type)
            {
                case SelfserviceRemotePointEnum.TIPOS:
                case SelfserviceRemotePointEnum.ZVT:
                case SelfserviceRemotePointEnum.ZVT_PRE_AUTHENTIFICATION:
                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
        /// WINHOTEL alone has a service map id and, below, the only-checked-in option.
        /// </summary>
        internal static bool SupportServiceMapId(SelfserviceRemotePointEnum type)
        {
            switch (type)
            {
                case SelfserviceRemotePointEnum.WINHOTEL:
                    return true;

                default:
                    return false;
            }
        }

        internal static bool SupportOnlyCheckedIn(SelfserviceRemotePointEnum type)
        {
            switch (type)
            {
                case SelfserviceRemotePointEnum.WINHOTEL:
                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
        /// TIPOS alone has a communication timeout and its own field group in SupportTiposFields.
        /// </summary>
        internal static bool SupportTimeoutCommunication(SelfserviceRemotePointEnum type)
        {
            switch (type)
            {
                case SelfserviceRemotePointEnum.TIPOS:
                    return true;

                default:
                    return false;
            }
        }

        internal static bool SupportTiposFields(SelfserviceRemotePointEnum type)
        {
            switch (type)
            {
                case SelfserviceRemotePointEnum.TIPOS:
                    return true;

                default:
                    return false;
            }
        }

        /**
         * <summary>
         * Terminals mit Zahlungsanbindung (ZVT).
         * </summary>
         */
        internal static bool IsZvtTerminal(SelfserviceRemotePointEnum type)
        {
            // ZVT and ZVT_PRE_AUTHENTIFICATION are the only ZVT terminals; SupportPaymentZvt and
            // ApiUrlIsIpAddress both rely on this list, so changing it changes the payment option
            // and the URL label together.
            switch (type)
            {
                case SelfserviceRemotePointEnum.ZVT:
                case SelfserviceRemotePointEnum.ZVT_PRE_AUTHENTIFICATION:
                    return true;

                default:
                    return false;
            }
        }

        internal static bool SupportPaymentZvt(SelfserviceRemotePointEnum type)
        {
            return IsZvtTerminal(type);
        }

        /// <summary>
        /// MYCOMPANEE is the only type with a location UUID.
        /// </summary>
        internal static bool SupportLocationUuid(SelfserviceRemotePointEnum type)
        {
            switch (type)
            {
                case SelfserviceRemotePointEnum.MYCOMPANEE:
                    return true;

                default:
                    return false;
            }
        }

        /*
         * Ziel-Adresse. ZVT-Terminals werden direkt über ihre IP-Adresse angesprochen.
         */
        internal static bool ApiUrlIsIpAddress(SelfserviceRemotePointEnum type)
        {
            return IsZvtTerminal(type);
        }

        internal static string GetApiUrlLabel(SelfserviceRemotePointEnum type)
        {
            // ZVT terminals get the IP-address text and every other type the URL text, including
            // types for which SupportApiUrl is false.
            return ApiUrlIsIpAddress(type) ? Ausgabetexte.IpAdresse : Ausgabetexte.Url;
        }

        /**
         * <summary>
         * Bei SA-Ticket und SA-Signal darf die ApiUrl leer bleiben.
         * </summary>
         */
        internal static bool IsDiscardableWhenEmpty(SelfserviceRemotePointEnum type, string parameterName)
        {
            // Only the exact parameter name "ApiUrl" is exempt, and only for SA_TICKET and
            // SA_SIGNAL; the comparison is case-sensitive, so "apiUrl" or any other type returns
            // false.
            switch (type)
            {
                case SelfserviceRemotePointEnum.SA_TICKET:
                case SelfserviceRemotePointEnum.SA_SIGNAL:
                    return parameterName == "ApiUrl";

                default:
                    return false;
            }
        }

        /**
         * <summary>
         * Remote-Punkte ohne Scanner-Anbindung (z.B. ZVT_PRE_AUTHENTIFICATION) liefern false.
         * </summary>
         */
        internal static bool SupportScanner(SelfserviceRemotePoint selfserviceRemotePoint)
        {
            // A null point has no scanner and is not reported; the switch reads the point's
            // ServiceType, so only an unknown stored type triggers the report.
            if (selfserviceRemotePoint == null)
            {
                return false;
            }

            switch (selfserviceRemotePoint.ServiceType)
            {
                case SelfserviceRemotePointEnum.SA_WALLET:
                case SelfserviceRemotePointEnum.IBELSA:
                case SelfserviceRemotePointEnum.SA_PRE_ORDER_LOCAL:
                case SelfserviceRemotePointEnum.FISKALTRUST:
                case SelfserviceRemotePointEnum.MYCOMPANEE:
                case SelfserviceRemotePointEnum.TIPOS:
                case SelfserviceRemotePointEnum.SA_PRE_ORDER_REMOTE:
                case SelfserviceRemotePointEnum.SA_TICKET:
                case SelfserviceRemotePointEnum.NOVACOM:
                case SelfserviceRemotePointEnum.CASABLANCA:
                case SelfserviceRemotePointEnum.SA_SIGNAL:
                case SelfserviceRemotePointEnum.WINHOTEL:
                    return true;

                case SelfserviceRemotePointEnum.REMOTE_FEEDBACK:
                case SelfserviceRemotePointEnum.ZVT:
                case SelfserviceRemotePointEnum.MDB:
                case SelfserviceRemotePointEnum.ZVT_PRE_AUTHENTIFICATION:
                    return false;

                default:
                    ReportUnsupportedServiceType(selfserviceRemotePoint.ServiceType);
                    return false;
            }
        }

        internal static bool SupportAgeRestriction(SelfserviceRemotePointEnum type)
        {
            switch (type)
            {
                // Only SA_WALLET and CASABLANCA offer an age restriction; unknown types are
                // reported here, unlike in SupportHotelCategory below.
                case SelfserviceRemotePointEnum.SA_WALLET:
                case SelfserviceRemotePointEnum.CASABLANCA:
                    return true;

                case SelfserviceRemotePointEnum.IBELSA:
                case SelfserviceRemotePointEnum.SA_PRE_ORDER_LOCAL:
                case SelfserviceRemotePointEnum.FISKALTRUST:
                case SelfserviceRemotePointEnum.MYCOMPANEE:
                case SelfserviceRemotePointEnum.TIPOS:
                case SelfserviceRemotePointEnum.REMOTE_FEEDBACK:
                case SelfserviceRemotePointEnum.SA_PRE_ORDER_REMOTE:
                case SelfserviceRemotePointEnum.ZVT:
                case SelfserviceRemotePointEnum.MDB:
                case SelfserviceRemotePointEnum.SA_TICKET:
                case SelfserviceRemotePointEnum.NOVACOM:
                case SelfserviceRemotePointEnum.SA_SIGNAL:
                case SelfserviceRemotePointEnum.WINHOTEL:
                case SelfserviceRemotePointEnum.ZVT_PRE_AUTHENTIFICATION:
                    return false;

                default:
                    ReportUnsupportedServiceType(type);
                    return false;
            }
        }

        internal static bool SupportHotelCategory(SelfserviceRemotePointEnum type)
        {
            switch (type)
            {
                // SA_WALLET alone has a hotel category; the default returns false without
                // reporting.
                case SelfserviceRemotePointEnum.SA_WALLET:
                    return true;

                default:
                    return false;
            }
        }

        internal static ServicePointType GetDefaultPointType(SelfserviceRemotePointEnum type)
        {
            // TIPOS defaults to BRIDGE, the three payment types to PAYMENT_TERMINAL, and every
            // other type, unknown ones included, to SCANNER without reporting; e.g. WINHOTEL
            // defaults to SCANNER.
            switch (type)
            {
                case SelfserviceRemotePointEnum.TIPOS:
                    return ServicePointType.BRIDGE;

                case SelfserviceRemotePointEnum.ZVT:
                case SelfserviceRemotePointEnum.MDB:
                case SelfserviceRemotePointEnum.ZVT_PRE_AUTHENTIFICATION:
                    return ServicePointType.PAYMENT_TERMINAL;

                default:
                    return ServicePointType.SCANNER;
            }
        }

        internal static SelfserviceBillingModelEnum GetBillingModel(SelfserviceRemotePointEnum type)
        {
            // Each listed type falls into one of five billing models; GetCreatableTypes filters on
            // this value, so moving a type to another model moves it to another result list there.
            switch (type)
            {
                case SelfserviceRemotePointEnum.SA_PRE_ORDER_LOCAL:
                case SelfserviceRemotePointEnum.SA_PRE_ORDER_REMOTE:
                case SelfserviceRemotePointEnum.SA_TICKET:
                    return SelfserviceBillingModelEnum.PRE_ORDER;

                case SelfserviceRemotePointEnum.SA_WALLET:
                case SelfserviceRemotePointEnum.FISKALTRUST:
                case SelfserviceRemotePointEnum.MYCOMPANEE:
                case SelfserviceRemotePointEnum.TIPOS:
                case SelfserviceRemotePointEnum.NOVACOM:
                    return SelfserviceBillingModelEnum.WALLET;

                case SelfserviceRemotePointEnum.IBELSA:
                case SelfserviceRemotePointEnum.CASABLANCA:
                case SelfserviceRemotePointEnum.WINHOTEL:
                    return SelfserviceBillingModelEnum.BILLING;

                case SelfserviceRemotePointEnum.ZVT:
                case SelfserviceRemotePointEnum.MDB:
                case SelfserviceRemotePointEnum.ZVT_PRE_AUTHENTIFICATION:
                    return SelfserviceBillingModelEnum.PAYMENT;

                case SelfserviceRemotePointEnum.REMOTE_FEEDBACK:
                case SelfserviceRemotePointEnum.SA_SIGNAL:
                    return SelfserviceBillingModelEnum.OTHER;

                default:
                    // Unknown types are reported and counted as OTHER.
                    ReportUnsupportedServiceType(type);
                    return SelfserviceBillingModelEnum.OTHER;
            }
        }

        /// <summary>
        /// Shared arrays handed out directly by GetAllowedPointTypes; callers get the same instance
        /// on every call and must treat it as read-only, because a write would change the answer
        /// for every type returning that array.
        /// </summary>
        static private readonly ServicePointType[] NoPointType = new ServicePointType[0];
        static private readonly ServicePointType[] ScannerOnly = new ServicePointType[] { ServicePointType.SCANNER };
        static private readonly ServicePointType[] ScannerAndBridge = new ServicePointType[] { ServicePointType.SCANNER, ServicePointType.BRIDGE };
        static private readonly ServicePointType[] PaymentTerminalOnly = new ServicePointType[] { ServicePointType.PAYMENT_TERMINAL };

        internal static ServicePointType[] GetAllowedPointTypes(SelfserviceRemotePointEnum type)
        {
            // SA_PRE_ORDER_LOCAL and SA_TICKET allow only scanners, the payment types only payment
            // terminals, TIPOS and REMOTE_FEEDBACK nothing, and the remaining listed types both
            // scanner and bridge.
            switch (type)
            {
                case SelfserviceRemotePointEnum.SA_PRE_ORDER_LOCAL:
                case SelfserviceRemotePointEnum.SA_TICKET:
                    return ScannerOnly;

                case SelfserviceRemotePointEnum.SA_PRE_ORDER_REMOTE:
                    return ScannerAndBridge;

                case SelfserviceRemotePointEnum.SA_WALLET:
                case SelfserviceRemotePointEnum.FISKALTRUST:
                case SelfserviceRemotePointEnum.MYCOMPANEE:
                case SelfserviceRemotePointEnum.NOVACOM:
                    return ScannerAndBridge;

                case SelfserviceRemotePointEnum.TIPOS:
                    return NoPointType;

                case SelfserviceRemotePointEnum.IBELSA:
                case SelfserviceRemotePointEnum.CASABLANCA:
                case SelfserviceRemotePointEnum.WINHOTEL:
                    return ScannerAndBridge;

                case SelfserviceRemotePointEnum.ZVT:
                case SelfserviceRemotePointEnum.MDB:
                case SelfserviceRemotePointEnum.ZVT_PRE_AUTHENTIFICATION:
                    return PaymentTerminalOnly;

                case SelfserviceRemotePointEnum.SA_SIGNAL:
                    return ScannerAndBridge;

                case SelfserviceRemotePointEnum.REMOTE_FEEDBACK:
                    return NoPointType;

                default:
                    ReportUnsupportedServiceType(type);
                    return NoPointType;
            }
        }

        internal static bool IsPointTypeAllowed(SelfserviceRemotePointEnum type, ServicePointType pointType)
        {
            // Linear search in the shared array: ZVT with PAYMENT_TERMINAL finds index 0 and
            // returns true, ZVT with SCANNER gets -1 and false; an unknown type is reported and
            // searches the empty array.
            return System.Array.IndexOf(GetAllowedPointTypes(type), pointType) >= 0;
        }

        internal static bool IsAssignableToServicePoint(SelfserviceRemotePointEnum type)
        {
            // TIPOS and REMOTE_FEEDBACK return false here because their allowed list is empty.
            return GetAllowedPointTypes(type).Length > 0;
        }

        internal static bool IsCreatable(SelfserviceRemotePointEnum type)
        {
            switch (type)
            {
                // TIPOS is the only type that cannot be created; every other value, unknown ones
                // included, can.
                case SelfserviceRemotePointEnum.TIPOS:
                    return false;

                default:
                    return true;
            }
        }

        internal static SelfserviceRemotePointEnum[] GetCreatableTypes(SelfserviceBillingModelEnum billingModel, ServicePointType? pointType)
        {
            var creatableTypes = new System.Collections.Generic.List<SelfserviceRemotePointEnum>();

            // Enum.GetValues yields every defined value in ascending numeric order, so each passes
            // through IsCreatable and GetBillingModel; a defined value missing from those switches
            // is reported during this loop.
            foreach (SelfserviceRemotePointEnum currentType in System.Enum.GetValues(typeof(SelfserviceRemotePointEnum)))
            {
                // Example: billingModel PAYMENT with pointType null keeps ZVT, MDB and
                // ZVT_PRE_AUTHENTIFICATION; with pointType SCANNER none remain, because their only
                // allowed type is PAYMENT_TERMINAL.
                if (!IsCreatable(currentType) || GetBillingModel(currentType) != billingModel)
                {
                    continue;
                }

                // A null pointType skips the point-type filter, so only creatability and billing
                // model apply.
                if (pointType.HasValue && !IsPointTypeAllowed(currentType, pointType.Value))
                {
                    continue;
                }

                creatableTypes.Add(currentType);
            }

            return creatableTypes.ToArray();
        }
    }
}

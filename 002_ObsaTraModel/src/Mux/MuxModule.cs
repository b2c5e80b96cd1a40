/*
 * Static helpers that interpret raw module, place-number and version values: module 0 counts as
 * global, Int32.MinValue marks an inactive place number, and a major version of 48 or more enables
 * multi-session mode. The second half maps one advance-payment code from 0 to 3 onto two flags,
 * session mode and immediate payment, and GetMdbAdvancePayment builds that code back from the
 * flags.
 */
using System;
using System.Collections.Generic;

namespace ObsaTra.Model.Mux
{
    static class MuxModule
    {
        internal const short GlobalModuleNr = 0;

        internal const int DefaultPlaceNumberMax = 9;

        /// <summary>
        /// Checked only by equality in IsPlaceNumberActive, so any other value, including 0 or a
        /// negative number, counts as active.
        /// </summary>
        internal const int PlaceNumberInactive = Int32.MinValue;

        internal static bool IsGlobal(short moduleNr)
        {
            return moduleNr == GlobalModuleNr;
        }

        internal static bool IsEditableInModule(short moduleNr, short activeModuleNr)
        {
            return IsGlobal(moduleNr) || moduleNr == activeModuleNr;
        }

        internal static bool IsPlaceNumberActive(int placeNumberMax)
        {
            return placeNumberMax != PlaceNumberInactive;
        }

        internal static bool IsMultiSessionAvailable(int majorVersion)
        {
            return majorVersion >= 48;
        }

        internal static List<MDBBetriebsmodusEnum> GetAvailableMdbBetriebsmodi(int majorVersion)
        {
            var availableBetriebsmodi = new List<MDBBetriebsmodusEnum>() { MDBBetriebsmodusEnum.SINGLE_SESSION };

            if (IsMultiSessionAvailable(majorVersion))
            {
                availableBetriebsmodi.Add(MDBBetriebsmodusEnum.MULTI_SESSION);
            }

            return availableBetriebsmodi;
        }

        internal static bool IsMdbMultiSession(int mdbAdvancePayment, int majorVersion)
        {
            // The version gate comes first, so code 0 on a device with major version 47 still
            // reads as single session.
            if (!IsMultiSessionAvailable(majorVersion))
            {
                return false;
            }

            switch (mdbAdvancePayment)
            {
                case 0: //Multi Sitzung, Sofort gescanntes Produkt bezahlen
                case 1: //Multi Sitzung, Gesamtbetrag bezahlen
                    return true;

                case 2: //Single Sitzung, Sofort gescanntes Produkt bezahlen
                case 3: //Single Sitzung, Gesamtbetrag bezahlen
                    return false;

                default:
                    return false;
            }
        }

        internal static bool IsMdbPaymentSofort(int mdbAdvancePayment)
        {
            switch (mdbAdvancePayment)
            {
                case 0: //Multi Sitzung, Sofort gescanntes Produkt bezahlen
                case 2: //Single Sitzung, Sofort gescanntes Produkt bezahlen
                    return true;

                case 1: //Multi Sitzung, Gesamtbetrag bezahlen
                case 3: //Single Sitzung, Gesamtbetrag bezahlen
                    return false;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Inverse of the two checks above: multiSession picks the pair 0/1 or 2/3, and
        /// paymentSofort picks the lower code of that pair; e.g. (false, true) gives 2, which
        /// IsMdbPaymentSofort reads back as true.
        /// </summary>
        internal static int GetMdbAdvancePayment(bool multiSession, bool paymentSofort)
        {
            if (multiSession)
            {
                return paymentSofort ? 0 : 1;
            }
            return paymentSofort ? 2 : 3;
        }
    }
}

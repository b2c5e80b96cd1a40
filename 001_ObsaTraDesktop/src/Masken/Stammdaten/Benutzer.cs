/*
 * Holds the fixed permission catalogue for the desktop masks as static lists of Rechte objects,
 * each carrying only a RechtId. AlleRechte holds every id in one list. The other lists split its
 * ids into groups by number block, and the 1001 to 1011 block has no group list of its own. Every
 * list builds its own Rechte instances, so an id that appears both in AlleRechte and in a group
 * list is two separate objects, and lists can only be matched by RechtId, not by reference. The
 * class also forwards usage-time reports to SelrebexManager.
 */
using System.Collections.Generic;
using CommunityToolkit.Mvvm.Input;
using ObsaTra.Desktop.Steuerung;
using ObsaTra.Model.Data;

namespace ObsaTra.Desktop.Masken.Stammdaten
{
    class Benutzer
    {

        /// <summary>
        /// This is the master list: every id of the group lists below plus the 1001 to 1011 block.
        /// Ids skipped in the numbering, such as 1008, 2016, 2017, 2025 or 2033, are not part of
        /// the catalogue. The list is static and mutable, so an Add here changes it for every
        /// caller in the process.
        /// </summary>
        internal static List<Rechte> AlleRechte = new List<Rechte>()
        {
            //Anwendung
            new Rechte { RechtId = 1001 },         
            new Rechte { RechtId = 1002 }, 
            new Rechte { RechtId = 1003 }, 
            new Rechte { RechtId = 1004 }, 
            new Rechte { RechtId = 1005 }, 
            new Rechte { RechtId = 1006 }, 
            new Rechte { RechtId = 1007 }, 
            new Rechte { RechtId = 1009 }, 
            new Rechte { RechtId = 1010 }, 
            new Rechte { RechtId = 1011 }, 

            //Masken Profil
            new Rechte { RechtId = 2001 },         
            new Rechte { RechtId = 2002 }, 
            new Rechte { RechtId = 2003 }, 
            new Rechte { RechtId = 2004 }, 

            //Masken Stammdaten
            new Rechte { RechtId = 2010 }, 
            new Rechte { RechtId = 2011 }, 
            new Rechte { RechtId = 2012 }, 
            new Rechte { RechtId = 2013 }, 
            new Rechte { RechtId = 2014 }, 
            new Rechte { RechtId = 2015 }, 
            new Rechte { RechtId = 2018 }, 
            new Rechte { RechtId = 2019 }, 
            new Rechte { RechtId = 2020 }, 
            new Rechte { RechtId = 2021 }, 
            new Rechte { RechtId = 2022 }, 
            // maske 2023 Produktwahl und Tastenbelegung
            new Rechte { RechtId = 2024 }, 
            new Rechte { RechtId = 2026 }, 
            new Rechte { RechtId = 2027 }, 
            new Rechte { RechtId = 2028 }, 

            //Masken Statistik
            new Rechte { RechtId = 2031 }, 
            new Rechte { RechtId = 2032 }, 
            new Rechte { RechtId = 2034 }, 

            //Masken Einstellung
            new Rechte { RechtId = 2040 }, 
            new Rechte { RechtId = 2041 }, 
            new Rechte { RechtId = 2042 }, 
            new Rechte { RechtId = 2043 }, 
            new Rechte { RechtId = 2044 }, 
            new Rechte { RechtId = 2045 }, 

            //Masken Warenverwaltung
            new Rechte { RechtId = 2050 }, 

            //Masken Mitgliederverwaltung
            new Rechte { RechtId = 2060 },   
            
            //Warenwirtschaft
            new Rechte { RechtId = 3001 },         
            new Rechte { RechtId = 3002 }, 
            new Rechte { RechtId = 3003 }, 
            new Rechte { RechtId = 3004 }, 
            new Rechte { RechtId = 3005 }, 
            new Rechte { RechtId = 3006 }, 
            new Rechte { RechtId = 3007 }, 

        };

        /// <summary>
        /// Holds the four ids 2001 to 2004, the same values as the profile block of AlleRechte but
        /// as separate instances.
        /// </summary>
        internal static List<Rechte> ProfilRechte = new List<Rechte>()
        {            
            new Rechte { RechtId = 2001 }, 
            new Rechte { RechtId = 2002 }, 
            new Rechte { RechtId = 2003 }, 
            new Rechte { RechtId = 2004 }, 
        };

        /// <summary>
        /// Holds fifteen ids between 2010 and 2028, with the same gaps as the matching block of
        /// AlleRechte (2016, 2017 and 2025 are absent).
        /// </summary>
        internal static List<Rechte> StammdatenRechte = new List<Rechte>()
        {
            new Rechte { RechtId = 2010 }, 
            new Rechte { RechtId = 2011 }, 
            new Rechte { RechtId = 2012 }, 
            new Rechte { RechtId = 2013 }, 
            new Rechte { RechtId = 2014 }, 
            new Rechte { RechtId = 2015 }, 
            new Rechte { RechtId = 2018 }, 
            new Rechte { RechtId = 2019 }, 
            new Rechte { RechtId = 2020 }, 
            new Rechte { RechtId = 2021 }, 
            new Rechte { RechtId = 2022 }, 
            // maske 2023 Produktwahl und Tastenbelegung
            new Rechte { RechtId = 2024 }, 
            new Rechte { RechtId = 2026 }, 
            new Rechte { RechtId = 2027 }, 
            new Rechte { RechtId = 2028 },
        };

        /// <summary>
        /// Holds three ids; 2033 is absent here, as it is in AlleRechte.
        /// </summary>
        internal static List<Rechte> StatistikRechte = new List<Rechte>()
        {
            new Rechte { RechtId = 2031 }, 
            new Rechte { RechtId = 2032 }, 
            new Rechte { RechtId = 2034 }, 
        };

        /// <summary>
        /// Holds six consecutive ids, 2040 through 2045.
        /// </summary>
        internal static List<Rechte> EinstellungRechte = new List<Rechte>()
        {
            new Rechte { RechtId = 2040 }, 
            new Rechte { RechtId = 2041 }, 
            new Rechte { RechtId = 2042 }, 
            new Rechte { RechtId = 2043 }, 
            new Rechte { RechtId = 2044 }, 
            new Rechte { RechtId = 2045 }, 
        };
        /// <summary>
        /// Holds one id, as MitgliederRechte below does, so checking this group comes down to a
        /// single RechtId.
        /// </summary>
        internal static List<Rechte> WarenverwaltungRechte = new List<Rechte>()
        {
            new Rechte { RechtId = 2050 },
        };
        internal static List<Rechte> MitgliederRechte = new List<Rechte>()
        {
            new Rechte { RechtId = 2060 },
        };

        /// <summary>
        /// Holds seven consecutive ids, 3001 through 3007, matching the last block of AlleRechte.
        /// </summary>
        internal static List<Rechte> WarenwirtschaftRechte = new List<Rechte>()
        {
            new Rechte { RechtId = 3001 },         
            new Rechte { RechtId = 3002 }, 
            new Rechte { RechtId = 3003 }, 
            new Rechte { RechtId = 3004 }, 
            new Rechte { RechtId = 3005 }, 
            new Rechte { RechtId = 3006 }, 
            new Rechte { RechtId = 3007 }, 
        };

        /// <summary>
        /// Passes the minute count straight to SelrebexManager.NutzungPlusBen without checks, so
        /// zero or negative values reach it unchanged; every mask control below calls it with 1
        /// while loading its localized text.
        /// </summary>
        internal static void ReportNutzungPlusBen(int Minuten)
        {
            SelrebexManager.NutzungPlusBen(Minuten);
        }
    }
}

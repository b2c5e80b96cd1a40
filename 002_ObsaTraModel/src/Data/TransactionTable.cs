using System;

namespace ObsaTra.Model.Data
{
    /// <summary>
    /// A drink transaction record for billing. The comments above each property give the matching
    /// database column, and the column name can differ from the property name (for example
    /// UsedQuantity maps to UsedQuantitiy, and NutzerGruppIDUsed maps to GroupIDUsed).
    /// </summary>
    [Serializable()]
    public class TransactionTable : SmartProduct
    {
        #region Eigenschaften

        /// <summary>
        /// Primary-Key direkt lt. Datenbankdescription
        /// </summary>
        public int CreditID { get; set; }  // Primary
        /// <summary>
        /// Sekundary-Key direkt lt. Datenbankdescription
        /// </summary>
        public int ReferenceCreditID { get; set; }
        #region Portion des Waiters
        // { IG_TRANS_COL,     TEXT("CreditType")    },		// Guthabenart - Metadatenverweis auf Typ und Eigenschaft des Guthabens
        public int CreditType { get; set; }
        // { IG_TRANS_COL,     TEXT("CreatorModuleID") },		// Die Module ID des Systems, das das Guthaben erstellt hat
        public int CreatorModule { get; set; }
        // { IG_TRANS_COL,     TEXT("CreatorWaiterID") },		// DIe Knoten ID des Waiters, von dem aus das Guthaben erstellt wurde
        public int CreatorWaiter { get; set; }
        // { IG_TRANS_COL,     TEXT("CreatorWaiterGroupID") },	// Die Gruppe des Handbedieners, von dem aus das Guthaben erstellt wurde
        public int CreatorGroupID { get; set; }
        // { IG_TRANS_COL,     TEXT("Tabel")         },		// Tisch
        public int Table { get; set; }
        // { IG_TRANS_COL,     TEXT("Place")         },		// Mitgegebene Plätze
        public int Place { get; set; }
        // { IG_TRANS_COL,     TEXT("SessionCode")   },		// SessionCode, mit dem das Credit erstellt worden ist
        public int SessionCode { get; set; }
        // { IG_TRANS_COL,     TEXT("AddState")      },		// UI-Unterscheidung
        public int AddState { get; set; }
        // { IG_TRANS_COL,     TEXT("CreditQuantity") },		// CreditWert
        public int CreditQuantity { get; set; }
        // { IG_TRANS_COL,     TEXT("CashPLU")       },		// Artikelrelevant - Metadatenverweis auf Cash-PLU-Daten
        public int CashPLU { get; set; }
        // { IG_TRANS_COL,     TEXT("ProductID")     },		// Getränkerelevant - Nummer des Getränkes
        public int ProductID { get; set; }
        // { IG_TRANS_COL,     TEXT("ProductName")   },		// DB- Name des Getränkes
        public string ProductName { get; set; }
        // { IG_TRANS_COL,     TEXT("ProductType")   },		// Getränketyp
        public int ProductType { get; set; }
        // { IG_TRANS_COL,     TEXT("TimeCreated")   },		// Erstellzeit
        public int TimeCreated { get; set; }
        // { IG_TRANS_COL,     TEXT("TimeStarted")   },		// Startzeit
        public int TimeStarted { get; set; }
        // { IG_TRANS_COL,     TEXT("TimeStopped")   },		// Stoppzeit
        public int TimeStopped { get; set; }
        // { IG_TRANS_COL,     TEXT("AmountPerPortion")  },	// Volumen/Portion in [ml]
        public int AmountPerPortion { get; set; }
        // { IG_TRANS_COL,     TEXT("UsedAmount")    },		// Verbrauchte Menge
        public int UsedAmount { get; set; }
        // { IG_TRANS_COL,     TEXT("UsedQuantity")  },			// Anzahl verwendeter Portionen
        public int UsedQuantitiy { get; set; }
        #endregion Portion des Waiters

        #region Artikel
        // { IG_TRANS_COL,     TEXT("ArticleID")     },		// Artikel, der dem Guthaben bzw. der Sitzung zugrunde liegt
        public int ArticleID { get; set; }
        // { IG_TRANS_COL,     TEXT("ArticleName")   },		// DBName
        public string ArticleName { get; set; }
        // { IG_TRANS_COL,     TEXT("State")         },		// UI-Zustand
        public int State { get; set; }
        #endregion Artikel

        #region Getränkegruppe
        // { IG_TRANS_COL,     TEXT("BeverageGroupID") },	// Die Getränkegruppe des Produkts
        public int BeverageGroupID { get; set; }
        // { IG_TRANS_COL,     TEXT("BeverageGroupName") },	// DBSname
        public string BeverageGroupName { get; set; }
        // { IG_TRANS_COL,     TEXT("ProductGroupID") }, 	// Die Produktgruppe des Produkts
        public int ProductGroupID { get; set; }
        // { IG_TRANS_COL,     TEXT("ProductGroupName") },	// DBSname
        public string ProductGroupName { get; set; }
        #endregion Getränkegruppe

        #region Schlüssel
        // { IG_TRANS_COL,     TEXT("KeyUsed")       },		// Slot des Getränkeschlüssels
        public int KeyUsed { get; set; }
        // { IG_TRANS_COL,     TEXT("KeyAmount")     },		// Portion des Schlüssels
        public int KeyAmount { get; set; }
        #endregion Schlüssel

        #region Preis
        // { IG_TRANS_COL,     TEXT("Price")         },		// Preis
        public int Price { get; set; }
        #endregion Preis

        #region Benutzergruppe
        // { IG_TRANS_COL,     TEXT("WaiterUsed")    },		// Waiter- ID
        public int WaiterUsed { get; set; }
        // { IG_TRANS_COL,     TEXT("WaiterTypeUsed") }, 	// Waiter- Typ
        public int WaiterTypeUsed { get; set; }
        // { IG_TRANS_COL,     TEXT("NutzerGruppIDUsed") }, 	// Verwendete Gruppen- ID
        public int GroupIDUsed { get; set; }
        // { IG_TRANS_COL,     TEXT("BenutzerTeamIDUsed") }, // Nutzer Team ID
        public int TeamIDUsed { get; set; }
        #endregion Benutzergruppe

        #region Abrechnung
        // { IG_TRANS_COL,     TEXT("BillingState")  },		// Abrechnungsstatus OPTIONAL
        public int BillingState { get; set; }
        // { IG_TRANS_COL,     TEXT("BillingModule") },		// Abrechnungsmodul OPTIONAL
        public int BillingModule { get; set; }
        // { IG_TRANS_COL,     TEXT("BillingUser")   },		// Abrechnender Benutzer OPTIONAL
        public int BillingUser { get; set; }
        // { IG_TRANS_COL,     TEXT("BillingTime")   },		// Abrechnung Zeit
        public int BillingTime { get; set; }
        // { IG_TRANS_COL,     TEXT("CashState")     },		// OPTIONAL - Verkaufsbereitschaft
        public int CashState { get; set; }
        // { IG_TRANS_COL,     TEXT("BillingDay")    },		// OPTIONAL
        public int BillingDay { get; set; }
        // { IG_TRANS_COL,     TEXT("ShiftID")       },		// OPTIONAL
        public int ShiftId { get; set; }
        #endregion Abrechnung

        /// <summary>
        /// Zustandsvariable für den Arbeitsmodus.
        /// </summary>
        public int WorkingMode { get; set; }
        #endregion Eigenschaften

        #region Konstruktor

        /// <summary>
        /// Der public parameterlose Konstruktor darf nicht verwendet werden. Nur für json
        /// </summary>
        public TransactionTable():base()
        {
        }
        #endregion Konstruktor

        #region Methoden

        /// <summary>
        /// TimeCreated is the only identifier in the description, so two transactions created at
        /// the same time read the same.
        /// </summary>
        internal override string GetTechnicalDescription()
        {
            return "TransactionTable " + TimeCreated.ToString();
        }
        #endregion Methoden
    }
}

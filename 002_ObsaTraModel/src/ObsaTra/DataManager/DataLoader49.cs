/*
 * Version 49 loader whose Update brings the global and module databases to this schema. For each
 * table and column it calls DBUpdate.EnsureColumn with the ALTER TABLE statement that adds that
 * column. Global settings, billing settings and drink articles use DbScope.Global, while tap
 * pools, container scale pools, modules and keys use DbScope.Module. One leftover column is only
 * reported, and the global configuration is vacuumed last.
 */
using ObsaTra.Model;

namespace ObsaTra.DataManager
{
    public class DataLoader49 : DataLoader48
    {

        public DataLoader49() : base()
        {
            SetDbVersion("49.0.0");
        }

        public override void Update()
        {
            // A single DBUpdate instance serves every check and column change below.
            DBUpdate dBUpdate = new DBUpdate();

            // Columns declared NOT NULL carry a DEFAULT so that rows already in the table get a
            // value when the column is added.
            dBUpdate.EnsureColumn(DbScope.Global, "GlobalSettings", "selfserviceToCash",
                "ALTER TABLE GlobalSettings ADD COLUMN selfserviceToCash BOOL NOT NULL DEFAULT FALSE");
            dBUpdate.EnsureColumn(DbScope.Global, "GlobalSettings", "cloudSynchronisation",
                "ALTER TABLE GlobalSettings ADD COLUMN cloudSynchronisation INT NOT NULL DEFAULT 0");

            // Existing billing rows therefore receive shiftTransitionMinutes 3 and
            // automaticBillingGroup 1000.
            dBUpdate.EnsureColumn(DbScope.Global, "BillingSettings", "shiftTransitionMinutes",
                "ALTER TABLE BillingSettings ADD COLUMN shiftTransitionMinutes INTEGER NOT NULL DEFAULT 3");
            dBUpdate.EnsureColumn(DbScope.Global, "BillingSettings", "automaticBillingGroup",
                "ALTER TABLE BillingSettings ADD COLUMN automaticBillingGroup INTEGER NOT NULL DEFAULT 1000");

            dBUpdate.EnsureColumn(DbScope.Global, "GlobalSettings", "cashShowWarnings",
                "ALTER TABLE GlobalSettings ADD COLUMN cashShowWarnings BOOL NOT NULL DEFAULT 1");

            // The column is not dropped; if it exists, Update only raises an INFO notification
            // asking for its removal.
            if (dBUpdate.ColumnExists(DbScope.Global, "GlobalSettings", "unusedCreditsUserId"))
            {
                LogWriter.Instance.LogUserNotification(MessageType.INFO, "Die Spalte unusedCreditsUserId in der Tabelle GlobalSettings sollte entfernt werden");
            }

            // Existing tap pools start with outputPercentage 100.
            dBUpdate.EnsureColumn(DbScope.Module, "TapPools", "outputPercentage",
                "ALTER TABLE TapPools ADD COLUMN outputPercentage INTEGER NOT NULL DEFAULT 100");

            // autoUpdate, pwaUrl and globalArticleId are not NOT NULL. pwaUrl also has no default,
            // so existing module rows hold null there.
            dBUpdate.EnsureColumn(DbScope.Module, "Module", "autoUpdate",
                "ALTER TABLE Module ADD COLUMN autoUpdate INTEGER DEFAULT 0");
            dBUpdate.EnsureColumn(DbScope.Module, "Module", "pwaUrl",
                "ALTER TABLE Module ADD COLUMN pwaUrl STRING");
            // DrinkArticles is in the global scope even though it sits among module-scope calls,
            // and existing articles get globalArticleId -1.
            dBUpdate.EnsureColumn(DbScope.Global, "DrinkArticles", "globalArticleId",
                "ALTER TABLE DrinkArticles ADD COLUMN globalArticleId INTEGER DEFAULT -1");


            // ContainerScalePools and TapPools get the same six columns but not the same defaults.
            // minusCreditDeleteMinutes is 60 here and 30 for tap pools, and useGlobalSettings is 0
            // here and 1 for tap pools, so keep each table's own value when editing.
            dBUpdate.EnsureColumn(DbScope.Module, "ContainerScalePools", "minusCreditDeleteMinutes",
                "ALTER TABLE ContainerScalePools ADD COLUMN minusCreditDeleteMinutes INTEGER DEFAULT 60");
            dBUpdate.EnsureColumn(DbScope.Module, "ContainerScalePools", "poolSettleMinutes",
                "ALTER TABLE ContainerScalePools ADD COLUMN poolSettleMinutes INTEGER NOT NULL DEFAULT 0");
            dBUpdate.EnsureColumn(DbScope.Module, "ContainerScalePools", "poolDebitConversionMinutes",
                "ALTER TABLE ContainerScalePools ADD COLUMN poolDebitConversionMinutes INTEGER NOT NULL DEFAULT 3");
            dBUpdate.EnsureColumn(DbScope.Module, "ContainerScalePools", "useGlobalSettings",
                "ALTER TABLE ContainerScalePools ADD COLUMN useGlobalSettings BOOL NOT NULL DEFAULT 0");
            dBUpdate.EnsureColumn(DbScope.Module, "ContainerScalePools", "staffAllowed",
                "ALTER TABLE ContainerScalePools ADD COLUMN staffAllowed BOOL NOT NULL DEFAULT 0");
            dBUpdate.EnsureColumn(DbScope.Module, "ContainerScalePools", "breakfastAllowed",
                "ALTER TABLE ContainerScalePools ADD COLUMN breakfastAllowed BOOL NOT NULL DEFAULT 0");

            dBUpdate.EnsureColumn(DbScope.Module, "TapPools", "minusCreditDeleteMinutes",
                   "ALTER TABLE TapPools ADD COLUMN minusCreditDeleteMinutes INTEGER DEFAULT 30");
            dBUpdate.EnsureColumn(DbScope.Module, "TapPools", "poolSettleMinutes",
                "ALTER TABLE TapPools ADD COLUMN poolSettleMinutes INTEGER NOT NULL DEFAULT 0");
            dBUpdate.EnsureColumn(DbScope.Module, "TapPools", "poolDebitConversionMinutes",
                "ALTER TABLE TapPools ADD COLUMN poolDebitConversionMinutes INTEGER NOT NULL DEFAULT 3");
            dBUpdate.EnsureColumn(DbScope.Module, "TapPools", "useGlobalSettings",
                "ALTER TABLE TapPools ADD COLUMN useGlobalSettings BOOL NOT NULL DEFAULT 1");
            dBUpdate.EnsureColumn(DbScope.Module, "TapPools", "staffAllowed",
                "ALTER TABLE TapPools ADD COLUMN staffAllowed BOOL NOT NULL DEFAULT 0");
            dBUpdate.EnsureColumn(DbScope.Module, "TapPools", "breakfastAllowed",
                "ALTER TABLE TapPools ADD COLUMN breakfastAllowed BOOL NOT NULL DEFAULT 0");

            // Existing keys get debitPermPauseMs 1500.
            dBUpdate.EnsureColumn(DbScope.Module, "Keys", "debitPermPauseMs",
                "ALTER TABLE Keys ADD COLUMN debitPermPauseMs INTEGER not null default 1500");

            // Runs last, after every column change above has been passed to DBUpdate.
            dBUpdate.VacuumConfigGlobal();
        }
    }
}

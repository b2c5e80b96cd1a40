/*
 * Maps one row of the module configuration table to a Module object, and writes a Module back as
 * an UPDATE, by overriding the two hooks inherited from ModuleFactory_51. NewSmartProduct is
 * handed a reader on the current row. It copies each column through the typed Get*FieldValue
 * helpers, patches a null layout, and then passes the finished object to SetModuleBonPrint.
 * UpdateData goes the other way: it opens a command on the per-module configuration connection,
 * registers one parameter per persisted property with SqlCommandGenerator, and runs the generated
 * update. The columns read and the parameters written form the same set, so a property added on
 * one side must be added on the other.
 */
using System.Data.SQLite;
using System.Data.Common;
using ObsaTra.Model.Data;

namespace ObsaTra.Model.DataFactory
{
    /// <summary>
    /// Replaces only the row mapping and the update of its base class; everything else is inherited
    /// unchanged.
    /// </summary>
    public class ModuleFactory_52 : ModuleFactory_51
    {
        /// <summary>
        /// Adds no setup of its own; all initialisation happens in the base constructor.
        /// </summary>
        public ModuleFactory_52()
            : base()
        {
        }

        /// <summary>
        /// Builds a Module from the current reader row. moduleNr goes both to the constructor and
        /// to the ModuleNr property, so the object carries the caller's number whatever the row
        /// contains.
        /// </summary>
        protected override SmartProduct NewSmartProduct(short moduleNr, SQLiteDataReader sQLiteDataReader)
        {
            // The object initializer assigns every property after the constructor has run and
            // before the checks below. BeepEnabled is not taken from the row at all and is always
            // false for this mapping.
            var smartProduct = new Module(moduleNr)
            {
                ModuleNr = moduleNr,
                Name = GetStringFieldValue(sQLiteDataReader, "NAME"),
                Language = GetStringFieldValue(sQLiteDataReader, "LANGUAGE"),
                Timezone = GetStringFieldValue(sQLiteDataReader, "TIMEZONE"),
                ConfirmationWindowTimeoutSeconds = GetInt32FieldValue(sQLiteDataReader, "CONFIRMATIONWINDOWTIMEOUTSECONDS"),
                ScreenSaverTimeoutMinutes = GetInt32FieldValue(sQLiteDataReader, "SCREENSAVERTIMEOUTMINUTES"),
                WorkingMode = (WorkingModeEnum)GetInt32FieldValue(sQLiteDataReader, "WORKINGMODE"),
                CreditMode = GetInt32FieldValue(sQLiteDataReader, "CREDITMODE"),
                PreDraw = GetBooleanFieldValue(sQLiteDataReader, "PREDRAW"),
                CanTermination = GetBooleanFieldValue(sQLiteDataReader, "CANTERMINATION"),
                PostingExternalKeysDisabled = GetBooleanFieldValue(sQLiteDataReader, "POSTINGEXTERNALKEYSDISABLED"),
                MdbAdvancePayment = GetInt32FieldValue(sQLiteDataReader, "MDBADVANCEPAYMENT"),
                RemoteLicenseKey = GetStringFieldValue(sQLiteDataReader, "REMOTELICENSEKEY"),
                SelfServiceTimeoutSeconds = GetInt32FieldValue(sQLiteDataReader, "SELFSERVICETIMEOUTSECONDS"),
                SelfServiceConfirmationTimeoutSeconds = GetInt32FieldValue(sQLiteDataReader, "SELFSERVICECONFIRMATIONTIMEOUTSECONDS"),
                SelfServiceLoginTimeoutSeconds = GetInt32FieldValue(sQLiteDataReader, "SELFSERVICELOGINTIMEOUTSECONDS"),
                SelfServiceLogoutTimeoutSeconds = GetInt32FieldValue(sQLiteDataReader, "SELFSERVICELOGOUTTIMEOUTSECONDS"),
                CanNodeEnablesCleaner = GetBooleanFieldValue(sQLiteDataReader, "CANNODEENABLESCLEANER"),
                PourButtonMode = GetInt32FieldValue(sQLiteDataReader, "POURBUTTONMODE"),
                TapStartMode = GetInt32FieldValue(sQLiteDataReader, "TAPSTARTMODE"),
                IlluminationHighPercent = GetInt32FieldValue(sQLiteDataReader, "ILLUMINATIONHIGHPERCENT"),
                IlluminationLowPercent = GetInt32FieldValue(sQLiteDataReader, "ILLUMINATIONLOWPERCENT"),
                IlluminationPowersavePercent = GetInt32FieldValue(sQLiteDataReader, "ILLUMINATIONPOWERSAVEPERCENT"),
                EmptyMessageTimeoutSeconds = GetInt32FieldValue(sQLiteDataReader, "EMPTYMESSAGETIMEOUTSECONDS"),
                EmptyMessageDisplays = GetInt32FieldValue(sQLiteDataReader, "EMPTYMESSAGEDISPLAYS"),
                EmptyMessageRepeatIntervalSeconds = GetInt32FieldValue(sQLiteDataReader, "EMPTYMESSAGEREPEATINTERVALSECONDS"),
                TableObligatory = GetBooleanFieldValue(sQLiteDataReader, "TABLEOBLIGATORY"),
                PlaceNumberMax = GetInt32FieldValue(sQLiteDataReader, "PLACENUMBERMAX"),
                TableClearingSeconds = GetInt32FieldValue(sQLiteDataReader, "TABLECLEARINGSECONDS"),
                TableReleaseMinutes = GetInt32FieldValue(sQLiteDataReader, "TABLERELEASEMINUTES"),
                TableOffset = GetInt32FieldValue(sQLiteDataReader, "TABLEOFFSET"),
                _ModuleBonPrintFlags = GetInt32FieldValue(sQLiteDataReader, "BONPRINTFLAGS"),
                AutoUpdate = GetInt32FieldValue(sQLiteDataReader, "AUTOUPDATE"),
                PwaUrl = GetStringFieldValue(sQLiteDataReader, "PWAURL"),
                HwPlattform = GetInt32FieldValue(sQLiteDataReader, "HWPLATTFORM"),
                MainViewLayout = GetStringFieldValue(sQLiteDataReader, "MAINVIEWLAYOUT"),
                BeepEnabled = false
            };
            // If GetStringFieldValue yields null for MAINVIEWLAYOUT, the layout becomes an empty
            // string, so callers can use it without a null check. Other strings such as Name or
            // Language are left exactly as read.
            if (smartProduct.MainViewLayout == null)
                smartProduct.MainViewLayout = "";
            // SetModuleBonPrint receives the fully populated object, including
            // _ModuleBonPrintFlags. Calling it before the initializer finished would hand it a
            // flag field that still holds its default.
            SetModuleBonPrint(smartProduct);
            return smartProduct;
        }

        /// <summary>
        /// Writes every persisted Module property into the Module table of the module's own
        /// configuration database. The connection is chosen by smartProduct.ModuleNr, and the
        /// method returns the count reported by ExecuteNonQuery.
        /// </summary>
        internal override int UpdateData(SmartProduct smartProduct, DBKey dbKey)
        {
            // Holds -1 until the command runs. If GetUpdateCommand or ExecuteNonQuery throws, the
            // exception leaves the method and no count is returned.
            int recordsAffected = -1;
            // Direct cast: a SmartProduct of any other type throws InvalidCastException here,
            // before any connection is requested.
            Module module = (Module)smartProduct;
            // Only the command is disposed by this using block; the connection object returned by
            // GetConnection is not disposed here.
            using (var cmd = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                // All parameters are registered on the generator first, and the update command is
                // requested only after the last one, so every added column takes part in the
                // statement.
                var sqlCommandGenerator = new SqlCommandGenerator(cmd, "Module");
                // Name is the only parameter registered with two name arguments; every other call
                // passes a single name, and this form should be kept when editing.
                sqlCommandGenerator.AddParameterString("name", "name", module.Name);
                sqlCommandGenerator.AddParameterString("language", module.Language);
                sqlCommandGenerator.AddParameterString("timezone", module.Timezone);
                sqlCommandGenerator.AddParameterInt32("confirmationWindowTimeoutSeconds", module.ConfirmationWindowTimeoutSeconds);
                sqlCommandGenerator.AddParameterInt32("screenSaverTimeoutMinutes", module.ScreenSaverTimeoutMinutes);
                // The enum is stored as its underlying int, matching the cast from WORKINGMODE on
                // read, so a stored number round-trips unchanged even if no named member matches
                // it.
                sqlCommandGenerator.AddParameterInt32("workingMode", (int)module.WorkingMode);
                sqlCommandGenerator.AddParameterInt32("creditMode", module.CreditMode);
                sqlCommandGenerator.AddParameterBoolean("preDraw", module.PreDraw);
                sqlCommandGenerator.AddParameterBoolean("canTermination", module.CanTermination);
                sqlCommandGenerator.AddParameterBoolean("postingExternalKeysDisabled", module.PostingExternalKeysDisabled);
                sqlCommandGenerator.AddParameterInt32("mdbAdvancePayment", module.MdbAdvancePayment);
                sqlCommandGenerator.AddParameterString("remoteLicenseKey", module.RemoteLicenseKey);
                sqlCommandGenerator.AddParameterInt32("selfServiceTimeoutSeconds", module.SelfServiceTimeoutSeconds);
                sqlCommandGenerator.AddParameterInt32("selfServiceConfirmationTimeoutSeconds", module.SelfServiceConfirmationTimeoutSeconds);
                sqlCommandGenerator.AddParameterInt32("selfServiceLoginTimeoutSeconds", module.SelfServiceLoginTimeoutSeconds);
                sqlCommandGenerator.AddParameterInt32("selfServiceLogoutTimeoutSeconds", module.SelfServiceLogoutTimeoutSeconds);
                sqlCommandGenerator.AddParameterBoolean("canNodeEnablesCleaner", module.CanNodeEnablesCleaner);
                sqlCommandGenerator.AddParameterInt32("pourButtonMode", module.PourButtonMode);
                sqlCommandGenerator.AddParameterInt32("tapStartMode", module.TapStartMode);
                sqlCommandGenerator.AddParameterInt32("illuminationHighPercent", module.IlluminationHighPercent);
                sqlCommandGenerator.AddParameterInt32("illuminationLowPercent", module.IlluminationLowPercent);
                sqlCommandGenerator.AddParameterInt32("illuminationPowersavePercent", module.IlluminationPowersavePercent);
                sqlCommandGenerator.AddParameterInt32("emptyMessageTimeoutSeconds", module.EmptyMessageTimeoutSeconds);
                sqlCommandGenerator.AddParameterInt32("emptyMessageDisplays", module.EmptyMessageDisplays);
                sqlCommandGenerator.AddParameterInt32("emptyMessageRepeatIntervalSeconds", module.EmptyMessageRepeatIntervalSeconds);
                sqlCommandGenerator.AddParameterBoolean("tableObligatory", module.TableObligatory);
                sqlCommandGenerator.AddParameterInt32("placeNumberMax", module.PlaceNumberMax);
                sqlCommandGenerator.AddParameterInt32("tableClearingSeconds", module.TableClearingSeconds);
                sqlCommandGenerator.AddParameterInt32("tableReleaseMinutes", module.TableReleaseMinutes);
                sqlCommandGenerator.AddParameterInt32("tableOffset", module.TableOffset);
                // The raw _ModuleBonPrintFlags integer is stored, the same value NewSmartProduct
                // reads back from BONPRINTFLAGS before calling SetModuleBonPrint.
                sqlCommandGenerator.AddParameterInt32("bonPrintFlags", module._ModuleBonPrintFlags);
                sqlCommandGenerator.AddParameterInt32("autoUpdate", module.AutoUpdate);
                sqlCommandGenerator.AddParameterString("pwaUrl", module.PwaUrl);
                sqlCommandGenerator.AddParameterInt32("hwPlattform", module.HwPlattform);
                // A null MainViewLayout is not replaced on the way out; only NewSmartProduct turns
                // null into an empty string.
                sqlCommandGenerator.AddParameterString("mainViewLayout", module.MainViewLayout);
                // The generated command is built and executed in one step, so it shares the
                // lifetime of cmd inside the using block.
                recordsAffected = sqlCommandGenerator.GetUpdateCommand().ExecuteNonQuery();
            }
            return recordsAffected;
        }
    }
}

/*
 * Reads and writes the Module row for a column set that differs from ModuleFactory_52's:
 * BEEPENABLED is now read and written, while AUTOUPDATE and PWAURL are neither read nor written.
 * NewSmartProduct repeats the full row mapping instead of calling the base, fills the two dropped
 * properties with fixed values, normalises a null layout, and then hands the populated object to
 * SetModuleBonPrint. UpdateData replaces a null Name on the caller's object before building the
 * UPDATE through SqlCommandGenerator on the per-module configuration connection. ModuleFactory_65
 * calls base.NewSmartProduct, so changes to the read path here reach that class too.
 */
using System;
using System.Data.SQLite;
using System.Data.Common;
using ObsaTra.Model.Data;

namespace ObsaTra.Model.DataFactory
{
    /// <summary>
    /// Overrides both hooks completely; neither method calls into ModuleFactory_52, so that class's
    /// handling of AutoUpdate, PwaUrl and BeepEnabled does not apply here.
    /// </summary>
    public class ModuleFactory_63 : ModuleFactory_52
    {
        public ModuleFactory_63()
            : base()
        {
        }

        /// <summary>
        /// Builds the Module for the current reader row. ModuleFactory_65 calls this method, casts
        /// the result to Module and sets one more property, so the object returned here has to stay
        /// a Module.
        /// </summary>
        protected override SmartProduct NewSmartProduct(short moduleNr, SQLiteDataReader sQLiteDataReader)
        {
            // No AUTOUPDATE or PWAURL column is read: AutoUpdate gets Int32.MinValue and PwaUrl an
            // empty string. BeepEnabled is read from BEEPENABLED instead of being forced to false
            // as in the base mapping.
            Module temp = new Module(moduleNr)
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
                AutoUpdate = Int32.MinValue,
                PwaUrl = string.Empty,
                HwPlattform = GetInt32FieldValue(sQLiteDataReader, "HWPLATTFORM"),
                MainViewLayout = GetStringFieldValue(sQLiteDataReader, "MAINVIEWLAYOUT"),
                BeepEnabled = GetBooleanFieldValue(sQLiteDataReader, "BEEPENABLED")
            };
            // If GetStringFieldValue yields null for MAINVIEWLAYOUT, the layout becomes an empty
            // string. Name and the other strings are returned as read, and only UpdateData touches
            // a null Name.
            if (temp.MainViewLayout == null)
                temp.MainViewLayout = "";
            // Runs only after the initializer has filled _ModuleBonPrintFlags, so
            // SetModuleBonPrint sees the flag value from the row.
            SetModuleBonPrint(temp);
            return temp;
        }

        /// <summary>
        /// Updates the Module row with the column set read above. No autoUpdate or pwaUrl parameter
        /// is added, so the Int32.MinValue and empty-string values set when reading are never
        /// written back.
        /// </summary>
        internal override int UpdateData(SmartProduct smartProduct, DBKey dbKey)
        {
            // Stays -1 only until ExecuteNonQuery assigns its count; an exception from the command
            // leaves the method without a return value.
            int recordsAffected = -1;
            // A non-Module argument throws InvalidCastException here, before any connection is
            // opened.
            Module module = (Module)smartProduct;
            // A null Name becomes an empty string on the passed object itself, so the caller sees
            // the change after the call. Language, RemoteLicenseKey and the other strings are
            // passed through unchanged.
            if (module.Name == null)
                module.Name = "";
            // The connection is picked by DbId.CONFIG_MODULE and the module's own number. The
            // using block disposes only the command.
            using (var cmd = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                var sqlCommandGenerator = new SqlCommandGenerator(cmd, "Module");
                // Name keeps the two-name form used in every UpdateData of this chain; all other
                // parameters pass one name.
                sqlCommandGenerator.AddParameterString("name", "name", module.Name);
                sqlCommandGenerator.AddParameterString("language", module.Language);
                sqlCommandGenerator.AddParameterString("timezone", module.Timezone);
                sqlCommandGenerator.AddParameterInt32("confirmationWindowTimeoutSeconds", module.ConfirmationWindowTimeoutSeconds);
                sqlCommandGenerator.AddParameterInt32("screenSaverTimeoutMinutes", module.ScreenSaverTimeoutMinutes);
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
                sqlCommandGenerator.AddParameterInt32("bonPrintFlags", module._ModuleBonPrintFlags);
                sqlCommandGenerator.AddParameterInt32("hwPlattform", module.HwPlattform);
                sqlCommandGenerator.AddParameterString("mainViewLayout", module.MainViewLayout);
                // beepEnabled is written with the same name family that NewSmartProduct reads as
                // BEEPENABLED, so the flag round-trips.
                sqlCommandGenerator.AddParameterBoolean("beepEnabled", module.BeepEnabled);
                // The statement is taken from the generator only after every parameter has been
                // added, so later additions must come before this line.
                recordsAffected = sqlCommandGenerator.GetUpdateCommand().ExecuteNonQuery();
            }
            return recordsAffected;
        }
    }
}

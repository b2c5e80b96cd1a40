/*
 * Maps the Module row for a column set that adds POOLCLEANINGDEFAULTENABLED and DISPLAYMODE and
 * drops the four self-service timeout columns. NewSmartProduct does not call ModuleFactory_65; it
 * repeats the full mapping in one initializer. As a result, the parent's doubled screen-off
 * default is not applied, and SCREENOFFTIMEOUTMINUTES is read with the plain two-argument helper.
 * UpdateData likewise builds its own complete parameter list. The read list and the write list
 * cover the same columns, apart from AutoUpdate and PwaUrl, which are filled with fixed values on
 * read and never written.
 */
using System;
using ObsaTra.Model.Data;
using System.Data.SQLite;

namespace ObsaTra.Model.DataFactory
{
    /// <summary>
    /// Overrides both hooks without calling the base versions, so nothing from ModuleFactory_65 or
    /// ModuleFactory_63 runs on either path.
    /// </summary>
    public class ModuleFactory_66 : ModuleFactory_65
    {
        public ModuleFactory_66()
            : base()
        {
        }

        /// <summary>
        /// Builds the Module for the current reader row in a single initializer, then normalises
        /// the layout and sets the receipt print state.
        /// </summary>
        protected override SmartProduct NewSmartProduct(short moduleNr, SQLiteDataReader sQLiteDataReader)
        {
            // SelfServiceTimeoutSeconds, SelfServiceConfirmationTimeoutSeconds,
            // SelfServiceLoginTimeoutSeconds and SelfServiceLogoutTimeoutSeconds are not assigned,
            // so they keep whatever the Module constructor gives them. AutoUpdate and PwaUrl again
            // receive Int32.MinValue and an empty string instead of columns.
            // ScreenOffTimeoutMinutes comes straight from its column with no derived default.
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
                BeepEnabled = GetBooleanFieldValue(sQLiteDataReader, "BEEPENABLED"),
                ScreenOffTimeoutMinutes = GetInt32FieldValue(sQLiteDataReader, "SCREENOFFTIMEOUTMINUTES"),
                PoolCleaningDefaultEnabled = GetBooleanFieldValue(sQLiteDataReader, "POOLCLEANINGDEFAULTENABLED"),
                DisplayMode = GetStringFieldValue(sQLiteDataReader, "DISPLAYMODE")
            };
            // Only MainViewLayout is normalised; a null DisplayMode or Name is returned as read.
            if (temp.MainViewLayout == null)
                temp.MainViewLayout = "";
            // Called after the initializer, so the flag read from BONPRINTFLAGS is already on the
            // object that SetModuleBonPrint receives.
            SetModuleBonPrint(temp);
            return temp;
        }

        /// <summary>
        /// Writes the Module row with this class's column set and returns the ExecuteNonQuery
        /// count. The self-service timeouts, autoUpdate and pwaUrl are not part of the statement.
        /// </summary>
        internal override int UpdateData(SmartProduct smartProduct, DBKey dbKey)
        {
            // Stays -1 only until ExecuteNonQuery assigns its count; an exception leaves the
            // method without a return value.
            int recordsAffected = -1;
            // Any SmartProduct that is not a Module throws InvalidCastException here, before the
            // connection is requested.
            Module module = (Module)smartProduct;
            // A null Name becomes an empty string on the caller's object; no other string is
            // replaced before binding.
            if (module.Name == null)
                module.Name = "";
            // The per-module configuration connection is selected by ModuleNr; only the command is
            // disposed by the using block.
            using (var cmd = new SQLiteCommand(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr)))
            {
                var sqlCommandGenerator = new SqlCommandGenerator(cmd, "Module");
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
                // The self-service timeout parameters are absent from this list, so the values the
                // object holds for those properties are not written by this factory.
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
                sqlCommandGenerator.AddParameterBoolean("beepEnabled", module.BeepEnabled);
                // Written exactly as read, because this class reads SCREENOFFTIMEOUTMINUTES
                // without the doubled default used in ModuleFactory_65.
                sqlCommandGenerator.AddParameterInt32("screenOffTimeoutMinutes", module.ScreenOffTimeoutMinutes);
                sqlCommandGenerator.AddParameterBoolean("poolCleaningDefaultEnabled", module.PoolCleaningDefaultEnabled);
                // DisplayMode is bound even when null; unlike Name, it is not replaced by an empty
                // string beforehand.
                sqlCommandGenerator.AddParameterString("displayMode", module.DisplayMode);
                // The update command is requested only after all parameters are registered, so a
                // new column must be added above this line.
                recordsAffected = sqlCommandGenerator.GetUpdateCommand().ExecuteNonQuery();
            }
            return recordsAffected;
        }
    }
}

/*
 * Extends the ModuleFactory_63 mapping with one column, SCREENOFFTIMEOUTMINUTES, and writes it
 * back on update. Reading reuses the parent's complete row mapping and then sets only the new
 * property. UpdateData repeats the parent's parameter list in full and appends
 * screenOffTimeoutMinutes. Because the read path depends on the parent, any change to
 * ModuleFactory_63.NewSmartProduct also changes what this class produces.
 */
using ObsaTra.Model.Data;
using System.Data.Common;
using System.Data.SQLite;

namespace ObsaTra.Model.DataFactory
{
    public class ModuleFactory_65 : ModuleFactory_63
    {
        public ModuleFactory_65()
            : base()
        {
        }

        /// <summary>
        /// Delegates every column it shares with ModuleFactory_63 to that method, then fills the
        /// screen-off timeout. The cast succeeds because the parent builds its result with new
        /// Module.
        /// </summary>
        protected override SmartProduct NewSmartProduct(short moduleNr, SQLiteDataReader sQLiteDataReader)
        {
            var smartProduct = (Module)base.NewSmartProduct(moduleNr, sQLiteDataReader);
            // The three-argument GetInt32FieldValue is given twice the screen saver timeout
            // already read by the base. For example, ScreenSaverTimeoutMinutes 5 gives 10 as that
            // value. This line must follow the base call, because before it
            // ScreenSaverTimeoutMinutes holds no row value.
            smartProduct.ScreenOffTimeoutMinutes = GetInt32FieldValue(sQLiteDataReader, "SCREENOFFTIMEOUTMINUTES", 2 * smartProduct.ScreenSaverTimeoutMinutes);
            return smartProduct;
        }

        /// <summary>
        /// Does not call the parent's UpdateData; it builds one UPDATE with all of the parent's
        /// parameters plus screenOffTimeoutMinutes. A parameter added to ModuleFactory_63's update
        /// has to be copied here by hand.
        /// </summary>
        internal override int UpdateData(SmartProduct smartProduct, DBKey dbKey)
        {
            // Replaced by the ExecuteNonQuery count; if the command throws, no value is returned.
            int recordsAffected = -1;
            Module module = (Module)smartProduct;
            // As in the parent, a null Name is replaced on the caller's object before any
            // parameter is built.
            if (module.Name == null)
                module.Name = "";
            // Uses the per-module configuration connection chosen by ModuleNr; only the command is
            // disposed afterwards.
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
                sqlCommandGenerator.AddParameterBoolean("beepEnabled", module.BeepEnabled);
                // The value written may be the doubled default computed in NewSmartProduct rather
                // than a number previously stored in the row, so one save persists that computed
                // value.
                sqlCommandGenerator.AddParameterInt32("screenOffTimeoutMinutes", module.ScreenOffTimeoutMinutes);
                // Executed only after the final parameter has been registered.
                recordsAffected = sqlCommandGenerator.GetUpdateCommand().ExecuteNonQuery();
            }
            return recordsAffected;
        }
    }
}

/*
 * Turns rows of the SQLite Module table into Module objects and writes a module's settings back
 * with a generated UPDATE command. The work is split across three classes: ModuleFactory handles a
 * base set of columns, ModuleFactory_49 also reads and writes AUTOUPDATE and PWAURL, and
 * ModuleFactory_51 adds HWPLATTFORM on top of those. All three use the table name and select text
 * set in the base constructor. Every read ends by deriving the module's bon-print settings from
 * the stored flags and the data loader's major version. Adding or deleting modules through any of
 * these factories throws.
 */
using System;
using System.Data.SQLite;
using ObsaTra.DataManager;
using ObsaTra.Model.Data;

namespace ObsaTra.Model.DataFactory
{
    /// <summary>
    /// Base factory for the Module table. It reads and writes only the columns shared by all three
    /// variants and gives the remaining Module fields fixed values.
    /// </summary>
    public class ModuleFactory : SmartFactory
    {
        /// <summary>
        /// Both derived classes run this constructor implicitly through their empty constructors,
        /// so all three query the same table with the same select text. A subclass that needs
        /// different SQL has to overwrite these fields itself.
        /// </summary>
        public ModuleFactory() : base()
        {
            sqlTableName = "Module";
            // All three variants use this one query. The set of columns their NewSmartProduct
            // overrides can read therefore depends only on which columns the table actually holds.
            sqlSelectText = "SELECT RowId, * FROM Module";
        }

        /// <summary>
        /// Builds one Module from the reader's current row for the given module number. The enum
        /// cast does not check its value: a stored WORKINGMODE of 7 becomes (WorkingModeEnum)7 even
        /// if no member has that value, and UpdateData later writes the same 7 back. AutoUpdate,
        /// PwaUrl and HwPlattform are not read here but set to 0, an empty string and 16. This
        /// class's UpdateData writes none of them, so these values exist only in memory.
        /// BeepEnabled is not assigned, so it keeps whatever value Module gives it.
        /// </summary>
        protected override SmartProduct NewSmartProduct(short moduleNr, SQLiteDataReader sQLiteDataReader)
        {
            // ModuleNr is passed to the constructor and assigned again in the initializer. The
            // initializer runs after the constructor, so the property ends up as moduleNr either
            // way.
            Module newModule = new Module(moduleNr)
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
                PostingExternalKeysDisabled = GetBooleanFieldValue(sQLiteDataReader,"POSTINGEXTERNALKEYSDISABLED"),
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
                AutoUpdate= 0,
                PwaUrl = string.Empty,
                HwPlattform = 16,
                MainViewLayout = null
            };

            // Must come after the initializer, because it reads _ModuleBonPrintFlags from the
            // finished object. Every variant makes this call as its last step before returning.
            SetModuleBonPrint(newModule);

            return newModule;
        }

        /// <summary>
        /// Turns the raw bon-print flag integer stored on the module into a
        /// Components.ModuleBonPrint object and attaches it to the same module. All three variants
        /// call this one method, so a change here affects every one of them.
        /// </summary>
        internal void SetModuleBonPrint(Module myModule)
        {
            Components.ModuleBonPrint moduleBonPrint = new();

            // The second argument is true only when the data loader reports a major version of 46
            // or more: 45 gives false, while 46 and 51 give true. The flags are passed through
            // unchanged, so how they are read under each version is decided inside ModuleBonPrint.
            moduleBonPrint.SetModuleBonPrint(myModule._ModuleBonPrintFlags, (DataLoaderFactory.Instance.GetDataLoader().GetMajorVersion() >= 46));

            // Until this call the module holds only the integer flags. After it, the module also
            // carries the object derived from them.
            myModule.SetModuleBonPrint(moduleBonPrint);
        }


        /// <summary>
        /// Writes the module's settings back through a parameterised command built by
        /// SqlCommandGenerator and returns the count that ExecuteNonQuery reports. The connection
        /// is chosen by DbId.CONFIG_MODULE together with the product's ModuleNr. Only columns also
        /// read by the base NewSmartProduct are sent; autoUpdate, pwaUrl and hwPlattform are not.
        /// </summary>
        internal override int UpdateData(SmartProduct smartProduct, DBKey dbKey)
        {
            // ExecuteNonQuery's result replaces this -1 on every path that returns normally. If
            // building or running the command fails, the exception propagates, because the method
            // has no handler.
            int retVal = -1;

            // A SmartProduct of any other type makes this cast throw InvalidCastException before a
            // connection is requested.
            Module module = (Module)smartProduct;

            using SQLiteCommand cmd = new(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr));
            {
                // The generator wraps the command created above together with sqlTableName. It
                // collects each named value below and later produces, through GetUpdateCommand,
                // the command that is executed.
                SqlCommandGenerator sqlCommandGenerator = new(cmd, sqlTableName);

                // Name is the only value passed through the three-argument overload; every other
                // call gives one name and one value. The derived classes repeat this whole list
                // instead of calling it, so a new column has to be added here, in NewSmartProduct,
                // and in each override of both methods.
                sqlCommandGenerator.AddParameterString("name", "name", module.Name);
                sqlCommandGenerator.AddParameterString("language", module.Language);
                sqlCommandGenerator.AddParameterString("timezone", module.Timezone);
                sqlCommandGenerator.AddParameterInt32("confirmationWindowTimeoutSeconds", module.ConfirmationWindowTimeoutSeconds);
                sqlCommandGenerator.AddParameterInt32("screenSaverTimeoutMinutes", module.ScreenSaverTimeoutMinutes);
                // WorkingMode is cast back to its underlying int, mirroring the cast on read, so
                // the stored number survives a load and save unchanged.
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
                // What is saved is _ModuleBonPrintFlags as it stands on the module. Nothing is
                // read back from the ModuleBonPrint object that SetModuleBonPrint attached during
                // loading.
                sqlCommandGenerator.AddParameterInt32("bonPrintFlags", module._ModuleBonPrintFlags);

                var cmdUpd = sqlCommandGenerator.GetUpdateCommand();
                // For an UPDATE, ExecuteNonQuery returns the number of rows changed, so 0 means
                // the command matched no row.
                retVal = cmdUpd.ExecuteNonQuery();
            }
            // The using declaration disposes cmd when the method exits, after the count has been
            // stored in retVal.
            return retVal;
        }


        /// <summary>
        /// Modules cannot be created through this factory: the call always throws a plain
        /// Exception. Neither derived class overrides it, so they behave the same way.
        /// </summary>
        internal override int AddData(SmartProduct smartProduct)
        {
            throw new Exception("AddData of ModuleFactory has not to be caled!");
        }


        /// <summary>
        /// Deleting is refused in the same way, with a plain Exception, and both derived classes
        /// inherit this behaviour unchanged.
        /// </summary>
        internal override int DeleteData(SmartProduct smartProduct)
        {
            throw new Exception("DeleteData of ModuleFactory has not to be caled!");
        }
    }


    //--------------------------------------------------------------------------
    public class ModuleFactory_49 : ModuleFactory
    {
        /// <summary>
        /// The implicit base constructor call sets sqlTableName and sqlSelectText, so this variant
        /// reads and writes the same Module table.
        /// </summary>
        public ModuleFactory_49() 
        {
        }

        /// <summary>
        /// Same mapping as the base class, plus AutoUpdate and PwaUrl read from the AUTOUPDATE and
        /// PWAURL columns, and BeepEnabled set to false. HwPlattform is still fixed at 16.
        /// </summary>
        protected override SmartProduct NewSmartProduct(short moduleNr, SQLiteDataReader sQLiteDataReader)
        {
            // This repeats the full base initializer instead of calling base.NewSmartProduct. A
            // column added to the base mapping therefore has to be added here by hand as well.
            Module newModule = new Module(moduleNr)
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
                PostingExternalKeysDisabled = GetBooleanFieldValue(sQLiteDataReader,"POSTINGEXTERNALKEYSDISABLED"),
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
                AutoUpdate= GetInt32FieldValue(sQLiteDataReader, "AUTOUPDATE"),
                PwaUrl = GetStringFieldValue(sQLiteDataReader, "PWAURL"),
                HwPlattform = 16,
                MainViewLayout = null,
                BeepEnabled = false
            };

            // Uses the inherited bon-print setup, including its version-46 test, so the flags are
            // interpreted exactly as in the base class.
            SetModuleBonPrint(newModule);

            return newModule;
        }

        /// <summary>
        /// Writes the base column set plus autoUpdate and pwaUrl. hwPlattform is left out, so the
        /// 16 assigned on read is never stored by this variant.
        /// </summary>
        internal override int UpdateData(SmartProduct smartProduct, DBKey dbKey)
        {
            int retVal = -1;

            Module module = (Module)smartProduct;

            using SQLiteCommand cmd = new(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr));
            {
                // The generator is built the same way as in the base class, on the same table,
                // with a connection chosen by DbId.CONFIG_MODULE and the module number.
                SqlCommandGenerator sqlCommandGenerator = new(cmd, sqlTableName);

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
                // Both values come from columns that this class's NewSmartProduct reads. A module
                // loaded here and saved unchanged writes back the AUTOUPDATE and PWAURL it was
                // read with.
                sqlCommandGenerator.AddParameterInt32("autoUpdate", module.AutoUpdate);
                sqlCommandGenerator.AddParameterString("pwaUrl", module.PwaUrl);

                var cmdUpd = sqlCommandGenerator.GetUpdateCommand();
                // Returns the count of changed rows exactly as the base version does; callers
                // cannot tell from the result which variant ran.
                retVal = cmdUpd.ExecuteNonQuery();
            }
            return retVal;
        }
    }




    //--------------------------------------------------------------------------
    public class ModuleFactory_51 : ModuleFactory
    {
        /// <summary>
        /// Like the other subclass, this relies on the implicit base constructor call for its table
        /// name and select text.
        /// </summary>
        public ModuleFactory_51() 
        {
        }

        /// <summary>
        /// Reads everything ModuleFactory_49 reads, but takes HwPlattform from the HWPLATTFORM
        /// column instead of using the fixed 16. MainViewLayout stays null and BeepEnabled false,
        /// as in the _49 variant.
        /// </summary>
        protected override SmartProduct NewSmartProduct(short moduleNr, SQLiteDataReader sQLiteDataReader)
        {
            // Again the whole initializer is repeated rather than built on the _49 mapping. The
            // three copies have to be kept in step column by column when the table changes.
            Module newModule = new Module(moduleNr)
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
                PostingExternalKeysDisabled = GetBooleanFieldValue(sQLiteDataReader,"POSTINGEXTERNALKEYSDISABLED"),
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
                AutoUpdate= GetInt32FieldValue(sQLiteDataReader, "AUTOUPDATE"),
                PwaUrl = GetStringFieldValue(sQLiteDataReader, "PWAURL"),
                HwPlattform = GetInt32FieldValue(sQLiteDataReader, "HWPLATTFORM"),
                MainViewLayout = null,
                BeepEnabled = false
            };

            // The bon-print object is derived the same way as in the other variants, after all
            // flag fields are set.
            SetModuleBonPrint(newModule);

            return newModule;
        }

        /// <summary>
        /// Writes the _49 column set plus hwPlattform, so every value this class reads from a
        /// column is also written back. MainViewLayout and BeepEnabled are set on read but never
        /// stored.
        /// </summary>
        internal override int UpdateData(SmartProduct smartProduct, DBKey dbKey)
        {
            int retVal = -1;

            Module module = (Module)smartProduct;

            using SQLiteCommand cmd = new(GetConnection(DbId.CONFIG_MODULE, smartProduct.ModuleNr));
            {
                SqlCommandGenerator sqlCommandGenerator = new(cmd, sqlTableName);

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
                sqlCommandGenerator.AddParameterInt32("autoUpdate", module.AutoUpdate);
                sqlCommandGenerator.AddParameterString("pwaUrl", module.PwaUrl);
                // Only this variant writes hwPlattform, so a module saved through the other two
                // variants keeps whatever HWPLATTFORM value the table already holds.
                sqlCommandGenerator.AddParameterInt32("hwPlattform", module.HwPlattform);

                var cmdUpd = sqlCommandGenerator.GetUpdateCommand();
                // As in the other variants, the reported count of changed rows becomes the return
                // value, and the command is disposed when the method returns.
                retVal = cmdUpd.ExecuteNonQuery();
            }
            return retVal;
        }
    }


}

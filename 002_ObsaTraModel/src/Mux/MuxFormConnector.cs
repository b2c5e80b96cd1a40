/*
 * Maps configuration forms to two answers: whether a form counts as a global setting (for one
 * member this depends on the major version), and which help wiki page it links to. GetWikiPage
 * builds most page names from German translations of keys of the form FormConnectorEnum_<MEMBER>
 * via Util.Translate_DE. It often joins a parent page and the form's own section with '#', and
 * then normalizes the result so that it is never null or empty.
 */
namespace ObsaTra.Model.Mux
{
  internal static class MuxFormConnector
  {
    /// <summary>
    /// Members named in no case fall into the default branch and count as not global, so a new form
    /// stays non-global until it is added to the first group. CAN_NODE_SENSOR, for example, returns
    /// false this way. The explicitly named false cases share the default branch and behave
    /// identically.
    /// </summary>
    internal static bool IsGlobalSetting(FormConnectorEnum formConnectorEnum, int majorVersion)
    {
      switch (formConnectorEnum)
      {
        case FormConnectorEnum.MODULE_SETTINGS:
        case FormConnectorEnum.BASIC_SETTINGS:
        case FormConnectorEnum.COMPOSITE_SETTINGS:
        case FormConnectorEnum.WAITER_LOCKS:
        case FormConnectorEnum.BON_PRINT:
        case FormConnectorEnum.ILLUMINATION:
        case FormConnectorEnum.DEVICES_AND_CASHES:
        case FormConnectorEnum.DEVICES_KEY:
        case FormConnectorEnum.PRINTER:
        case FormConnectorEnum.CODE_CAP_KEY:
        case FormConnectorEnum.SYSTEM_COMPONENTS:
        case FormConnectorEnum.CAN_NODE_TEMP_SENSOR:
        case FormConnectorEnum.BASIC_DATA:
        case FormConnectorEnum.GLOBAL_SETTINGS:
        case FormConnectorEnum.RCS_PRODUCT:
        case FormConnectorEnum.USER_SETTINGS:
        case FormConnectorEnum.TIME_LIMITS:
        case FormConnectorEnum.ACCOUNTING_PERIODS:
        case FormConnectorEnum.BILLING_SETTINGS:
        case FormConnectorEnum.LOCATION_SETTINGS:
        case FormConnectorEnum.CURRENCY:
        case FormConnectorEnum.MAIL_SETTING:
        case FormConnectorEnum.MAIL_ACCOUNT:
        case FormConnectorEnum.MAIL_RECIPIENT:
        case FormConnectorEnum.KEYS_AND_USER:
        case FormConnectorEnum.USER:
        case FormConnectorEnum.USER_GROUPS:
        case FormConnectorEnum.KEY_CODES:
        case FormConnectorEnum.DRINK_ARTICLE:
        case FormConnectorEnum.ARTICLE_KNOWN:
        case FormConnectorEnum.ARTICLE_UNKNOWN:
        case FormConnectorEnum.ARTICLE_IGNORED:
        case FormConnectorEnum.ARTICLE_ALL:
        case FormConnectorEnum.ARTICLE_TABLE:
        case FormConnectorEnum.SELFSERVICE:
        case FormConnectorEnum.CAN_DOMAIN_NAME:
        case FormConnectorEnum.DRINK_ARTICLE_GROUP:
        case FormConnectorEnum.DRINK_ARTICLE_BEVERAGE_GROUP:
        case FormConnectorEnum.DRINK_ARTICLE_GROUP_PRODUCT:
        case FormConnectorEnum.LOCK_GROUP:
        case FormConnectorEnum.MODULE_DOMAIN_RELATION:
        case FormConnectorEnum.GLOBAL_LOCKS:
        case FormConnectorEnum.SYSTEM_IMAGES:
        case FormConnectorEnum.CAN_DOMAIN_ENTITYS:
        case FormConnectorEnum.AUTOCLEANING_PROGRAM:
          return true;

        // This form becomes global from major version 62 on: 61 gives false and 62 gives true.
        case FormConnectorEnum.SELFSERVICE_REMOTE_POINT:
          return majorVersion >= 62;

        case FormConnectorEnum.BASIC_SETTINGS_MODULE:
        case FormConnectorEnum.KEY_BEHAVIOR:
        case FormConnectorEnum.WaiterLocks_AddEntry:
        case FormConnectorEnum.TABLE_SETTINGS:
        case FormConnectorEnum.DISPLAY_SETTINGS:
        case FormConnectorEnum.DEVICES:
        case FormConnectorEnum.CASHES:
        case FormConnectorEnum.PORTIONING:
        case FormConnectorEnum.SCANNER:
        case FormConnectorEnum.CODE_CAP:
        case FormConnectorEnum.CAN_NODE_NO_DISPLAY:
        case FormConnectorEnum.CAN_NODE_ONLY_DISPLAY:
        case FormConnectorEnum.CAN_NODE_FAILURE_SENSOR:
        case FormConnectorEnum.FLOW_COUNTER:
        case FormConnectorEnum.VALVES_AND_TAPS:
        case FormConnectorEnum.WEIGHING_EQUIPMENT:
        case FormConnectorEnum.SCALES:
        case FormConnectorEnum.SCALE_DOORS:
        case FormConnectorEnum.TAPPOOL:
        case FormConnectorEnum.PRODUCT_KEY_LIST:
        case FormConnectorEnum.PRODUCT_KEY:
        case FormConnectorEnum.PRODUCT_KEY_SPLITTER:
        case FormConnectorEnum.PRODUCT_KEYS_EDIT:
        case FormConnectorEnum.SCALES_CARGO:
        case FormConnectorEnum.GENERAL_CARGO:
        case FormConnectorEnum.OPEN_CARGO:
        case FormConnectorEnum.SELFSERVICE_POINT:
        case FormConnectorEnum.ARTICLE_IMAGE_GALERY:
        case FormConnectorEnum.ULTRALIGHT_TEMPLATE_EDITOR:
        case FormConnectorEnum.TRANSACTION_TABLE_FORM:
        case FormConnectorEnum.SYSTEM_JOURNAL_LOG_FORM:
        case FormConnectorEnum.RESTART_FORM:
        case FormConnectorEnum.LOG_FORM:
        case FormConnectorEnum.FRM_FILTER:
        case FormConnectorEnum.EXPORT_FORM:
        case FormConnectorEnum.DATA_TRANSFER_FORM:
        case FormConnectorEnum.ERROR_AND_FIXES_FORM:
        case FormConnectorEnum.SYNCHRONATION_FORM:
        case FormConnectorEnum.EMPTY_INDICATOR:
        default:
          return false;
      }
    }

    /// <summary>
    /// Beantwortet, ob das Ziel eines Filters auf der Qualitatseinstellungen immer sichtbar sein muss.
    /// Bei <see langword="true" /> ersetzt das die globalere Regel <see cref="IsGlobalSetting" />.
    /// </summary>
    internal static bool IsAlwaysShownInQualityFilter(FormConnectorEnum formConnectorEnum)
    {
      // PRODUCT_KEY_LIST, which IsGlobalSetting classes as non-global, is the only member that
      // returns true.
      if (formConnectorEnum == FormConnectorEnum.PRODUCT_KEY_LIST)
        return true;

      return false;
    }

    /// <summary>
    /// Beantwortet, zu welcher Wikiseite diese Seite sinnvollerweise verlinkt werden kann.
    /// </summary>
    internal static string GetWikiPage(FormConnectorEnum formConnectorEnum)
    {
      // sowas wie 'Grundlagen_Gerat_anlegen'

      string ret = null;

      // GetType().Name is always "FormConnectorEnum", so every translation key reads
      // FormConnectorEnum_<MEMBER>. Example: BON_PRINT and PRINTER both look up
      // FormConnectorEnum_PRINTER.
      switch (formConnectorEnum)
      {
        // The first four forms use fixed page names with section anchors instead of translations,
        // so renaming those pages means editing these literals.
        case FormConnectorEnum.MODULE_SETTINGS:
          ret = "ObsatraConfigurator#Moduleinstellungen";
          break;
        case FormConnectorEnum.DEVICES_AND_CASHES:
          ret = "ObsatraConfigurator#Geräte_und_Kassen";
          break;
        case FormConnectorEnum.SYSTEM_COMPONENTS:
          ret = "ObsatraConfigurator#Systemkomponenten";
          break;
        case FormConnectorEnum.BASIC_DATA:
          ret = "ObsatraConfigurator#Stammdaten";
          break;

        // All six article list and table forms share one page without a section.
        case FormConnectorEnum.DRINK_ARTICLE:
        case FormConnectorEnum.ARTICLE_KNOWN:
        case FormConnectorEnum.ARTICLE_UNKNOWN:
        case FormConnectorEnum.ARTICLE_IGNORED:
        case FormConnectorEnum.ARTICLE_ALL:
        case FormConnectorEnum.ARTICLE_TABLE:
          ret = "Artikel";
          break;

        // Article group forms link to a section of the article page named after each form's own
        // translation.
        case FormConnectorEnum.DRINK_ARTICLE_GROUP:
        case FormConnectorEnum.DRINK_ARTICLE_BEVERAGE_GROUP:
        case FormConnectorEnum.DRINK_ARTICLE_GROUP_PRODUCT:
          ret = "Artikel#"
                + Util.Translate_DE(formConnectorEnum.GetType().Name + "_" + formConnectorEnum.ToString());
          break;

        // Both sensor forms share one fixed page, and CAN_NODE_SENSOR has a separate one.
        case FormConnectorEnum.CAN_NODE_TEMP_SENSOR:
        case FormConnectorEnum.CAN_NODE_FAILURE_SENSOR:
          ret = "Fehler-und-Temperaturmeldungen";
          break;
        case FormConnectorEnum.CAN_NODE_SENSOR:
          ret = "Sensormeldungen";
          break;

        // These domain forms become sections of a fixed page, each named by the form's own
        // translation.
        case FormConnectorEnum.CAN_DOMAIN_NAME:
        case FormConnectorEnum.MODULE_DOMAIN_RELATION:
        case FormConnectorEnum.SYSTEM_IMAGES:
        case FormConnectorEnum.CAN_DOMAIN_ENTITYS:
          ret = "SSA21#"
                + Util.Translate_DE(formConnectorEnum.GetType().Name + "_" + formConnectorEnum.ToString());
          break;
        // The space-containing literal is turned into an underscore form by the normalization at
        // the end.
        case FormConnectorEnum.BASIC_SETTINGS:
        case FormConnectorEnum.COMPOSITE_SETTINGS:
          ret = "Grund- und Verbundeinstellungen";
          break;
        // The parent page comes from the DISPLAY_SETTINGS translation and the section from
        // ILLUMINATION's own translation.
        case FormConnectorEnum.ILLUMINATION:
          ret = Util.Translate_DE(formConnectorEnum.GetType().Name + "_" + FormConnectorEnum.DISPLAY_SETTINGS.ToString())
                + "#" + Util.Translate_DE(formConnectorEnum.GetType().Name + "_" + formConnectorEnum.ToString());
          break;
        // Only the page itself, without a section. LOCK_GROUP and GLOBAL_LOCKS below link to
        // sections of this same page.
        case FormConnectorEnum.WAITER_LOCKS:
          ret = Util.Translate_DE(formConnectorEnum.GetType().Name + "_" + FormConnectorEnum.WAITER_LOCKS.ToString());
          break;
        case FormConnectorEnum.LOCK_GROUP:
        case FormConnectorEnum.GLOBAL_LOCKS:
          ret = Util.Translate_DE(formConnectorEnum.GetType().Name + "_" + FormConnectorEnum.WAITER_LOCKS.ToString())
                + "#" + Util.Translate_DE(formConnectorEnum.GetType().Name + "_" + formConnectorEnum.ToString());
          break;
        // BON_PRINT shares the printer page without a section of its own.
        case FormConnectorEnum.BON_PRINT:
        case FormConnectorEnum.PRINTER:
          ret = Util.Translate_DE(formConnectorEnum.GetType().Name + "_" + FormConnectorEnum.PRINTER.ToString());
          break;
        // The device key form is a section of the translated DEVICES page.
        case FormConnectorEnum.DEVICES_KEY:
          ret = Util.Translate_DE(formConnectorEnum.GetType().Name + "_" + FormConnectorEnum.DEVICES.ToString())
                + "#" + Util.Translate_DE(formConnectorEnum.GetType().Name + "_" + formConnectorEnum.ToString());
          break;
        // All three self-service forms resolve to the same translated page.
        case FormConnectorEnum.SELFSERVICE:
        case FormConnectorEnum.SELFSERVICE_REMOTE_POINT:
        case FormConnectorEnum.SELFSERVICE_POINT:
          ret = Util.Translate_DE(formConnectorEnum.GetType().Name + "_" + FormConnectorEnum.SELFSERVICE.ToString());
          break;
        // All global-setting sub forms share the GLOBAL_SETTINGS page without sections, and the
        // user forms below do the same with KEYS_AND_USER.
        case FormConnectorEnum.GLOBAL_SETTINGS:
        case FormConnectorEnum.USER_SETTINGS:
        case FormConnectorEnum.TIME_LIMITS:
        case FormConnectorEnum.ACCOUNTING_PERIODS:
        case FormConnectorEnum.BILLING_SETTINGS:
        case FormConnectorEnum.LOCATION_SETTINGS:
        case FormConnectorEnum.CURRENCY:
        case FormConnectorEnum.MAIL_SETTING:
        case FormConnectorEnum.MAIL_ACCOUNT:
        case FormConnectorEnum.MAIL_RECIPIENT:
          ret = Util.Translate_DE(formConnectorEnum.GetType().Name + "_" + FormConnectorEnum.GLOBAL_SETTINGS.ToString());
          break;
        case FormConnectorEnum.KEYS_AND_USER:
        case FormConnectorEnum.USER:
        case FormConnectorEnum.USER_GROUPS:
        case FormConnectorEnum.KEY_CODES:
          ret = Util.Translate_DE(formConnectorEnum.GetType().Name + "_" + FormConnectorEnum.KEYS_AND_USER.ToString());
          break;
        // The code cap key form is a section of the translated CODE_CAP page.
        case FormConnectorEnum.CODE_CAP_KEY:
          ret = Util.Translate_DE(formConnectorEnum.GetType().Name + "_" + FormConnectorEnum.CODE_CAP.ToString())
                + "#" + Util.Translate_DE(formConnectorEnum.GetType().Name + "_" + formConnectorEnum.ToString());
          break;
        // Every other form uses its own translation, including forms that IsGlobalSetting classes
        // as non-global.
        default:
          ret = Util.Translate_DE(formConnectorEnum.GetType().Name + "_" + formConnectorEnum.ToString());
          break;
      }

      // If the result is null or empty, Ausgabetexte.ProgramName is returned as is, so this
      // fallback keeps any spaces. Any other result has its spaces replaced by underscores, so
      // "Grund- und Verbundeinstellungen" becomes "Grund-_und_Verbundeinstellungen", while '#'
      // separators stay unchanged.
      if (string.IsNullOrEmpty(ret))
      {
        ret = Ausgabetexte.ProgramName;
      }
      else
      {
        ret = ret.Replace(" ", "_");
      }

      return ret;
    }
  }
}

/*
 * Sorts form connectors into four menu categories and marks the root connector of each.
 * GetCategory is a single switch in which a connector can appear in only one case, so each listed
 * connector maps to exactly one category. IsCategoryRoot picks the four connectors that share
 * their category's name, and GetCategory maps each of those roots to its own category. Connectors
 * missing from the switch land in NONE.
 */
namespace ObsaTra.Model.Mux
{
    /// <summary>
    /// Maps every form connector to the 'Neu'-menu category it belongs to.
    /// </summary>
    internal static class MuxMenuCategory
    {
        /// <summary>
        /// Example: SCALE_DOORS gives SYSTEM_COMPONENTS, GLOBAL_LOCKS gives MODULE_SETTINGS, and a
        /// connector without a case gives NONE.
        /// </summary>
        internal static MenuCategoryEnum GetCategory(FormConnectorEnum formConnectorEnum)
        {
            // C# rejects a duplicate case label, so a connector cannot sit under two categories;
            // moving a form to another category means moving its case line.
            switch (formConnectorEnum)
            {
                // General, display, lighting, lock, print, image and CAN domain naming forms,
                // including the waiter-lock add-entry form, fall under module settings together
                // with the root.
                case FormConnectorEnum.MODULE_SETTINGS:
                case FormConnectorEnum.BASIC_SETTINGS:
                case FormConnectorEnum.BASIC_SETTINGS_MODULE:
                case FormConnectorEnum.COMPOSITE_SETTINGS:
                case FormConnectorEnum.KEY_BEHAVIOR:
                case FormConnectorEnum.WAITER_LOCKS:
                case FormConnectorEnum.WaiterLocks_AddEntry:
                case FormConnectorEnum.TABLE_SETTINGS:
                case FormConnectorEnum.BON_PRINT:
                case FormConnectorEnum.DISPLAY_SETTINGS:
                case FormConnectorEnum.ILLUMINATION:
                case FormConnectorEnum.CAN_DOMAIN_NAME:
                case FormConnectorEnum.ULTRALIGHT_TEMPLATE_EDITOR:
                case FormConnectorEnum.LOCK_GROUP:
                case FormConnectorEnum.MODULE_DOMAIN_RELATION:
                case FormConnectorEnum.GLOBAL_LOCKS:
                case FormConnectorEnum.SYSTEM_IMAGES:
                    return MenuCategoryEnum.MODULE_SETTINGS;

                // Device, cash, printer, scanner, code cap and self-service connectors, including
                // the key sub-forms DEVICES_KEY and CODE_CAP_KEY, map to DEVICES_AND_CASHES.
                case FormConnectorEnum.DEVICES_AND_CASHES:
                case FormConnectorEnum.DEVICES:
                case FormConnectorEnum.DEVICES_KEY:
                case FormConnectorEnum.CASHES:
                case FormConnectorEnum.PRINTER:
                case FormConnectorEnum.PORTIONING:
                case FormConnectorEnum.SCANNER:
                case FormConnectorEnum.CODE_CAP:
                case FormConnectorEnum.CODE_CAP_KEY:
                case FormConnectorEnum.RCS_PRODUCT:
                case FormConnectorEnum.SELFSERVICE:
                case FormConnectorEnum.SELFSERVICE_REMOTE_POINT:
                case FormConnectorEnum.SELFSERVICE_POINT:
                    return MenuCategoryEnum.DEVICES_AND_CASHES;

                // CAN node, sensor, scale, valve, beverage line, station and autocleaning
                // connectors, including the autocleaning config and program forms, map to
                // SYSTEM_COMPONENTS.
                case FormConnectorEnum.SYSTEM_COMPONENTS:
                case FormConnectorEnum.CAN_NODE_NO_DISPLAY:
                case FormConnectorEnum.CAN_NODE_ONLY_DISPLAY:
                case FormConnectorEnum.CAN_NODE_TEMP_SENSOR:
                case FormConnectorEnum.CAN_NODE_FAILURE_SENSOR:
                case FormConnectorEnum.FLOW_COUNTER:
                case FormConnectorEnum.VALVES_AND_TAPS:
                case FormConnectorEnum.WEIGHING_EQUIPMENT:
                case FormConnectorEnum.SCALES:
                case FormConnectorEnum.SCALE_DOORS:
                case FormConnectorEnum.SCALES_CARGO:
                case FormConnectorEnum.GENERAL_CARGO:
                case FormConnectorEnum.OPEN_CARGO:
                case FormConnectorEnum.EMPTY_INDICATOR:
                case FormConnectorEnum.CAN_DOMAIN_ENTITYS:
                case FormConnectorEnum.SCALE_DOOR_SENSORS:
                case FormConnectorEnum.BEVERAGE_LINES:
                case FormConnectorEnum.CAN_NODE_SENSOR:
                case FormConnectorEnum.SCALES_BASIC_SETTINGS:
                case FormConnectorEnum.PRESSURE_CONTROLLER:
                case FormConnectorEnum.TILTING_STATION:
                case FormConnectorEnum.SIDE_UP_STATION:
                case FormConnectorEnum.TAP_START_VENTING:
                case FormConnectorEnum.AUTOCLEANING:
                case FormConnectorEnum.AUTOCLEANING_CONFIG:
                case FormConnectorEnum.AUTOCLEANING_PROGRAM:
                    return MenuCategoryEnum.SYSTEM_COMPONENTS;

                // Users, keys, articles and their groups, mail, currency, billing and period
                // settings, and MIX_SEQUENCE map to BASIC_DATA. GLOBAL_SETTINGS also lands here
                // rather than under module settings.
                case FormConnectorEnum.BASIC_DATA:
                case FormConnectorEnum.GLOBAL_SETTINGS:
                case FormConnectorEnum.TAPPOOL:
                case FormConnectorEnum.PRODUCT_KEY_LIST:
                case FormConnectorEnum.PRODUCT_KEY:
                case FormConnectorEnum.PRODUCT_KEYS_EDIT:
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
                case FormConnectorEnum.ARTICLE_IMAGE_GALERY:
                case FormConnectorEnum.DRINK_ARTICLE_GROUP:
                case FormConnectorEnum.DRINK_ARTICLE_BEVERAGE_GROUP:
                case FormConnectorEnum.DRINK_ARTICLE_GROUP_PRODUCT:
                case FormConnectorEnum.MIX_SEQUENCE:
                    return MenuCategoryEnum.BASIC_DATA;

                // Any connector without a case, including a member later added to the enum,
                // returns NONE, so a new form stays out of every category until it gets a case
                // here.
                default:
                    return MenuCategoryEnum.NONE;
            }
        }

        /// <summary>
        /// True for the root item of each category.
        /// </summary>
        internal static bool IsCategoryRoot(FormConnectorEnum formConnectorEnum)
        {
            // Each of these four also maps to its own category in GetCategory, so a root's
            // category is always the one of the same name.
            return formConnectorEnum == FormConnectorEnum.MODULE_SETTINGS
                || formConnectorEnum == FormConnectorEnum.DEVICES_AND_CASHES
                || formConnectorEnum == FormConnectorEnum.SYSTEM_COMPONENTS
                || formConnectorEnum == FormConnectorEnum.BASIC_DATA;
        }
    }
}

/*
 * Translates each FormConnectorEnum value into the icon motif used by the navigation tree and the
 * ribbon area. GetMotif holds the whole mapping, and GetTreeIconName and GetRibbonIconName only
 * append a size suffix, so FLOW_COUNTER gives "FlowCounter_16px" in the tree and
 * "FlowCounter_64px" in the ribbon. Several connectors share one motif. Any value without its own
 * case falls back to StartPage, except integer values 73001 to 73003, which give "Dialog". No
 * state is kept, so the methods can be called in any order.
 */
#nullable disable
using ObsaTra;

namespace ObsaTra.Model.Mux;

/// <summary>
/// Reine Algorithmen rund um die Icon-Namen (Baumnavigation + Ribbon-Bereich) je
/// <c>FormConnectorEnum</c>.
/// </summary>
internal static class MuxTreeIcon
{
	/// <summary>
	/// Motiv der Startseite; auch Rückfallwert.
	/// </summary>
	internal const string StartPage = nameof(StartPage);

	/// <summary>Motiv + "_16px".</summary>
	internal static string GetTreeIconName(FormConnectorEnum formConnectorEnum)
		=> GetMotif(formConnectorEnum) + "_16px";

	/// <summary>Motiv + "_64px".</summary>
	internal static string GetRibbonIconName(FormConnectorEnum formConnectorEnum)
		=> GetMotif(formConnectorEnum) + "_64px";

	/// <summary>
	/// Liefert das Motiv je Formular. Unbekannte Werte fallen auf StartPage zurück.
	/// </summary>
	internal static string GetMotif(FormConnectorEnum formConnectorEnum)
	{
		// Stacked case labels with no return of their own fall through to the next return, so
		// every connector in a stacked group gets the same motif. To make a new connector share an
		// existing icon, add its label next to that group.
		switch (formConnectorEnum)
		{
			// These connectors return the start-page motif explicitly. Without these labels they
			// would still reach StartPage through the default branch, unless their integer value
			// lies between 73001 and 73003.
			case FormConnectorEnum.ROOT:
			case FormConnectorEnum.UNKNOWN:
			case FormConnectorEnum.MAIN_PROGRAMM:
			case FormConnectorEnum.MAIN_PROGRAMM_CTN_MAIN:
			case FormConnectorEnum.PRODUCT_KEY_SPLITTER:
			case FormConnectorEnum.KEG_SWITCH:
			case FormConnectorEnum.IRGENDEIN_WERT:
			case FormConnectorEnum.TEMPLATES:
			case FormConnectorEnum.IMPORT_MODULE:
			case FormConnectorEnum.TEMPLATE_DISPENCER:
			case FormConnectorEnum.TEMPLATE_DISPENCER_DATA:
			case FormConnectorEnum.TEMPLATE_DISPENCER_PLAY:
			case FormConnectorEnum.SYNCHRONATION_FORM:
				return StartPage;
			case FormConnectorEnum.MODULE_SETTINGS:
				return "ModuleSettings";

			// Grundeinstellungen
			case FormConnectorEnum.BASIC_SETTINGS:
			// The two basic-settings connectors share one motif.
			case FormConnectorEnum.BASIC_SETTINGS_MODULE:
				return "BasicSettings";
			case FormConnectorEnum.COMPOSITE_SETTINGS:
				return "Composite";
			case FormConnectorEnum.CAN_DOMAIN_NAME:
				return "CanDomain";
			case FormConnectorEnum.MODULE_DOMAIN_RELATION:
				return "ModuleDomainAssignment";
			case FormConnectorEnum.KEY_BEHAVIOR:
				return "ProductKeyRelease";

			// Sperren
			case FormConnectorEnum.WAITER_LOCKS:
				return "WaiterLocks";
			case FormConnectorEnum.LOCK_GROUP:
				return "LockGroups";
			// WaiterLocks_AddEntry shares "LockAssignment" with GLOBAL_LOCKS rather than taking
			// "WaiterLocks" from WAITER_LOCKS.
			case FormConnectorEnum.WaiterLocks_AddEntry:
			case FormConnectorEnum.GLOBAL_LOCKS:
				return "LockAssignment";

			case FormConnectorEnum.TABLE_SETTINGS:
				return "DiningTables";
			case FormConnectorEnum.BON_PRINT:
				return "ReceiptPrint";
			case FormConnectorEnum.DISPLAY_SETTINGS:
				return "DisplaySettings";
			case FormConnectorEnum.SYSTEM_IMAGES:
				return "SystemImages";
			case FormConnectorEnum.ILLUMINATION:
				return "Lighting";
			case FormConnectorEnum.ULTRALIGHT_TEMPLATE_EDITOR:
				return "LayoutEditor";

			// Geräte
			case FormConnectorEnum.DEVICES_AND_CASHES:
				// DEVICES_AND_CASHES has its own motif, separate from those of DEVICES and CASHES.
				return "DevicesAndCashRegisters";
			case FormConnectorEnum.DEVICES:
				return "Devices";
			case FormConnectorEnum.DEVICES_KEY:
				return "DeviceKeys";
			case FormConnectorEnum.CASHES:
				return "CashRegister";
			case FormConnectorEnum.PRINTER:
				return "Printer";
			case FormConnectorEnum.PORTIONING:
				return "Portioning";
			case FormConnectorEnum.RCS_PRODUCT:
				return "RcdProduct";
			case FormConnectorEnum.SCANNER:
				return "Scanner";
			case FormConnectorEnum.CODE_CAP:
			case FormConnectorEnum.CODE_CAP_KEY:
				return "CodeCap";
			case FormConnectorEnum.SELFSERVICE:
				return "Selfservice";
			case FormConnectorEnum.SELFSERVICE_REMOTE_POINT:
				return "RemotePoint";
			case FormConnectorEnum.SELFSERVICE_POINT:
				return "ServicePoint";
			case FormConnectorEnum.SYSTEM_COMPONENTS:
				return "SystemComponents";
			case FormConnectorEnum.CAN_NODE_NO_DISPLAY:
				return "CanNode";
			case FormConnectorEnum.CAN_NODE_ONLY_DISPLAY:
				return "CanDisplays";
			case FormConnectorEnum.CAN_NODE_SENSOR:
				return "Sensor";
			case FormConnectorEnum.CAN_NODE_TEMP_SENSOR:
				return "Temperature";
			case FormConnectorEnum.CAN_NODE_FAILURE_SENSOR:
				return "SignalInputs";
			case FormConnectorEnum.CAN_DOMAIN_ENTITYS:
				return "DomainElements";
			case FormConnectorEnum.BEVERAGE_LINES:
				return "BeverageLines";
			case FormConnectorEnum.FLOW_COUNTER:
				return "FlowCounter";
			// Motif strings need not match the connector name; VALVES_AND_TAPS uses "Tap".
			// Changing a motif string changes both the _16px and the _64px names built from it.
			case FormConnectorEnum.VALVES_AND_TAPS:
				return "Tap";
			case FormConnectorEnum.EMPTY_INDICATOR:
				return "EmptyIndicator";
			case FormConnectorEnum.AUTOCLEANING:
				return "AutoCleaner";
			case FormConnectorEnum.AUTOCLEANING_CONFIG:
				return "CleaningSettings";
			case FormConnectorEnum.AUTOCLEANING_PROGRAM:
				return "CleaningPrograms";
			case FormConnectorEnum.TILTING_STATION:
				return "TiltingStation";
			case FormConnectorEnum.PRESSURE_CONTROLLER:
				return "PressureController";
			case FormConnectorEnum.TAP_START_VENTING:
				return "TapStartVenting";
			case FormConnectorEnum.SIDE_UP_STATION:
				return "SideUpStation";
			case FormConnectorEnum.WEIGHING_EQUIPMENT:
				return "WeighingEquipment";
			// The three scale connectors share "Scales", while SCALE_DOORS and SCALE_DOOR_SENSORS
			// keep their own motifs.
			case FormConnectorEnum.SCALES:
			case FormConnectorEnum.SCALES_CARGO:
			case FormConnectorEnum.SCALES_BASIC_SETTINGS:
				return "Scales";
			case FormConnectorEnum.SCALE_DOORS:
				return "ScaleDoors";
			case FormConnectorEnum.SCALE_DOOR_SENSORS:
				return "ScaleDoorSensors";
			case FormConnectorEnum.GENERAL_CARGO:
				return "GeneralCargo";
			case FormConnectorEnum.OPEN_CARGO:
				return "OpenDispensing";

			// Grunddaten
			case FormConnectorEnum.BASIC_DATA:
				return "MasterData";
			case FormConnectorEnum.GLOBAL_SETTINGS:
				return "GlobalSettings";
			case FormConnectorEnum.USER_SETTINGS:
				return "UserSettings";
			case FormConnectorEnum.TIME_LIMITS:
				return "ExpiryTimes";
			case FormConnectorEnum.ACCOUNTING_PERIODS:
				return "AccountingPeriods";
			case FormConnectorEnum.BILLING_SETTINGS:
				return "Billing";
			case FormConnectorEnum.LOCATION_SETTINGS:
				return "Location";
			case FormConnectorEnum.CURRENCY:
				return "Currency";
			// MAIL_SETTING and MAIL_ACCOUNT share "Email"; MAIL_RECIPIENT gets its own motif.
			case FormConnectorEnum.MAIL_SETTING:
			case FormConnectorEnum.MAIL_ACCOUNT:
				return "Email";
			case FormConnectorEnum.MAIL_RECIPIENT:
				return "EmailRecipient";

			// Schlüssel & Nutzer
			case FormConnectorEnum.KEYS_AND_USER:
				return "KeysAndUser";
			case FormConnectorEnum.USER:
				return "User";
			case FormConnectorEnum.USER_GROUPS:
				return "UserGroups";
			case FormConnectorEnum.KEY_CODES:
				return "KeyCodes";
			case FormConnectorEnum.DRINK_ARTICLE:
				return "DrinkArticle";

			// Artikeldaten
			case FormConnectorEnum.ARTICLE_KNOWN:
				return "ArticlesUsed";
			case FormConnectorEnum.ARTICLE_UNKNOWN:
				return "ArticlesUnused";
			case FormConnectorEnum.ARTICLE_IGNORED:
				return "ArticlesIgnored";
			case FormConnectorEnum.ARTICLE_ALL:
				return "ArticlesAll";
			case FormConnectorEnum.ARTICLE_TABLE:
				return "ArticleTable";
			case FormConnectorEnum.ARTICLE_IMAGE_GALERY:
				return "ImageGallery";
			case FormConnectorEnum.DRINK_ARTICLE_GROUP:
				return "ArticleGroups";
			case FormConnectorEnum.DRINK_ARTICLE_GROUP_PRODUCT:
				return "ProductGroup";
			case FormConnectorEnum.DRINK_ARTICLE_BEVERAGE_GROUP:
				return "BeverageGroup";
			case FormConnectorEnum.TAPPOOL:
				return "TapPool";
			// The list, single and edit product-key connectors all give "ProductKeys".
			case FormConnectorEnum.PRODUCT_KEY_LIST:
			case FormConnectorEnum.PRODUCT_KEY:
			case FormConnectorEnum.PRODUCT_KEYS_EDIT:
				return "ProductKeys";
			case FormConnectorEnum.MIX_SEQUENCE:
				return "MixSequence";

			// These forms share the generic "Dialog" motif instead of having one of their own.
			case FormConnectorEnum.TRANSACTION_TABLE_FORM:
			case FormConnectorEnum.SYSTEM_JOURNAL_LOG_FORM:
			case FormConnectorEnum.RESTART_FORM:
			case FormConnectorEnum.LOG_FORM:
			case FormConnectorEnum.FRM_FILTER:
			case FormConnectorEnum.EXPORT_FORM:
			case FormConnectorEnum.DATA_TRANSFER_FORM:
			case FormConnectorEnum.ERROR_AND_FIXES_FORM:
				return "Dialog";
			// This branch is reached by any value with no case above, including integers that
			// match no declared enum member, since a C# enum variable can hold any value of its
			// underlying type.
			default:
				// The range check is inclusive and runs only when no case matched: an unlisted
				// value 73002 gives "Dialog", while 73000 or 73004 gives StartPage.
				if ((int)formConnectorEnum >= 73001 && (int)formConnectorEnum <= 73003)
					return "Dialog";
				return StartPage;
		}
	}
}

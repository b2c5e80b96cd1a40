/*
 * Builds a menu tree of MenueKnoten nodes and keeps it in this object. Each node is tied to a
 * FormConnectorEnum and may also carry a database key, a validator and a controller taken from the
 * data loader. CrtFormConnectorTree must run first. It creates the root, builds the fixed
 * branches, and adds further nodes depending on which controllers exist, the active module's
 * features, the major version and a config flag. It then links related nodes with AddBrother. The
 * other public methods all walk the tree it builds: SichtbarenBaumAufbauen rebuilds each node's
 * SichtbareKinder list for a filter state, and ValidateTree, FindKnoten, AlleKnoten, Aufklappen
 * and GetCollapsedFormConnectorEnums read that structure.
 */
using System;
using System.Collections.Generic;
using ObsaTra.DataManager;
using ObsaTra.Model;
using ObsaTra.Model.Mux;
using ObsaTra.Model.Validater;

namespace ObsaTra.Desktop.Menue
{
    public class MenueBaum
    {
        /// <summary>
        /// Set by CrtFormConnectorTree and read later by IstSichtbar and
        /// ContainsAlwaysShownInQualityFilter, so visibility always uses the level passed at build
        /// time. Before the first build it holds the enum's default value.
        /// </summary>
        private TaltanorUserLevel taltanorUserLevel;
        /// <summary>
        /// Handed to many module-related nodes. Once it exists, SetMenueKey changes this object in
        /// place instead of creating a new one.
        /// </summary>
        private DBKey myModuleDbKey;
        private short _moduleNr;

        public const string TreeImageKeyDefault = "Circuitboard_On_32px";
        public const string TreeImageKeyWarning = "Warning_On_32px";
        public const string TreeImageKeyError = "Error_On_32px";

        /// <summary>
        /// Static, so it applies to every MenueBaum. When true it adds the side-up station node
        /// even if the SUPPORT_SIDE_UP_CUP config check fails, but still only when a side-up
        /// station controller exists.
        /// </summary>
        public static bool SideUpErzwingen { get; set; }
        /// <summary>
        /// Null until CrtFormConnectorTree runs. Each call to that method replaces it with a fresh
        /// root, so a second build discards the previous tree.
        /// </summary>
        public MenueKnoten RootFormConnector { get; private set; }

        public short ModuleNr
        {
            get
            {
                return _moduleNr;
            }
            // Assigning ModuleNr also updates myModuleDbKey, so the key follows the module number.
            set
            {
                _moduleNr = value;
                SetMenueKey(value);
            }
        }

        /// <summary>
        /// Passed to DBKey for the billing, location, currency, code-cap-key and global-settings
        /// nodes. Each of those nodes gets its own new DBKey built from this string.
        /// </summary>
        private readonly string defaultStr = "default";

        /// <summary>
        /// Goes through the property setter so that myModuleDbKey exists before any tree is built.
        /// </summary>
        public MenueBaum(short moduleNr)
        {
            ModuleNr = moduleNr;
        }

        /// <summary>
        /// The first call creates DBKey(moduleNr, moduleNr). Later calls overwrite ModuleNr and
        /// Key1 on the existing object. Example: constructed with 3 and then set to 5, the same
        /// object ends with ModuleNr 5 and Key1 built from KeyElement(5).
        /// </summary>
        private void SetMenueKey(short moduleNr)
        {
            if (myModuleDbKey == null)
            {
                myModuleDbKey = new DBKey(moduleNr, moduleNr);
            }
            else
            {
                myModuleDbKey.ModuleNr = moduleNr;
                myModuleDbKey.Key1 = new KeyElement(moduleNr);
            }
        }

        /// <summary>
        /// Creates all nodes first and then wires them into parents with
        /// AddFormConnectorToTreeNode, then adds the brother links. Returns the root, or null when
        /// there is no data loader or no active module. Optional branches are added only when their
        /// controller, the module feature, the major version or the config flag allows. Calling
        /// AddFormConnectorToTreeNode also checks menu categories, so moving a node to another
        /// parent can produce log errors.
        /// </summary>
        public MenueKnoten CrtFormConnectorTree(TaltanorUserLevel taltanorUserLevel)
        {
            // The root is created before the null checks. When the method returns null,
            // RootFormConnector is still an empty root rather than null, so SichtbarenBaumAufbauen
            // returns an empty list.
            RootFormConnector = CrtFormConnectorBase(FormConnectorEnum.ROOT, new DBKey());

            this.taltanorUserLevel = taltanorUserLevel;

            var loader = DataLoaderFactory.Instance.GetDataLoader();
            if (loader == null) return null;

            var module = DataLoaderFactory.Instance.GetActModule();
            if (module == null) return null;

            // modulAuswahl and hardwaretest both use a ModuleValidator with the module controller,
            // but under different enums. They are later linked as brothers of each other.
            MenueKnoten modulAuswahl = CrtFormConnectorKey(FormConnectorEnum.BASIC_SETTINGS, myModuleDbKey, new ModuleValidator(), loader.GetModuleCtl());

            // This grouping node has no key, while most of its children below use myModuleDbKey.
            MenueKnoten starteinstellungen = CrtFormConnectorBase(FormConnectorEnum.MODULE_SETTINGS, null);

            MenueKnoten Sperrung = CrtFormConnectorKey(FormConnectorEnum.WAITER_LOCKS, myModuleDbKey, new LockValidator(), loader.GetLockCtl());

            // The CAN domain name node itself is always created and attached. Only its two
            // children depend on the controller check below.
            MenueKnoten canDomainNames = CrtFormConnectorKey(FormConnectorEnum.CAN_DOMAIN_NAME, myModuleDbKey,
                new CanTerminationValidater(), loader.GetCanDomainNameCtl());
            
            MenueKnoten abrechnungseinstellungen = CrtFormConnectorBase(FormConnectorEnum.BON_PRINT, myModuleDbKey);

            MenueKnoten externenDienste = CrtFormConnectorBase(FormConnectorEnum.DISPLAY_SETTINGS, myModuleDbKey);

            MenueKnoten externenDpayEintstellungen = CrtFormConnectorBase(FormConnectorEnum.ILLUMINATION, myModuleDbKey);

            MenueKnoten hardwaretest = CrtFormConnectorKey(FormConnectorEnum.KEY_BEHAVIOR, myModuleDbKey, new ModuleValidator(),
                loader.GetModuleCtl());

            MenueKnoten allowedTableRange = CrtFormConnectorKey(FormConnectorEnum.TABLE_SETTINGS, myModuleDbKey,
                new AllowedTableRangeValidator(), loader.GetAllowedTableRangeCtl());
    
            AddFormConnectorToTreeNode(RootFormConnector, starteinstellungen);
            AddFormConnectorToTreeNode(starteinstellungen, modulAuswahl);
            AddFormConnectorToTreeNode(starteinstellungen, canDomainNames);
            // When the CAN domain name controller exists, two children are attached. Both are
            // built with the plain constructor and no validator, and they use the CAN domain name
            // and CAN domain controllers respectively.
            if (loader.GetCanDomainNameCtl() != null){
                AddFormConnectorToTreeNode(canDomainNames, new MenueKnoten(FormConnectorEnum.COMPOSITE_SETTINGS, myModuleDbKey,
                    loader.GetCanDomainNameCtl()));
                AddFormConnectorToTreeNode(canDomainNames, new MenueKnoten(FormConnectorEnum.MODULE_DOMAIN_RELATION, myModuleDbKey,
                    loader.GetCanDomainCtl()));
            }

            AddFormConnectorToTreeNode(starteinstellungen, hardwaretest);

            // The active module is fetched again here. The Ultralight editor node is added only
            // when that module supports Ultralight, and it gets a validator but a null controller.
            if (DataLoaderFactory.Instance.GetActModule().SupportsUltralight())
            {
                AddFormConnectorToTreeNode(
                    starteinstellungen,
                    CrtFormConnectorKey(
                        FormConnectorEnum.ULTRALIGHT_TEMPLATE_EDITOR,
                        myModuleDbKey,
                        new UltralightLayoutValidator(),
                        null));
            }

            // The start settings children are attached in this sequence: module selection, CAN
            // domain names, the key-behavior node, the optional Ultralight editor, locks, table
            // range, bon print, display settings and illumination.
            AddFormConnectorToTreeNode(starteinstellungen, Sperrung);

            // The lock group and global lock children depend on the CAN domain name controller
            // being present, not on their own controllers.
            if (loader.GetCanDomainNameCtl() != null){
                AddFormConnectorToTreeNode(Sperrung, new MenueKnoten(FormConnectorEnum.LOCK_GROUP, myModuleDbKey,
                    loader.GetLockGroupCtl()));

                AddFormConnectorToTreeNode(Sperrung,
                    CrtFormConnectorKey(FormConnectorEnum.GLOBAL_LOCKS, myModuleDbKey, new GlobalLockValidator(), loader.GetGlobalLockCtl()));
            }
            
            AddFormConnectorToTreeNode(starteinstellungen, allowedTableRange);
            AddFormConnectorToTreeNode(starteinstellungen, abrechnungseinstellungen);
            AddFormConnectorToTreeNode(starteinstellungen, externenDienste);

            // The system images node is attached only when the smart image controller exists. The
            // same check gates the article image gallery further down.
            if (loader.GetSmartImageCtl() != null){
                AddFormConnectorToTreeNode(externenDienste,
                    CrtFormConnectorKey(FormConnectorEnum.SYSTEM_IMAGES, myModuleDbKey, new SystemImageValidator(), loader.GetSmartImageCtl()));
            }
            AddFormConnectorToTreeNode(starteinstellungen, externenDpayEintstellungen);

            // ausgabegeraete and dienstReinigung share the device controller and each gets its own
            // DeviceValidator. dienstReinigung is nested under ausgabegeraete below instead of
            // under serviceapp.
            MenueKnoten ausgabegeraete = CrtFormConnectorNullKey(FormConnectorEnum.DEVICES, new DeviceValidator(), loader.GetDeviceCtl());

            MenueKnoten dienstReinigung =
                CrtFormConnectorNullKey(FormConnectorEnum.DEVICES_KEY, new DeviceValidator(), loader.GetDeviceCtl());

            MenueKnoten dienstZapfkopf =
                CrtFormConnectorNullKey(FormConnectorEnum.PORTIONING, new PouringDeviceValidator(), loader.GetPouringDeviceCtl());

            MenueKnoten cashdevice =
                CrtFormConnectorNullKey(FormConnectorEnum.CASHES, new CashValidator(), loader.GetCasheCtl());
                
            // The printer node uses the plain constructor, so it has a controller but no validator
            // and no key.
            MenueKnoten printerDevice =
                new MenueKnoten(FormConnectorEnum.PRINTER, null, loader.GetPrinterCtl());

            MenueKnoten scannerDevice =
                CrtFormConnectorNullKey(FormConnectorEnum.SCANNER, new ScannerValidator(), loader.GetScannerCtl());

            MenueKnoten codeCapDevice = CrtFormConnectorNullKey(FormConnectorEnum.CODE_CAP,
                new CodeCapDeviceValidator(), loader.GetCodeCapDeviceCtl());

            // Both self-service nodes are always created, but they are attached only when the
            // major version is above 47. scannerDevice names them as brothers in either case.
            MenueKnoten selfserviceremotepoint = CrtFormConnectorNullKey(FormConnectorEnum.SELFSERVICE_REMOTE_POINT, new SelfserviceRemotePointValidator(), loader.GetSelfserviceRemotePointCtl());
            MenueKnoten selfservicepoint = CrtFormConnectorNullKey(FormConnectorEnum.SELFSERVICE_POINT, new SelfservicePointValidator(), loader.GetSelfservicePointCtl());
            MenueKnoten serviceapp = CrtFormConnectorBase(FormConnectorEnum.DEVICES_AND_CASHES, null);

            AddFormConnectorToTreeNode(RootFormConnector, serviceapp);
            AddFormConnectorToTreeNode(serviceapp, ausgabegeraete);
            
            AddFormConnectorToTreeNode(ausgabegeraete, dienstReinigung);
            AddFormConnectorToTreeNode(serviceapp, cashdevice);
            AddFormConnectorToTreeNode(serviceapp, printerDevice);
            AddFormConnectorToTreeNode(serviceapp, dienstZapfkopf);
            AddFormConnectorToTreeNode(serviceapp, scannerDevice);
            AddFormConnectorToTreeNode(serviceapp, codeCapDevice);

           // Each brother link is made with its own AddBrother call per direction, so this pair
           // names both sides.
           cashdevice.AddBrother(allowedTableRange);
           allowedTableRange.AddBrother(cashdevice);

            // Example: a major version of 48 adds the self-service group with its two children and
            // the codeCap link. A major version of 47 skips all of that.
            if (DataLoaderFactory.Instance.GetMajorVersion() > 47) 
            {
                MenueKnoten gerateApp = CrtFormConnectorBase(FormConnectorEnum.SELFSERVICE, null);
                AddFormConnectorToTreeNode(serviceapp, gerateApp);
                AddFormConnectorToTreeNode(gerateApp, selfserviceremotepoint);
                AddFormConnectorToTreeNode(gerateApp, selfservicepoint);

                selfservicepoint.AddBrother(codeCapDevice);
                codeCapDevice.AddBrother(selfservicepoint);
            }
            
            // canTemp and canSens are both created here, but the version check below attaches only
            // one of them under circutBoard.
            MenueKnoten hardwareGerate = CrtFormConnectorBase(FormConnectorEnum.SYSTEM_COMPONENTS, null);
            MenueKnoten hardwareGeraet = CrtFormConnectorNullKey(FormConnectorEnum.CAN_NODE_ONLY_DISPLAY,
                new CanNodeValidator(), loader.GetCanNodeCtl());
            MenueKnoten circutBoard = CrtFormConnectorNullKey(FormConnectorEnum.CAN_NODE_NO_DISPLAY,
                new CircuitBoardValidator(), loader.GetCircuitBoardCtl());
            MenueKnoten canTemp = CrtFormConnectorNullKey(FormConnectorEnum.CAN_NODE_TEMP_SENSOR, new CanTempSensorValidator(),
                loader.GetCanTempSensorCtl());
            MenueKnoten canErrInput = CrtFormConnectorNullKey(FormConnectorEnum.CAN_NODE_FAILURE_SENSOR,
                new CanFailureInputValidator(), loader.GetCanFailureInputCtl());
            MenueKnoten canSens = CrtFormConnectorNullKey(FormConnectorEnum.CAN_NODE_SENSOR, new CanSensorValidator(),
                loader.GetCanSensorCtl());
            
            AddFormConnectorToTreeNode(RootFormConnector, hardwareGerate);

            // Two conditions: the side-up station controller must exist, and either the config
            // value (read with true as its second argument) or SideUpErzwingen must be true.
            if (DataLoaderFactory.Instance.GetDataLoader().GetSideUpStationCtl() != null)
            {
                if (ObsaTraConfig.Instance.GetConfigValueBool(ObsaTraConfigEnum.SUPPORT_SIDE_UP_CUP, true) || SideUpErzwingen)
                {
                    MenueKnoten sideUpStation = CrtFormConnectorNullKey(FormConnectorEnum.SIDE_UP_STATION,
                        new SideUpStaionValidator(), loader.GetSideUpStationCtl());

                    AddFormConnectorToTreeNode(hardwareGerate, sideUpStation);
                }
            }
            AddFormConnectorToTreeNode(hardwareGerate, hardwareGeraet);
            AddFormConnectorToTreeNode(hardwareGerate, circutBoard);
            // The CAN domain entity node has no key, no validator and no controller. It is added
            // only when the CAN domain name controller exists.
            if (DataLoaderFactory.Instance.GetDataLoader().GetCanDomainNameCtl() != null)
            {
                MenueKnoten canSensPositions = CrtFormConnectorBase(FormConnectorEnum.CAN_DOMAIN_ENTITYS, null);
                AddFormConnectorToTreeNode(hardwareGerate, canSensPositions);
            }
            
            // The beverage line node uses the tap key controller. The flow counter, valve and
            // empty indicator nodes hang below it.
            MenueKnoten beverageLine = CrtFormConnectorNullKey(FormConnectorEnum.BEVERAGE_LINES, new BeverageLineValidator(),
                loader.GetTapKeyCtl());

            AddFormConnectorToTreeNode(hardwareGerate, beverageLine);

            MenueKnoten flowCount = CrtFormConnectorNullKey(FormConnectorEnum.FLOW_COUNTER, new FlowCounterValidator(),
                loader.GetFlowCounterCtl());
            MenueKnoten valve = CrtFormConnectorNullKey(FormConnectorEnum.VALVES_AND_TAPS, new ValveValidator(), loader.GetValveCtl());
            MenueKnoten emptyIndicatorCtl = CrtFormConnectorNullKey(FormConnectorEnum.EMPTY_INDICATOR, new EmptyIndicatorValidator(),
                loader.GetEmptyIndicatorCtl());

            AddFormConnectorToTreeNode(beverageLine, flowCount);
            AddFormConnectorToTreeNode(beverageLine, valve);
            AddFormConnectorToTreeNode(beverageLine, emptyIndicatorCtl);

            // The autocleaning group depends only on the config controller being non-null. Its
            // program child is added even if the program controller is null.
            if (loader.GetAutoCleanerConfigCtl() != null)
            {
                MenueKnoten cleaningTowerConnector = CrtFormConnectorBase(FormConnectorEnum.AUTOCLEANING, null );
                MenueKnoten cleaningTowerDefinitionCtl = CrtFormConnectorNullKey(FormConnectorEnum.AUTOCLEANING_CONFIG,
                    new AutoCleanerConfigValidator(), loader.GetAutoCleanerConfigCtl());
                MenueKnoten cleaningTowerProgrammCtl = CrtFormConnectorNullKey(FormConnectorEnum.AUTOCLEANING_PROGRAM,
                    new AutoCleaningProgramValidator(), loader.GetAutoCleaningProgramCtl());

                AddFormConnectorToTreeNode(hardwareGerate, cleaningTowerConnector);
                AddFormConnectorToTreeNode(cleaningTowerConnector, cleaningTowerDefinitionCtl);
                AddFormConnectorToTreeNode(cleaningTowerConnector, cleaningTowerProgrammCtl);
            }

            // The tilting station, pressure controller and tap start venting nodes each follow the
            // same pattern: created and attached under the system components node only when their
            // controller is non-null.
            if (loader.GetTiltingStationCtl() != null)
            {
                MenueKnoten tiltingStationCtl = CrtFormConnectorNullKey(FormConnectorEnum.TILTING_STATION,
                        new TiltingStationValidator(), loader.GetTiltingStationCtl());

                AddFormConnectorToTreeNode(hardwareGerate, tiltingStationCtl);
            }

            if (loader.GetPressureControllerCtl() != null)
            {
                MenueKnoten pressureControllerCtl = CrtFormConnectorNullKey(FormConnectorEnum.PRESSURE_CONTROLLER,
                        new PrerssureControllerValidator(), loader.GetPressureControllerCtl());

                AddFormConnectorToTreeNode(hardwareGerate, pressureControllerCtl);
            }

            if (loader.GetTapStartVentingCtl() != null)
            {
                MenueKnoten tapStartVentingCtl = CrtFormConnectorNullKey(FormConnectorEnum.TAP_START_VENTING,
                        new TapStartVentingValidator(), loader.GetTapStartVentingCtl());

                AddFormConnectorToTreeNode(hardwareGerate, tapStartVentingCtl);
            }

            MenueKnoten scaleApp = CrtFormConnectorBase(FormConnectorEnum.WEIGHING_EQUIPMENT, null);
            AddFormConnectorToTreeNode(hardwareGerate, scaleApp);

            // balkenwaage uses a ScaleValidator with the scale controller, just as
            // scalesAusgabefluesse does below.
            MenueKnoten balkenwaage = CrtFormConnectorNullKey(FormConnectorEnum.SCALES, new ScaleValidator(), loader.GetScaleCtl());
            MenueKnoten EsmPoller = CrtFormConnectorNullKey(FormConnectorEnum.SCALE_DOORS, new ScaleDoorValidator(), loader.GetScaleDoorCtl());

            MenueKnoten ScaleDoorSensorCtl =
                CrtFormConnectorNullKey(FormConnectorEnum.SCALE_DOOR_SENSORS, new ScaleDoorSensorValidator(), loader.GetScaleDoorSensorCtl());

            AddFormConnectorToTreeNode(scaleApp, balkenwaage);
            AddFormConnectorToTreeNode(scaleApp, EsmPoller);
            AddFormConnectorToTreeNode(scaleApp, ScaleDoorSensorCtl);

            // Example: a major version of 62 attaches canTemp and 63 attaches canSens. The node
            // not chosen stays out of the tree, so FindKnoten cannot return it.
            if (DataLoaderFactory.Instance.GetMajorVersion() < 63)
            {
                AddFormConnectorToTreeNode(circutBoard, canTemp);
            }
            else
            {
                AddFormConnectorToTreeNode(circutBoard, canSens);
            }
            AddFormConnectorToTreeNode(circutBoard, canErrInput);

            MenueKnoten designer = new MenueKnoten(FormConnectorEnum.BASIC_DATA, null);
            // This node uses the global settings controller without a validator. Its three
            // children below use the same controller, each with a GlobalSettingsValidator.
            MenueKnoten language = new MenueKnoten(FormConnectorEnum.GLOBAL_SETTINGS, null, loader.GetGlobalSettingsCtl());
            MenueKnoten billingAccountCtl = CrtFormConnectorKey(FormConnectorEnum.BILLING_SETTINGS, new DBKey(defaultStr),
                new BillingSettingValidator(), loader.GetBillingSettingCtl());
            MenueKnoten shift = new MenueKnoten(FormConnectorEnum.LOCATION_SETTINGS, new DBKey(defaultStr));
            MenueKnoten payment = new MenueKnoten(FormConnectorEnum.CURRENCY, new DBKey(defaultStr));
            MenueKnoten email = new MenueKnoten(FormConnectorEnum.MAIL_SETTING, null);
            MenueKnoten emailAccount = CrtFormConnectorNullKey(FormConnectorEnum.MAIL_ACCOUNT, new EmailAccountValidator(),
                loader.GetEmailAccountCtl());
            MenueKnoten emailRecipient = new MenueKnoten(FormConnectorEnum.MAIL_RECIPIENT, null, new EmailRecipientValidator(),
                loader.GetEmailRecipientCtl());
            
            MenueKnoten benutzerverwaltung = new MenueKnoten(FormConnectorEnum.KEYS_AND_USER, null);
            
            MenueKnoten benutzer = new MenueKnoten(FormConnectorEnum.USER, null, loader.GetUserCtl());
            MenueKnoten benutzergruppe = new MenueKnoten(FormConnectorEnum.USER_GROUPS, null, new UserGroupValidator(), loader.GetUserGroupCtl());
            MenueKnoten benutzerrechte = new MenueKnoten(FormConnectorEnum.KEY_CODES, null);
            MenueKnoten artikel = new MenueKnoten(FormConnectorEnum.DRINK_ARTICLE, null, loader.GetDrinkArticleCtl());
            MenueKnoten getraenkeArten = new MenueKnoten(FormConnectorEnum.ARTICLE_TABLE, null);

            MenueKnoten preisgruppen = new MenueKnoten(FormConnectorEnum.RCS_PRODUCT, null, loader.GetRcdArticleCtl());

            // Both scale-cargo nodes use the scale controller. scales is nested under
            // scalesAusgabefluesse and the two are made brothers of each other further down.
            MenueKnoten scalesAusgabefluesse = CrtFormConnectorNullKey(FormConnectorEnum.SCALES_CARGO, new ScaleValidator(), loader.GetScaleCtl());
            MenueKnoten scales = CrtFormConnectorNullKey(FormConnectorEnum.GENERAL_CARGO, new ScaleValidatorGeneralCargo(), loader.GetScaleCtl());

            MenueKnoten ScaleArticleGroups = new MenueKnoten(FormConnectorEnum.SCALES_BASIC_SETTINGS, null);
            // The optional argument sets ScaleArticleGroups as parent here. Attaching the node
            // under scalesAusgabefluesse below then calls SetParent again with that node.
            MenueKnoten scaleArticleGroupContentPools = CrtFormConnectorNullKey(FormConnectorEnum.OPEN_CARGO,
                new ContainerScalePoolValidator(), loader.GetContainerScalePoolCtl(), ScaleArticleGroups
            );

            MenueKnoten codeCabKey = CrtFormConnectorKey(FormConnectorEnum.CODE_CAP_KEY, new DBKey(defaultStr),
                new CodeCapKeyValidator(), loader.GetCodeCapKeyCtl());
            
            MenueKnoten globaleEinstellungenAllgemein = CrtFormConnectorKey(FormConnectorEnum.USER_SETTINGS, new DBKey(defaultStr),
                new GlobalSettingsValidator(), loader.GetGlobalSettingsCtl());

            MenueKnoten globaleEinstellungenAusgabe = CrtFormConnectorKey(FormConnectorEnum.ACCOUNTING_PERIODS, new DBKey(defaultStr),
                new GlobalSettingsValidator(), loader.GetGlobalSettingsCtl());

            MenueKnoten globaleEinstellungenIDENT = CrtFormConnectorKey(FormConnectorEnum.TIME_LIMITS, new DBKey(defaultStr),
                new GlobalSettingsValidator(), loader.GetGlobalSettingsCtl());

            // The article views differ only in the type filter given to DrinkArticleValidator. The
            // first three pass explicit DrinkArticleTypeEnum arrays, while artikel_alle passes
            // none.
            MenueKnoten artikel_Bier = CrtFormConnectorNullKey(FormConnectorEnum.ARTICLE_KNOWN, new DrinkArticleValidator(new[] { DrinkArticleTypeEnum.KNOWN }), loader.GetDrinkArticleCtl());
            MenueKnoten artikel_Softdrinks = CrtFormConnectorNullKey(FormConnectorEnum.ARTICLE_UNKNOWN, new DrinkArticleValidator(new[] { DrinkArticleTypeEnum.UNKNOWN, DrinkArticleTypeEnum.NOT_ASSIGNED }), loader.GetDrinkArticleCtl());
            MenueKnoten artikel_FremdTransferApp = CrtFormConnectorNullKey(FormConnectorEnum.ARTICLE_IGNORED, new DrinkArticleValidator(new[] { DrinkArticleTypeEnum.IGNORED }), loader.GetDrinkArticleCtl());
            MenueKnoten artikel_alle = CrtFormConnectorNullKey(FormConnectorEnum.ARTICLE_ALL, new DrinkArticleValidator(), loader.GetDrinkArticleCtl());

            // The product key list uses the shared module key, unlike the other designer children,
            // which have a null key or a default key.
            MenueKnoten tap = CrtFormConnectorKey(FormConnectorEnum.PRODUCT_KEY_LIST, myModuleDbKey, new KeyValidator(), loader.GetKeyCtl());
            MenueKnoten ausgabefluesse = CrtFormConnectorNullKey(FormConnectorEnum.TAPPOOL, new TapPoolValidator(), loader.GetTapPoolCtl());

            AddFormConnectorToTreeNode(RootFormConnector, designer);
            AddFormConnectorToTreeNode(designer, language);
            AddFormConnectorToTreeNode(language, globaleEinstellungenAllgemein);
            AddFormConnectorToTreeNode(language, globaleEinstellungenIDENT);
            AddFormConnectorToTreeNode(language, globaleEinstellungenAusgabe);
            AddFormConnectorToTreeNode(language, billingAccountCtl);
            AddFormConnectorToTreeNode(language, shift);
            AddFormConnectorToTreeNode(language, payment);
            AddFormConnectorToTreeNode(language, email);
            AddFormConnectorToTreeNode(email, emailAccount);
            AddFormConnectorToTreeNode(email, emailRecipient);

            AddFormConnectorToTreeNode(designer, benutzerverwaltung);
            AddFormConnectorToTreeNode(benutzerverwaltung, benutzer);
            AddFormConnectorToTreeNode(benutzerverwaltung, benutzergruppe);
            AddFormConnectorToTreeNode(benutzerverwaltung, benutzerrechte);
            AddFormConnectorToTreeNode(designer, artikel);
            AddFormConnectorToTreeNode(artikel, artikel_Bier);
            AddFormConnectorToTreeNode(artikel, artikel_Softdrinks);
            AddFormConnectorToTreeNode(artikel, artikel_FremdTransferApp);
            
            AddFormConnectorToTreeNode(artikel, artikel_alle);
            AddFormConnectorToTreeNode(artikel, getraenkeArten);

            if (DataLoaderFactory.Instance.GetDataLoader().GetSmartImageCtl() != null)
            {
                AddFormConnectorToTreeNode(artikel, CrtFormConnectorBase(FormConnectorEnum.ARTICLE_IMAGE_GALERY, null));
            }

            // The controller is fetched once and passed to both child nodes. The parent group node
            // is built without a controller.
            var drinkArticleGroupCtl = DataLoaderFactory.Instance.GetDataLoader().GetDrinkArticleGroupsCtl();
            if (drinkArticleGroupCtl != null)
            {
                var drinkArticleGroupsConnector = CrtFormConnectorBase(FormConnectorEnum.DRINK_ARTICLE_GROUP, null);
                AddFormConnectorToTreeNode(artikel, drinkArticleGroupsConnector);

                AddFormConnectorToTreeNode(
                    drinkArticleGroupsConnector,
                    new MenueKnoten(FormConnectorEnum.DRINK_ARTICLE_BEVERAGE_GROUP, null, drinkArticleGroupCtl));

                AddFormConnectorToTreeNode(
                    drinkArticleGroupsConnector,
                    new MenueKnoten(FormConnectorEnum.DRINK_ARTICLE_GROUP_PRODUCT, null, drinkArticleGroupCtl));
            }

            AddFormConnectorToTreeNode(designer, ausgabefluesse);

            AddFormConnectorToTreeNode(designer, tap);

            AddFormConnectorToTreeNode(designer, preisgruppen);

            AddFormConnectorToTreeNode(designer, scalesAusgabefluesse);
            AddFormConnectorToTreeNode(scalesAusgabefluesse, scales);
            AddFormConnectorToTreeNode(scalesAusgabefluesse, scaleArticleGroupContentPools);

            AddFormConnectorToTreeNode(designer, codeCabKey);

            // scales and scalesAusgabefluesse name each other, besides their parent-child
            // relation.
            scales.AddBrother(scalesAusgabefluesse);
            scalesAusgabefluesse.AddBrother(scales);

            hardwaretest.AddBrother(modulAuswahl);

            // Each of the four article views names the other three as brothers.
            artikel_Bier.AddBrother(artikel_alle);
            artikel_Bier.AddBrother(artikel_Softdrinks);
            artikel_Bier.AddBrother(artikel_FremdTransferApp);
            artikel_Softdrinks.AddBrother(artikel_alle);
            artikel_Softdrinks.AddBrother(artikel_Bier);
            artikel_Softdrinks.AddBrother(artikel_FremdTransferApp);
            artikel_FremdTransferApp.AddBrother(artikel_alle);
            artikel_FremdTransferApp.AddBrother(artikel_Softdrinks);
            artikel_FremdTransferApp.AddBrother(artikel_Bier);
            artikel_alle.AddBrother(artikel_Bier);
            artikel_alle.AddBrother(artikel_Softdrinks);
            artikel_alle.AddBrother(artikel_FremdTransferApp);

            // Only circutBoard calls AddBrother here. None of the three nodes it names calls
            // AddBrother with circutBoard.
            circutBoard.AddBrother(ausgabegeraete);
            circutBoard.AddBrother(dienstZapfkopf);
            circutBoard.AddBrother(valve);

            // tap, valve and flowCount each name the other members of the set tap, valve,
            // flowCount, emptyIndicatorCtl and ausgabefluesse. emptyIndicatorCtl and
            // ausgabefluesse add no brothers here.
            tap.AddBrother(valve);
            tap.AddBrother(emptyIndicatorCtl);
            tap.AddBrother(flowCount);
            tap.AddBrother(ausgabefluesse);

            valve.AddBrother(tap);
            valve.AddBrother(emptyIndicatorCtl);
            valve.AddBrother(flowCount);
            valve.AddBrother(ausgabefluesse);

            flowCount.AddBrother(valve);
            flowCount.AddBrother(emptyIndicatorCtl);
            flowCount.AddBrother(tap);
            flowCount.AddBrother(ausgabefluesse);

            cashdevice.AddBrother(globaleEinstellungenAllgemein);
            cashdevice.AddBrother(globaleEinstellungenAusgabe);
            cashdevice.AddBrother(modulAuswahl);
            globaleEinstellungenAllgemein.AddBrother(cashdevice);
            globaleEinstellungenAusgabe.AddBrother(cashdevice);

            modulAuswahl.AddBrother(hardwaretest);
            modulAuswahl.AddBrother(cashdevice);

            globaleEinstellungenIDENT.AddBrother(globaleEinstellungenAusgabe);
            globaleEinstellungenAusgabe.AddBrother(globaleEinstellungenIDENT);

            ausgabegeraete.AddBrother(hardwareGeraet);
            hardwareGeraet.AddBrother(ausgabegeraete);

            // scannerDevice names the self-service nodes, including when the version check left
            // them out of the tree.
            scannerDevice.AddBrother(selfservicepoint);
            scannerDevice.AddBrother(selfserviceremotepoint);

            return RootFormConnector;
        }

        /// <summary>
        /// Works on the visibility filter in pre-order. A node's SichtbareKinder list is cleared
        /// and refilled only when that node is the root or has itself been judged visible. A hidden
        /// child's subtree is not visited, so its lists keep their earlier content, but
        /// AlleKnoten(true) never reaches them through the root. Returns only the root's visible
        /// direct children, not a flattened list.
        /// </summary>
        public List<MenueKnoten> SichtbarenBaumAufbauen(ShowTreeNodeState showTreeNodeState)
        {
            //this is Prewalk
            void Recursive(MenueKnoten fc)
            {
                fc.SichtbareKinder.Clear();

                foreach (MenueKnoten child in fc.TreeChilds)
                {
                    if (IstSichtbar(child, showTreeNodeState))
                    {
                        fc.SichtbareKinder.Add(child);
                        Recursive(child);
                    }
                }
            }

            List<MenueKnoten> list = new List<MenueKnoten>();
            // Before CrtFormConnectorTree has run, the result is an empty list.
            if (RootFormConnector == null)
            {
                return list;
            }

            Recursive(RootFormConnector);
            list.AddRange(RootFormConnector.SichtbareKinder);

            return list;
        }

        /// <summary>
        /// With any state other than ALL, a node is shown if it or any node below it is marked
        /// always-shown and passes the user-level check, whatever findings it has. Otherwise
        /// WARING, ERROR and INFO look for a finding on the node or below it, and every other state
        /// applies only the user-level check.
        /// </summary>
        private bool IstSichtbar(MenueKnoten formConnector, ShowTreeNodeState showTreeNodeState)
        {
            if (showTreeNodeState != ShowTreeNodeState.ALL && ContainsAlwaysShownInQualityFilter(formConnector))
            {
                return true;
            }

            switch (showTreeNodeState)
            {
                case ShowTreeNodeState.WARING:
                    // Under the quality filters the user level is not checked here, only whether
                    // the node or a node below it reports a finding.
                    return formConnector.HasWarning(true);

                case ShowTreeNodeState.ERROR:
                    return formConnector.HasError(true);

                case ShowTreeNodeState.INFO:
                    return formConnector.HasInfo(true);

                default:
                    return IsVisible(formConnector.FormConnectorEnum, taltanorUserLevel);
            }
        }

        /// <summary>
        /// Validates the complete tree
        /// </summary>
        public void ValidateTree()
        {
            //this is Postwalk
            void Recursive(MenueKnoten fc)
            {
                foreach (MenueKnoten child in fc.TreeChilds)
                {
                    Recursive(child);
                }

                fc.ValidateTreeNode();
            }

            foreach (MenueKnoten knoten in RootFormConnector.TreeChilds)
            {
                Recursive(knoten);
            }
        }

        /// <summary>
        /// Sucht im Menübaum nach einer bestimmten FormConnector-Aktion
        /// </summary>
        /// <param name="gesucht">Objekt das gesucht werden soll</param>
        /// <returns>Nach Objekt suchender Knoten odert null</returns>
        public MenueKnoten FindKnoten(FormConnectorEnum gesucht)
        {
            MenueKnoten Search(MenueKnoten fc)
            {
                if (fc.FormConnectorEnum == gesucht)
                    return fc;

                foreach (MenueKnoten child in fc.TreeChilds)
                {
                    MenueKnoten suche = Search(child);

                    if (suche != null)
                    {
                        return suche;
                    }
                }

                return null;
            }

            if (RootFormConnector != null)
                return Search(RootFormConnector);
            
            return null;
        }

        /// <summary>
        /// Gibt eine Liste aller Knoten im Menübaum mit der angegebenen Tiefenreihenfolge zurück
        /// </summary>
        /// <param name="nurSichtbare">Wenn auf true gesetzt sind nur die aktuell sichtbaren enthalten</param>
        /// <returns>Quasi die komplette Baumstruktur</returns>
        public IEnumerable<MenueKnoten> AlleKnoten(bool nurSichtbare = true)
        {
            IEnumerable<MenueKnoten> Recursive(MenueKnoten fc)
            {
                IEnumerable<MenueKnoten> children = nurSichtbare ? fc.SichtbareKinder : fc.TreeChilds;
                foreach (MenueKnoten child in children)
                {
                    yield return child;
                    foreach (MenueKnoten r in Recursive(child))
                    {
                        yield return r;
                    }
                }
            }

            return RootFormConnector == null ? new List<MenueKnoten>() : Recursive(RootFormConnector);
        }

        /// <summary>
        /// Walks every node, including hidden ones. A null list expands all nodes. Otherwise a node
        /// is collapsed exactly when its enum is in the list. Example: a list holding only DEVICES
        /// collapses that node and expands all others.
        /// </summary>
        public void Aufklappen(List<FormConnectorEnum> nichtAufgeklappt)
        {
            foreach (MenueKnoten item in AlleKnoten(false))
            {
                item.IstAufgeklappt = nichtAufgeklappt == null || !nichtAufgeklappt.Contains(item.FormConnectorEnum);
            }
        }

        /// <summary>
        /// Walks only the currently visible nodes, so a collapsed node that is hidden by the filter
        /// is not reported. Passing the result back to Aufklappen leaves such hidden nodes
        /// expanded.
        /// </summary>
        public List<FormConnectorEnum> GetCollapsedFormConnectorEnums()
        {
            List<FormConnectorEnum> result = new List<FormConnectorEnum>();
            foreach (MenueKnoten item in AlleKnoten())
            {
                if (!item.IstAufgeklappt)
                {
                    result.Add(item.FormConnectorEnum);
                }
            }
            return result;
        }

        /// <summary>
        /// Walks the full tree children, not the visible ones. An always-shown node counts only if
        /// it also passes IsVisible for the stored user level.
        /// </summary>
        private bool ContainsAlwaysShownInQualityFilter(MenueKnoten formConnector)
        {
            if (MuxFormConnector.IsAlwaysShownInQualityFilter(formConnector.FormConnectorEnum) && IsVisible(formConnector.FormConnectorEnum, taltanorUserLevel))
            {
                return true;
            }

            foreach (MenueKnoten node in formConnector.TreeChilds)
            {
                if (ContainsAlwaysShownInQualityFilter(node))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Looks up the enum's integer value in the configured table. ShowAnyway forces visibility,
        /// and an enum with no entry is always visible. Otherwise the level must reach
        /// LevelVisible. Example: with LevelVisible 2, a level whose value is 1 hides the node and
        /// a value of 2 shows it. The parameter is used here, not the field.
        /// </summary>
        internal bool IsVisible(FormConnectorEnum formConnectorEnum, TaltanorUserLevel taltanorUserLevel)
        {
            if (ObsaTraConfig.Instance.FormLevelVisibleMenueEntrys.ContainsKey((int)formConnectorEnum))
            {
                TaltanorMenueTreeEntryState mte = ObsaTraConfig.Instance.FormLevelVisibleMenueEntrys[(int)formConnectorEnum];
                if (mte.ShowAnyway)
                {
                    return true;
                }

                return (int)taltanorUserLevel >= mte.LevelVisible;
            }
            else //Keine Sichtbarkeit gegeben
            {
                return true;
            }
        }

        /// <summary>
        /// Builds a node with a null key plus the given validator and controller. SetParent is
        /// called even when no parent is passed, which hands it null.
        /// </summary>
        private MenueKnoten CrtFormConnectorNullKey(FormConnectorEnum formConnectorEnum, TaltanorValidator validater, SmartProductCtl smartProductCtl,
                                                    MenueKnoten formConnectorParent = null)
        {
            MenueKnoten fc = new MenueKnoten(formConnectorEnum, null, validater, smartProductCtl);
            fc.SetParent(formConnectorParent);

            return fc;
        }

        private MenueKnoten CrtFormConnectorKey(FormConnectorEnum formConnectorEnum, DBKey dbkey, TaltanorValidator validater, SmartProductCtl smartProductCtl,
                                                MenueKnoten formConnectorParent = null)
        {
            MenueKnoten fc = new MenueKnoten(formConnectorEnum, dbkey, validater, smartProductCtl);
            fc.SetParent(formConnectorParent);
            return fc;
        }

        /// <summary>
        /// Builds a node with only an enum and a key: no validator, no controller, and no SetParent
        /// call.
        /// </summary>
        private MenueKnoten CrtFormConnectorBase(FormConnectorEnum formConnectorEnum, DBKey dbkey)
        {
            MenueKnoten fc = new MenueKnoten(formConnectorEnum, dbkey);
            return fc;
        }

        //nachträglich stelle im tree setzen
        private void AddFormConnectorToTreeNode(MenueKnoten formConnectorParent, MenueKnoten formConnector)
        {
            formConnector.SetParent(formConnectorParent);
            formConnectorParent.AddTreeChild(formConnector);

            MenuCategoryEnum catParent = MuxMenuCategory.GetCategory(formConnectorParent.FormConnectorEnum);
            MenuCategoryEnum catChild = MuxMenuCategory.GetCategory(formConnector.FormConnectorEnum);

            if (catParent != MenuCategoryEnum.NONE && catChild != catParent)
            {
                LogWriter.Instance.Log(MessageType.ERROR,
                    "MuxMenuCategory: " + formConnector.FormConnectorEnum + " steht dort unter " + catChild + ", hängt im Menübaum aber unter " +
                    formConnectorParent.FormConnectorEnum + " (" + catParent + ")");
            }
        }
    }
}

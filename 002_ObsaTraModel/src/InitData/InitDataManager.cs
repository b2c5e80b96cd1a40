/*
 * Creates and pre-fills new model objects such as sensors, valves, keys, counters and scales.
 * Defaults come either from a remembered template or from the type's initializer FirstInit.
 * Templates are stored per runtime type and subtype key by AlterDataManager, which creates a
 * template the first time a type and subtype is seen and merges later objects into it. Most create
 * methods then place the new object on the next free CAN node and number. Initializers are found
 * by scanning the assembly once and registering each by its target types.
 */
using ObsaTra.DataManager;
using ObsaTra.Model.Components;
using ObsaTra.Model.Data;
using ObsaTra.Model.Mux;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObsaTra.Model.InitData
{
    internal class InitDataManager
    {
        /// <summary>
        /// Holds one template per (runtime type, subtype key); the subtype key can be an enum value
        /// or null. ValueTuple equality compares the object part with Equals, so boxed enums of
        /// equal value find the same entry.
        /// </summary>
        private readonly Dictionary<(Type type, object subtypeKey), SmartProduct> templates = new Dictionary<(Type, object), SmartProduct>();

        /// <summary>
        /// These act as the starting point for InitNextCanSensor(moduleNr, mainType).
        /// RememberLastSensorType changes them only when a new sensor template is stored, not when
        /// an existing one is updated; Reset does not touch them.
        /// </summary>
        private SensorTypeEnum lastTempSensorTypeEnum = SensorTypeEnum.TEMPERATURE_TF_130;
        private SensorTypeEnum lastPressureSensorTypeEnum = SensorTypeEnum.PRESSURE_HU_505_4;
        private SensorTypeEnum lastLeftoverSensorTypeEnum = SensorTypeEnum.CURRENT_CONSUMPTION;

        /// <summary>
        /// Holds the last key given to AlterDataManager whose Type is in
        /// MuxKey.GetValidKeyTypeEnums(); Reset sets it back to null.
        /// </summary>
        internal Key LastInsertKey { get; private set; }

        /// <summary>
        /// The manager belongs to the data loader currently returned by the factory. Access without
        /// a loaded configuration throws InvalidOperationException.
        /// </summary>
        public static InitDataManager Instance
        {
            get
            {
                DataLoader dataLoader = DataLoaderFactory.Instance.GetDataLoader();
                if (dataLoader == null)
                {
                    throw new InvalidOperationException("InitDataManager: Es ist keine Konfiguration geladen.");
                }

                return dataLoader.InitDataManager;
            }
        }

        internal void Reset()
        {
            LogWriter.Instance.Log(MessageType.INFO, "Reset InitDataManager");
            templates.Clear();
            LastInsertKey = null;
        }

        private void SetLastInsertKey(Key key)
        {
            if (MuxKey.GetValidKeyTypeEnums().Contains(key.Type))
            {
                LastInsertKey = key;
            }
        }

        /// <summary>
        /// The initializer is looked up by the exact runtime type. A type with no registered
        /// initializer is logged as serious and then throws.
        /// </summary>
        public void InitSmartProduct(SmartProduct smartProduct)
        {
            InitializerSmartProduct initializer = GetInitialize(smartProduct.GetType());
            if (initializer == null)
            {
                LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "Missing InitializerSmartProduct for " + smartProduct.GetType().ToString());
                throw new Exception("Missing InitializerSmartProduct for " + smartProduct.GetType().ToString());
            }
            InitSmartProduct(initializer, smartProduct);
        }

        /// <summary>
        /// Resolves a main type to the last concrete type stored, e.g. PRESSURE gives
        /// PRESSURE_HU_505_4 until a template with another pressure sensor type is stored.
        /// </summary>
        internal CanSensor InitNextCanSensor(short moduleNr, SensorMainType mainType)
        {
            return InitNextCanSensor(moduleNr, GetLastSensorTypeEnum(mainType));
        }

        /// <summary>
        /// Every main type other than TEMPERATURE and PRESSURE shares one remembered type.
        /// </summary>
        private SensorTypeEnum GetLastSensorTypeEnum(SensorMainType mainType)
        {
            switch (mainType)
            {
                case SensorMainType.TEMPERATURE: return lastTempSensorTypeEnum;
                case SensorMainType.PRESSURE: return lastPressureSensorTypeEnum;
                default: return lastLeftoverSensorTypeEnum;
            }
        }

        /// <summary>
        /// The new sensor gets Id int.MinValue so InitCanSensor does not skip it. Defaults are
        /// applied before the CAN node is forecast.
        /// </summary>
        internal CanSensor InitNextCanSensor(short moduleNr, SensorTypeEnum sensorTypeEnum)
        {
            InitializerSensor initializer = new InitializerSensor();

            CanSensor canSensor = new CanSensor(moduleNr, int.MinValue);
            InitCanSensor(canSensor, sensorTypeEnum);
            initializer.ForecastNextCanNode(canSensor);

            return canSensor;
        }

        /// <summary>
        /// Objects with a real Id are left untouched. The template lookup uses the sensor's runtime
        /// type and the requested sensor type, and FirstInit receives that type when no template
        /// exists.
        /// </summary>
        private void InitCanSensor(CanSensor argCanSensor, SensorTypeEnum sensorTypeEnum)
        {
            if (argCanSensor.Id != int.MinValue)
            {
                return;
            }

            InitializerSensor initializer = new InitializerSensor();
            SmartProduct template = GetTemplate(argCanSensor.GetType(), sensorTypeEnum);
            if (template != null)
            {
                initializer.NextInit(argCanSensor, template);
            }
            else
            {
                initializer.FirstInit(argCanSensor, sensorTypeEnum);
            }
        }

        /// <summary>
        /// Classification follows MuxCanSensor, and anything neither temperature nor pressure
        /// counts as leftover.
        /// </summary>
        private void RememberLastSensorType(CanSensor argCanSensor)
        {
            if (MuxCanSensor.IsTemperature(argCanSensor))
            {
                lastTempSensorTypeEnum = argCanSensor.SensorTypeEnum;
            }
            else if (MuxCanSensor.IsPressure(argCanSensor))
            {
                lastPressureSensorTypeEnum = argCanSensor.SensorTypeEnum;
            }
            else
            {
                lastLeftoverSensorTypeEnum = argCanSensor.SensorTypeEnum;
            }
        }

        /// <summary>
        /// The length check uses the untrimmed text. With a limit of 5, "Cold tap" becomes "Cold "
        /// and then "Cold"; a description at or under the limit is kept as given. A null or blank
        /// description leaves the name set by initialization.
        /// </summary>
        internal Valve InitNextValve(short moduleNr, ValveTypeEnum valveTypeEnum, string description = null)
        {
            InitializerValve initializer = new InitializerValve();

            Valve valve = new Valve(moduleNr);
            InitValve(valve, valveTypeEnum);
            initializer.ForecastNextCanNode(valve);
            if (!string.IsNullOrWhiteSpace(description))
            {
                int maxDescriptionTxtLengthShort = DataLoaderFactory.Instance.TaltanorBasicSettings.MaxDescriptionTxtLengthShort;
                valve.Name = description.Length > maxDescriptionTxtLengthShort ? description.Substring(0, maxDescriptionTxtLengthShort).TrimEnd() : description;
            }

            return valve;
        }

        /// <summary>
        /// When a scale is given, the forecast node and number are replaced with the scale's own,
        /// so the door valve sits on the scale's position; without one the forecast stays.
        /// </summary>
        internal Valve InitNextDoorValve(short moduleNr, Scale scale, string doorDescription)
        {
            Valve valve = InitNextValve(moduleNr, ValveTypeEnum.POWER_LOCKED, doorDescription);
            if (scale != null)
            {
                valve.SetCanNode(scale.CanNode);
                valve.Number = scale.Number;
            }

            return valve;
        }

        /// <summary>
        /// The value returned by Check is used both as the template key and, on the FirstInit path,
        /// as the valve Type, which is set before FirstInit runs.
        /// </summary>
        internal void InitValve(Valve argValve, ValveTypeEnum valveTypeEnum)
        {
            if (argValve.Id != int.MinValue)
            {
                return;
            }

            InitializerValve initializer = new InitializerValve();
            valveTypeEnum = initializer.Check(valveTypeEnum);
            SmartProduct template = GetTemplate(argValve.GetType(), valveTypeEnum);
            if (template != null)
            {
                initializer.NextInit(argValve, template);
            }
            else
            {
                argValve.Type = valveTypeEnum;
                initializer.FirstInit(argValve);
            }
        }

        /// <summary>
        /// ForecastType must run before the lookup because the template is keyed by argKey.Type.
        /// Only the template path uses nextSequenceNr, and the passed instance is returned.
        /// </summary>
        internal Key InitKey(Key argKey, int nextSequenceNr)
        {
            if (argKey.Id != int.MinValue)
            {
                return argKey;
            }

            InitializerKey initializer = new InitializerKey();
            initializer.ForecastType(argKey);

            Key template = GetTemplate(argKey.GetType(), argKey.Type) as Key;

            if (template != null)
            {
                initializer.NextInit(argKey, template, nextSequenceNr);
            }
            else
            {
                initializer.FirstInit(argKey);
            }

            return argKey;
        }

        /// <summary>
        /// Goes through the shared template-or-defaults path, then places the counter relative to
        /// the beverage line.
        /// </summary>
        internal FlowCounter InitFlowCounter(short moduleNr, BeverageLine beverageLine)
        {
            InitializerFlowCounter initializer = new InitializerFlowCounter();
            FlowCounter flowCounter = new FlowCounter(moduleNr);
            InitSmartProduct(initializer, flowCounter);

            initializer.ForecastNextCanNode(flowCounter, beverageLine);

            return flowCounter;
        }

        /// <summary>
        /// Uses the long description limit, whereas valves use MaxDescriptionTxtLengthShort;
        /// truncation works as in InitNextValve.
        /// </summary>
        internal EmptyIndicator InitEmptyIndicator(short moduleNr, BeverageLine beverageLine, string description = null)
        {
            InitializerEmptyIndicator initializer = new InitializerEmptyIndicator();
            EmptyIndicator emptyIndicator = new EmptyIndicator(moduleNr);
            InitSmartProduct(initializer, emptyIndicator);

            initializer.ForecastNextCanNode(emptyIndicator, beverageLine);
            if (!string.IsNullOrWhiteSpace(description))
            {
                int maxDescriptionTxtLength = DataLoaderFactory.Instance.TaltanorBasicSettings.MaxDescriptionTxtLength;
                emptyIndicator.Name = description.Length > maxDescriptionTxtLength ? description.Substring(0, maxDescriptionTxtLength).TrimEnd() : description;
            }

            return emptyIndicator;
        }

        /// <summary>
        /// The line's default name replaces any name from initialization.
        /// </summary>
        internal FlowCounter InitLineFlowCounter(BeverageLine beverageLine)
        {
            FlowCounter flowCounter = InitFlowCounter(beverageLine.ModuleNr, beverageLine);
            flowCounter.Name = beverageLine.GetDefaultElementName();
            return flowCounter;
        }

        internal EmptyIndicator InitLineEmptyIndicator(BeverageLine beverageLine)
        {
            EmptyIndicator emptyIndicator = InitEmptyIndicator(beverageLine.ModuleNr, beverageLine, null);
            emptyIndicator.Name = beverageLine.GetDefaultElementName();
            return emptyIndicator;
        }

        /// <summary>
        /// Only compact-system lines get the line's default name; other valves keep the name from
        /// initialization.
        /// </summary>
        internal Valve InitNextLineValve(BeverageLine beverageLine, ValveTypeEnum valveTypeEnum)
        {
            Valve valve = InitNextValve(beverageLine.ModuleNr, valveTypeEnum);
            if (beverageLine.TapLayoutType == TapLayoutTypeEnum.COMPACT_SYSTEM)
            {
                valve.Name = beverageLine.GetDefaultElementName();
            }
            return valve;
        }

        /// <summary>
        /// The description is assigned as given, without truncation, and also when it is null.
        /// </summary>
        internal Valve InitNextTapStartVentingValve(short moduleNr, ValveTypeEnum valveTypeEnum, string tapStartVentingDescription)
        {
            Valve valve = InitNextValve(moduleNr, valveTypeEnum);
            valve.Name = tapStartVentingDescription;
            return valve;
        }

        internal EmptyIndicator InitTapStartVentingEmptyIndicator(BeverageLine beverageLine, string tapStartVentingDescription)
        {
            EmptyIndicator emptyIndicator = InitEmptyIndicator(beverageLine.ModuleNr, beverageLine);
            emptyIndicator.Name = tapStartVentingDescription;
            return emptyIndicator;
        }

        /// <summary>
        /// The forecast node is replaced with the auto cleaner's node, whose description becomes
        /// the name, so autoCleanerConfig.CanNode must be set.
        /// </summary>
        internal FlowCounter InitAutoCleanerFlowCounter(AutoCleanerConfig autoCleanerConfig, BeverageLine beverageLine)
        {
            FlowCounter flowCounter = InitFlowCounter(beverageLine.ModuleNr, beverageLine);
            flowCounter.SetCanNode(autoCleanerConfig.CanNode);
            flowCounter.Name = autoCleanerConfig.CanNode.Description;
            return flowCounter;
        }

        [Obsolete("Veraltet: CanTempSensor wird nur bis DB-Version 62.0.0 unterstützt und ist ab 63.0.0 durch CanSensor ersetzt. Ab DB 63 liefern GetCanTempSensorCtl() und CrtCanTempSensorFactory() null. Für neue Funktionen CanSensor / CanSensorCtl verwenden.")]
        internal CanTempSensor InitCanTempSensor(short moduleNr)
        {
            InitializerTempSensor initializer = new InitializerTempSensor();

            CanTempSensor canTempSensor = new CanTempSensor(moduleNr, int.MinValue);
            InitSmartProduct(initializer, canTempSensor);
            initializer.ForecastNextCanNode(canTempSensor);

            return canTempSensor;
        }

        /// <summary>
        /// NextInit on the failure-input initializer gives a new input a fresh Text, after which
        /// the board and number are forecast.
        /// </summary>
        internal CanFailureInputs InitCanFailureInput(short moduleNr)
        {
            InitCanFailureInput initializer = new InitCanFailureInput();

            CanFailureInputs canFailureInputs = new CanFailureInputs(moduleNr, int.MinValue);
            InitSmartProduct(initializer, canFailureInputs);
            initializer.ForecastNextCanNode(canFailureInputs);

            return canFailureInputs;
        }

        internal Scanner InitScanner(short moduleNr)
        {
            return InitScanner(moduleNr, ScannerTypeEnum.BARCODE);
        }

        /// <summary>
        /// Scanners never use templates: the private overload always runs FirstInit, after which a
        /// serial interface is forecast.
        /// </summary>
        internal Scanner InitScanner(short moduleNr, ScannerTypeEnum scannerType)
        {
            InitializerScanner initializer = new InitializerScanner();

            Scanner scanner = new Scanner(moduleNr, int.MinValue);
            InitScanner(scanner, scannerType);
            initializer.ForecastSerialInterface(scanner);

            return scanner;
        }

        /// <summary>
        /// Type is assigned before FirstInit, so the defaults are applied to an object that already
        /// has its type.
        /// </summary>
        private void InitScanner(Scanner argScanner, ScannerTypeEnum scannerType)
        {
            if (argScanner.Id != int.MinValue)
            {
                return;
            }

            argScanner.Type = scannerType;
            new InitializerScanner().FirstInit(argScanner);
        }

        internal Scale InitScale(short moduleNr)
        {
            InitializerScale initializer = new InitializerScale();

            Scale scale = new Scale(moduleNr, int.MinValue);
            InitSmartProduct(initializer, scale);

            initializer.ForecastNextCanNode(scale);

            return scale;
        }

        internal ScaleDoorSensor InitScaleDoorSensor(short moduleNr)
        {
            InitializerScaleDoorSensor initializer = new InitializerScaleDoorSensor();

            ScaleDoorSensor scale = new ScaleDoorSensor(moduleNr, int.MinValue);
            InitSmartProduct(initializer, scale);

            initializer.ForecastNextCanNode(scale);

            return scale;
        }

        /// <summary>
        /// Unlike the other create methods, no CAN node is forecast here; the description is taken
        /// from the scale's name when a scale is given.
        /// </summary>
        internal ScaleDoor InitScaleDoor(short moduleNr, Scale forScale)
        {
            ScaleDoor scaleDoor = new ScaleDoor(moduleNr);
            InitSmartProduct(new InitializerScaleDoor(), scaleDoor);
            if (forScale != null)
            {
                scaleDoor.Description = forScale.Name;
            }

            return scaleDoor;
        }

        /// <summary>
        /// Plain initializers always get FirstInit. Remembering ones get NextInit with the stored
        /// template when one exists for the runtime type and subtype key, else FirstInit. The
        /// template instance itself is passed, not a copy.
        /// </summary>
        private void InitSmartProduct(InitializerSmartProduct initSmartProduct, SmartProduct smartProduct)
        {
            if (!(initSmartProduct is RememberingInitializer rememberingInitializer))
            {
                initSmartProduct.FirstInit(smartProduct);
                return;
            }

            SmartProduct template = GetTemplate(smartProduct.GetType(), rememberingInitializer.GetSubtypeKey(smartProduct));
            if (template != null)
            {
                rememberingInitializer.NextInit(smartProduct, template);
            }
            else
            {
                initSmartProduct.FirstInit(smartProduct);
            }
        }

        /// <summary>
        /// Returns quietly for types with no initializer or a non-remembering one. Otherwise the
        /// object is merged into its template through InitUpdate, or a Clone becomes the template.
        /// A sensor's type is remembered only in that second case.
        /// </summary>
        internal void AlterDataManager(SmartProduct smartProduct)
        {
            InitializerSmartProduct initializer = GetInitialize(smartProduct.GetType());
            if (initializer == null)
            {
                return;
            }

            if (!(initializer is RememberingInitializer rememberingInitializer))
            {
                return;
            }

            LogWriter.Instance.Log(MessageType.INFO, "InitDataManager aktualisiert die Initialiserung für " + smartProduct.GetType()?.ToString() + ".");

            if (smartProduct is Key key)
            {
                SetLastInsertKey(key);
            }

            object subtypeKey = rememberingInitializer.GetSubtypeKey(smartProduct);
            SmartProduct template = GetTemplate(smartProduct.GetType(), subtypeKey);

            if (template != null)
            {
                rememberingInitializer.InitUpdate(template, smartProduct);
            }
            else
            {
                // A clone is stored rather than the object, so the template is a separate object
                // from the one just handed in.
                StoreTemplate(smartProduct.GetType(), subtypeKey, rememberingInitializer.Clone(smartProduct));

                if (smartProduct is CanSensor canSensor)
                {
                    RememberLastSensorType(canSensor);
                }
            }
        }

        private SmartProduct GetTemplate(Type type, object subtypeKey)
        {
            return templates.TryGetValue((type, subtypeKey), out SmartProduct template)
                ? template
                : null;
        }

        /// <summary>
        /// A null clone is logged and throws. A non-null one replaces any entry under the same key.
        /// </summary>
        private void StoreTemplate(Type type, object subtypeKey, SmartProduct template)
        {
            if (template == null)
            {
                LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "SmartProduct is null for " + type.ToString() + Environment.NewLine + "Error in Method Clone of InitXYZ.cs?");
                throw new Exception("SmartProduct is null for " + type.ToString() + Environment.NewLine + "Error in Method Clone of InitXYZ.cs?");
            }
            templates[(type, subtypeKey)] = template;
        }

        /// <summary>
        /// A new initializer instance is created on every call, so initializers carry no state from
        /// one call to the next.
        /// </summary>
        private InitializerSmartProduct GetInitialize(Type type)
        {
            return InitializerRegistry.TryGetValue(type, out Type initializerType)
                ? (InitializerSmartProduct)Activator.CreateInstance(initializerType)
                : null;
        }

        private static Dictionary<Type, Type> initializerRegistry;

        /// <summary>
        /// Built on first access and shared by every InitDataManager instance afterwards.
        /// </summary>
        private static Dictionary<Type, Type> InitializerRegistry => initializerRegistry ??= BuildInitializerRegistry();

        /// <summary>
        /// Each concrete subclass of InitializerSmartProduct in its assembly is instantiated
        /// through its parameterless constructor and registered for each target type. When two
        /// initializers claim one type, the first keeps it and the clash is logged; which one comes
        /// first follows the order of Assembly.GetTypes.
        /// </summary>
        private static Dictionary<Type, Type> BuildInitializerRegistry()
        {
            Dictionary<Type, Type> registry = new Dictionary<Type, Type>();
            Type baseType = typeof(InitializerSmartProduct);

            foreach (Type initializerType in baseType.Assembly.GetTypes())
            {
                if (initializerType.IsAbstract || !baseType.IsAssignableFrom(initializerType))
                {
                    continue;
                }

                InitializerSmartProduct initializer = (InitializerSmartProduct)Activator.CreateInstance(initializerType);
                foreach (Type targetType in GetTargetTypes(initializer))
                {
                    if (registry.TryGetValue(targetType, out Type existing))
                    {
                        LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "InitDataManager: Mehrere Initializer für " + targetType + " (" + existing + " und " + initializerType + ").");
                    }
                    else
                    {
                        registry[targetType] = initializerType;
                    }
                }
            }

            return registry;
        }

        /// <summary>
        /// TargetType is yielded first, then any additional types, e.g. CircuitBoard and then
        /// CircuitBoardScale for InitCircuitBoard.
        /// </summary>
        private static IEnumerable<Type> GetTargetTypes(InitializerSmartProduct initializer)
        {
            yield return initializer.TargetType;
            foreach (Type additionalType in initializer.AdditionalTargetTypes)
            {
                yield return additionalType;
            }
        }
    }
}

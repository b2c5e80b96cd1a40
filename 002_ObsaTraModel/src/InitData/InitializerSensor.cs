using ObsaTra.Model.Components;
using ObsaTra.Model.Data;
using ObsaTra.DataManager;
using ObsaTra.Model.Mux;

namespace ObsaTra.Model.InitData
{
    /// <summary>
    /// Liefert für gefordertes Produkt einen initialisierten Wert: Wird für den neu gebildeten Stamm angewendet.
    /// </summary>
    internal class InitializerSensor : RememberingInitializer
    {
        internal override Type TargetType => typeof(CanSensor);

        internal override object GetSubtypeKey(SmartProduct smartProduct)
        {
            // Templates are remembered per sensor type, so each SensorTypeEnum has its own
            // template.
            return (smartProduct as CanSensor).SensorTypeEnum;
        }

        private CircuitBoardCtl CircuitBoardCtl => DataLoaderFactory.Instance.GetDataLoader().GetCircuitBoardCtl();


        /// <inheritdoc/>
        internal override void FirstInit(SmartProduct smartProduct)
        {
            CanSensor sensor = smartProduct as CanSensor;
            sensor.Text = string.Empty;
            sensor.DisplayIds = "0";
            sensor.RepeatIntervalSeconds = 300;
            sensor.SetLocal();

            sensor.Format = 0;
            sensor.Unit = "?";
            sensor.Info = string.Empty;
            sensor.OffsetUnits = 0;
            sensor.Factor = 1.0;

            // double.MinValue marks a limit that is switched off.
            sensor.LimitWarnLower = double.MinValue;
            sensor.LimitWarnHigher = 5.0;
            sensor.LimitErrorLower = double.MinValue;
            sensor.LimitErrorHigher = 8.0;
            sensor.LimitWarnDelaySeconds = 0;
            sensor.LimitErrorDelaySeconds = 0;

            // Type defaults and the DB template run last and override the generic values above.
            InitBySensorType(sensor);
        }

        internal void InitBySensorType(CanSensor canSensor)
        {
            this.ApplyTemplate(canSensor, false);
        }

        /// <summary>
        /// Initialisiert einen Sensor für die angegebene Stufe.
        /// Damit wird das Ebenenschild ausgewählt und der Warn Grenzwert frei gestellt.
        /// </summary>
        internal void InitBySubType(CanSensor canSensor, SensorSubType sensorSubType)
        {
            SensorSubTypeDefaults defaults = MuxCanSensor.GetSubTypeDefaults(sensorSubType);

            // Main-Typ (Temperatur, Druck) anhand des Subtyps setzen
            if (defaults.SensorTypeEnum != SensorTypeEnum.UNKNOWN)
                canSensor.SensorTypeEnum = defaults.SensorTypeEnum;

            // Template zuerst anwenden (Metadaten: Text, Unit, Format, Calibration)
            this.ApplyTemplate(canSensor, false);

            // Subtyp-Defaults überschreiben Template bei Bedarf
            this.ApplySubTypeDefaults(canSensor, defaults);
        }

        /// <summary>
        /// Wendet nur die Subtyp-Defaults auf den Sensor an.
        /// </summary>
        internal void ApplySubTypeDefaults(CanSensor canSensor, SensorSubType sensorSubType)
        {
            this.ApplySubTypeDefaults(canSensor, MuxCanSensor.GetSubTypeDefaults(sensorSubType));
        }

        /// <summary>
        /// Applies subtype defaults to an existing sensor (skips resetting Text for renames).
        /// </summary>
        private void ApplySubTypeDefaults(CanSensor canSensor, SensorSubTypeDefaults defaults)
        {
            // Text aus dem Ebenenschild (nur wenn gesetzt)
            if (!string.IsNullOrEmpty(defaults.Text)) canSensor.Text = defaults.Text;
            if (!string.IsNullOrEmpty(defaults.Info)) canSensor.Info = defaults.Info;

            // Grenzwerte (Warn und Alarm) - direkt setzen (Fallback ist was menschliches)
            canSensor.LimitWarnLower   = defaults.LimitWarnLower;
            canSensor.LimitWarnHigher  = defaults.LimitWarnHigher;
            canSensor.LimitErrorLower  = defaults.LimitErrorLower;
            canSensor.LimitErrorHigher = defaults.LimitErrorHigher;
            canSensor.Hysteresis       = defaults.Hysteresis;

            // Verzögerung (Warn und Alarm) - direkt setzen (Fallback ist was menschliches)
            canSensor.LimitWarnDelaySeconds  = defaults.LimitWarnDelaySeconds;
            canSensor.LimitErrorDelaySeconds = defaults.LimitErrorDelaySeconds;

            // RepeatInterval und Message-Flag
            if (defaults.RepeatIntervalSeconds != Int32.MinValue) canSensor.RepeatIntervalSeconds = defaults.RepeatIntervalSeconds;
            // A subtype that has messages disabled turns the sensor off.
            canSensor.Disabled = !defaults.MessageEnabled;
        }

        /// <summary>
        /// Applies a template to a sensor based on its SensorType.
        /// Sets Unit, Format, Calibration points, and optionally Text.
        /// </summary>
        internal void ApplyTemplate(CanSensor canSensor, bool preserveText)
        {
            // Apply type defaults
            switch (MuxCanSensor.GetMainType(canSensor.SensorTypeEnum))
            {
                case SensorMainType.TEMPERATURE:
                    canSensor.Unit = "°C";
                    canSensor.LimitWarnLower = double.MinValue;
                    canSensor.LimitErrorLower = double.MinValue;
                    canSensor.RepeatIntervalSeconds = 300;
                    canSensor.LimitWarnDelaySeconds = 7200;  // 2 Stunden
                    canSensor.LimitErrorDelaySeconds = 7200; // 2 Stunden
                    canSensor.LimitWarnHigher = 35;
                    canSensor.LimitErrorHigher = 42;
                    canSensor.Format = 1;
                    break;

                case SensorMainType.PRESSURE:
                    canSensor.Unit = "bar";
                    // For pressure only the lower limits apply; the upper ones are disabled.
                    canSensor.LimitWarnHigher = double.MinValue;
                    canSensor.LimitErrorHigher = double.MinValue;
                    canSensor.LimitWarnLower = 3.0;
                    canSensor.LimitErrorLower = 2.0;
                    canSensor.Format = 2;
                    break;

            } 

            // Try to get template from database (may override defaults)
            if (DataLoaderFactory.Instance.GetDataLoader().GetCanSensorTemplateCtl() != null) {
                CanSensorTemplate template = DataLoaderFactory.Instance.GetDataLoader().GetCanSensorTemplateCtl().GetTemplate(canSensor);
                if (template != null) {
                    if (!preserveText) {
                        canSensor.Text = template.Name;
                    }
                    canSensor.Unit = template.Unit;
                    canSensor.Format = template.Format;
                    canSensor.CalPoint1Raw = template.CalPoint1Raw;
                    canSensor.CalPoint1Phys = template.CalPoint1Phys;
                    canSensor.CalPoint2Raw = template.CalPoint2Raw;
                    canSensor.CalPoint2Phys = template.CalPoint2Phys;
                    canSensor.CalPoint3Raw = template.CalPoint3Raw;
                    canSensor.CalPoint3Phys = template.CalPoint3Phys;
                    canSensor.CalPoint4Raw = template.CalPoint4Raw;
                    canSensor.CalPoint4Phys = template.CalPoint4Phys;
                    canSensor.Hysteresis = template.Hysteresis;
                }
            }
        }

        /// <summary>
        /// Initializes a sensor with the given SensorType and applies its template.
        /// </summary>
        internal void FirstInit(CanSensor canSensor, SensorTypeEnum sensorTypeEnum)
        {
            canSensor.SensorTypeEnum = sensorTypeEnum;
            this.FirstInit(canSensor);
            // ApplyTemplate is called inside FirstInit, so template data is already loaded
        }

        /// <summary>
        /// Initializes a sensor with subtype e.g. for stage 1..3.
        /// Selects the correct label plate (SensorType) and sets the limit.
        /// </summary>
        internal void FirstInit(CanSensor canSensor, SensorSubType sensorSubType)
        {
            // FirstInit runs first, so subtype defaults override both the generic and the template
            // values.
            this.FirstInit(canSensor);
            InitBySubType(canSensor, sensorSubType);
        }

        /// <summary>
        /// Determines the next free CAN-Bus address and the next free number in the module.
        /// </summary>
        internal void ForecastNextCanNode(CanSensor canSensor)
        {
            CircuitBoard circuitBoard = CircuitBoardCtl.GetCircuitBoard(canSensor.CanNode, false);

            if (circuitBoard == null)
            {
                // Nimm die erste Platine im Modul
                circuitBoard = CircuitBoardCtl.GetFirstCanSensorCircuitBoard(canSensor.ModuleNr);
                if (circuitBoard == null)
                {
                    return; // es wurde keine verfügbare Platine gefunden
                }

                // Den Wert für die erste Platine
                canSensor.SetCanNode(circuitBoard.CanNode);
                canSensor.Number = this.GetNumberAvailable(circuitBoard.GetCanSensorAvailable(canSensor), 1);
                return; // mit erster Buchse wird fortgesetzt
            }
            else
            {
                // Suche eine der nächsten Nummern, bleibe auf der gefundenen Buchse
                canSensor.Number = this.GetNumberAvailable(circuitBoard.GetCanSensorAvailable(canSensor), canSensor.Number + 1);
                if (canSensor.Number == 0)
                {
                    // nimm die nächste Platine im Modul
                    circuitBoard = CircuitBoardCtl.GetFirstCanSensorCircuitBoard(canSensor.ModuleNr);
                    canSensor.SetCanNode(circuitBoard?.CanNode);
                    if (circuitBoard != null)
                        canSensor.Number = this.GetNumberAvailable(circuitBoard.GetCanSensorAvailable(canSensor), 1);
                    return; // Umschreibung des CanNode, ist an dieser Stelle nicht erforderlich
                }

                // dann erreichen wir hier (gleichbleibende Buchse)
            }

            // initialisiert mit SensorTypenm und damit den Einstellungen, die abhängig vom Sensor gesetzt sind
            this.InitBySensorType(canSensor);
        }


        internal override void NextInit(SmartProduct smartProduct, SmartProduct initData)
        {
            CanSensor canSensor = smartProduct as CanSensor;
            CanSensor initCanSensor = initData as CanSensor;
            // Resets all fields and then copies only the placement and display settings from the
            // template sensor.
            this.FirstInit(canSensor, initCanSensor.SensorTypeEnum);
            // gleiche Platine im Modul und gleich fortsetzen
            canSensor.SetCanNode(initCanSensor.CanNode);
            // The same number is taken over; ForecastNextCanNode is expected to advance it
            // afterwards.
            canSensor.Number = initCanSensor.Number;

            canSensor.DisplayIds = initCanSensor.DisplayIds;
            canSensor.OffsetUnits = initCanSensor.OffsetUnits;
            canSensor.Factor = initCanSensor.Factor;
            canSensor.SetWarnSignValve(initCanSensor.WarnSignValve);
            canSensor.SetErrorSignValve(initCanSensor.ErrorSignValve);
        }

        internal override void InitUpdate(SmartProduct oldInit, SmartProduct newInit)
        {
            CanSensor oldSensorInit = oldInit as CanSensor;
            CanSensor newSensorInit = newInit as CanSensor;
            oldSensorInit.Update(newSensorInit, true);
        }

        /// <inheritdoc/>
        internal override SmartProduct Clone(SmartProduct smartProduct)
        {
            return CanSensor.Clone(smartProduct as CanSensor);
        }
    }

}

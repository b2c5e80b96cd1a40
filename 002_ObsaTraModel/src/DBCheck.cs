/*
 * Checks and repairs the configuration database in place. DoFix runs a fixed sequence of repair
 * steps. Each step reads records through a controller from the data loader, corrects out-of-range,
 * missing or duplicate values, and writes them back with Update, Alter, Insert or Delete. A
 * CheckEvent is raised before most steps so a listener can show progress. Findings go to LogWriter
 * as plain log lines or as user notifications, often collected into one notification per step or
 * module. DoCheck is separate: it only gathers validator results and changes no data, and many
 * repair steps behave differently depending on the database major version.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObsaTra.Model.Data;
using ObsaTra.Model.Validater;
using ObsaTra.Model.DataCtl;
using ObsaTra.Model.DataFactory;
using ObsaTra.Model.Mux;
using ObsaTra.Model.Components;
using ObsaTra.DataManager;

namespace ObsaTra.Model
{
    /// <summary>
    /// Repair steps read data in two ways: through the dataLoader field given to the constructor,
    /// and through GetDataLoader, which asks DataLoaderFactory for its loader at call time. Both
    /// are used side by side, sometimes within one method.
    /// </summary>
    internal class DBCheck
    {
        /// <summary>
        /// Loader supplied by the caller; DoCheck logs a serious error and returns early when this
        /// is null.
        /// </summary>
        private readonly DataLoader dataLoader;

        /// <summary>
        /// Raised with a step description before most repair steps in DoFix, and once more with
        /// "Done!" at the end; the sender passed to handlers is this DBCheck instance.
        /// </summary>
        public event EventHandler<CheckEventArgs> CheckEvent;
        /// <summary>
        /// Copies the delegate into a local before testing it, so the null test and the call use
        /// the same handler list even if a handler is removed in between. The timestamp is appended
        /// only when at least one handler is subscribed.
        /// </summary>
        protected virtual void OnCheckEvent(CheckEventArgs e)
        {
            var eventHandler = CheckEvent;
            if (eventHandler != null)
            {
                // The CheckEventArgs constructor sets only Info, so Message starts as null; string
                // concatenation treats that null as empty, leaving Message as " at " plus the
                // current local time while the step text stays in Info.
                e.Message += " at " + DateTime.Now.ToString();
                eventHandler(this, e);
            }
        }

        /// <summary>
        /// Only stores the loader; no data is read until DoFix or DoCheck is called.
        /// </summary>
        public DBCheck(DataLoader dataLoader)
        {
            this.dataLoader = dataLoader;
        }

        /// <summary>
        /// Runs every repair step in a fixed order. Order matters where one step relies on data
        /// another writes: FixUserGroup runs before FixUser, so on major version 63 and later the
        /// READONLY and SELF_SERVICE groups that FixUser assigns to special users are already
        /// stored. The steps are not wrapped together, so an exception ends DoFix with the earlier
        /// steps' changes already written through their controllers.
        /// </summary>
        internal void DoFix()
        {
            // The stopwatch is stopped before CheckDom, so the logged duration covers the repair
            // steps only and not the circuit board cleanup.
            var sw = System.Diagnostics.Stopwatch.StartNew();
            LogWriter.Instance.Log(MessageType.INFO, @"Start Überprüfung und Fix der Datenbank...");

            OnCheckEvent(new CheckEventArgs("Reading Module..."));
            FixModule();

            OnCheckEvent(new CheckEventArgs("Reading Lock..."));
            FixLock();

            OnCheckEvent(new CheckEventArgs("Reading LockGroup..."));
            FixLockGroup();

            OnCheckEvent(new CheckEventArgs("Reading CanDisplays..."));
            FixCanDisplays();

            OnCheckEvent(new CheckEventArgs("Reading CanNodes..."));
            FixCanNodes();

            OnCheckEvent(new CheckEventArgs("Reading TapLayout..."));
            FixTapLayout();

            OnCheckEvent(new CheckEventArgs("Reading EmptyIndicator..."));
            FixEmptyIndicator();

            OnCheckEvent(new CheckEventArgs("Reading DedicatedArticle..."));
            FixDedicatedArticle();

            OnCheckEvent(new CheckEventArgs("Reading TapKey..."));
            FixTapKey();

            OnCheckEvent(new CheckEventArgs("Reading Key..."));
            FixKey();

            OnCheckEvent(new CheckEventArgs("Reading Scales..."));
            FixScales();

            OnCheckEvent(new CheckEventArgs("Reading Defaultamount..."));
            FixDefaultamount();

            OnCheckEvent(new CheckEventArgs("Reading Devices..."));
            FixDevices();

            OnCheckEvent(new CheckEventArgs("Reading KeyValueStore..."));
            FixKeyValueStore();

            OnCheckEvent(new CheckEventArgs("Reading FlowCounter..."));
            FixFlowCounter();

            OnCheckEvent(new CheckEventArgs("Reading Valve..."));
            FixValves();



            // The next three steps each touch DrinkArticlesInUse or DrinkArticle records: first
            // the factory removes entries for missing modules, then the articles themselves are
            // normalised, then in-use entries of missing modules are deleted once more per module.
            OnCheckEvent(new CheckEventArgs("Reading DrinkArticlesInUse..."));
            FixDrinkArticlesInUse();

            OnCheckEvent(new CheckEventArgs("Reading DrinkArticles..."));
            FixDrinkArticles();

            OnCheckEvent(new CheckEventArgs("Reading DrinkArticlesIsUse..."));
            FixDrinkArticlesIsUse();

            OnCheckEvent(new CheckEventArgs("Reading DrinkArticleGroup..."));
            FixDrinkArticleGroup();

            OnCheckEvent(new CheckEventArgs("Reading UserGroup..."));
            FixUserGroup();

            OnCheckEvent(new CheckEventArgs("Reading User..."));
            FixUser();

            OnCheckEvent(new CheckEventArgs("Reading Images..."));
            FixImages();

            OnCheckEvent(new CheckEventArgs("Reading GlobalSettings..."));
            FixGlobalSettings();

            OnCheckEvent(new CheckEventArgs("Reading CanNodeObjects..."));
            FixCanNodeObjects();

            OnCheckEvent(new CheckEventArgs("Reading CanSensorTemplates..."));
            FixCanSensorTemplates();

            OnCheckEvent(new CheckEventArgs("Reading CanSensor..."));
            FixCanSensors();

            OnCheckEvent(new CheckEventArgs("Reading CanTempSensor..."));
            FixCanTempSensors();

            // The last three steps run without a preceding OnCheckEvent, so a listener sees
            // "Reading CanTempSensor..." until the final "Done!".
            FixScreenSaverTimeoutMinutes();

            FixSystemImages();

            FixOrphanedModuleImages();

            sw.Stop();
            var ts = sw.Elapsed;
            // The time is built from the Seconds and Milliseconds parts of the elapsed span; for
            // example 2 s and 45 ms is logged as "2:045", with D3 padding the milliseconds to
            // three digits.
            LogWriter.Instance.Log(MessageType.INFO, @"... Überprüfung und Fix der Datenbank beendet. Das hat " + ts.Seconds + ":" + ts.Milliseconds.ToString("D3") + " Sekunden gedauert.");
            // CheckDom runs after the timing log and before the "Done!" event, so its deletions
            // are part of the repair but not of the measured time.
            CheckDom();

            OnCheckEvent(new CheckEventArgs("Done!"));

        }

        /// <summary>
        /// Deletes circuit boards one time per database, guarded by a state value in the key-value
        /// store. A board is deleted only when its CanNode has DoNotTouch set and its bus id is
        /// used neither by a non-subscriber CAN address object nor by a key in the same module.
        /// Every other board is kept.
        /// </summary>
        private void CheckDom()
        {
            // The whole cleanup is skipped once the stored state is 2 or higher, which is what
            // makes it run one time.
            if (DataManager.DataLoaderFactory.Instance.GetDataLoader().GetKeyValueStoreCtl().GetTaltanorDBSate() <= 1)
            {

                // The state is written as 2 before the loop starts, so even if the loop stops
                // partway, a later DoFix does not repeat the cleanup.
                DataManager.DataLoaderFactory.Instance.GetDataLoader().GetKeyValueStoreCtl().SetTaltanorDBSate(2);
                // Each module is handled on its own: bus ids are only compared with address
                // objects and keys of the same module number.
                foreach (short moduleNumber in DataManager.DataLoaderFactory.Instance.ModuleNumbers)
                {
                    // Reset per module, so all boards deleted in one module end up in a single
                    // user notification and each module with deletions gets its own.
                    TaltanorMessage logmesssage = null;

                    // Iterates over an array taken from the reservoir, so DeleteCircuitBoard can
                    // remove boards while the loop continues over the original set.
                    foreach (var item in GetDataLoader().GetCircuitBoardCtl().GetReservoir().GetSmartProducts(moduleNumber).ToArray())
                    {
                        if (item.CanNode != null)
                        {
                            var id = item.CanNode.BusId;
                            // In this method a true value means "keep": a node without DoNotTouch
                            // is kept at once, and the following tests keep it when its bus id is
                            // still referenced.
                            var remove = !item.CanNode.DoNotTouch;
                            // Only address objects that are not subscribers count; for example a
                            // subscriber entry on bus id 12 does not keep a DoNotTouch board with
                            // bus id 12.
                            remove = remove || GetDataLoader().GetSmartCanAddressObjects(moduleNumber).Where(y => !y.IsSubscriber).Any(item => item != null && item.BusId == id);
                            if (!remove)
                            {
                                // The key lookup runs only if nothing has kept the board yet, so
                                // keys are checked last.
                                remove = remove || GetDataLoader().GetKeyCtl().GetReservoir().GetSmartProducts(moduleNumber).Any(item => item != null && item.GetBusId() == id);
                            }

                            if (!remove)
                            {
                                // Built per board and appended to the module's notification, so a
                                // module with three deleted boards shows three lines in one
                                // notification.
                                var sb = "Der CAN Teilnehmer " + item.CanNode.BusId + " im Modul " + moduleNumber + " wird dem neuen Domänenkonzept entsprechend entfernt!";
                                if (logmesssage == null)
                                {
                                    logmesssage = LogWriter.Instance.LogUserNotification(MessageType.INFO, sb);
                                }
                                else
                                {
                                    LogWriter.Instance.AppendToUserNotification(logmesssage, MessageType.INFO, sb);
                                }

                                // The board is deleted through the circuit board controller.
                                GetDataLoader().GetCircuitBoardCtl().DeleteCircuitBoard(item, null);
                            }
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Returns true when any non-null entry carries the given bus id; an empty list gives
        /// false.
        /// </summary>
        private bool IsBusIdInUse(List<SmartCanAddress> source, int busId)
        {
            return source.Any(item => item != null && item.BusId == busId);
        }

        /// <summary>
        /// The selector picks the CanNode of each item; items whose selector returns null are
        /// treated as not using the bus id, and an empty source gives false.
        /// </summary>
        private bool IsBusIdInUse<T>(IEnumerable<T> source, int busId, Func<T,CanNode> selector)
        {
            return source.Any(item => {
                var canNode = selector.Invoke(item);
                return canNode != null && canNode.BusId == busId; });
        }

        /// <summary>
        /// Normalises which displays a CanSensor is shown on. A sensor marked for all displays gets
        /// an explicit set from its module's CAN displays. Any set the validator rejects for having
        /// too many displays is shortened from the end. All corrected sensors are reported together
        /// in one user notification.
        /// </summary>
        private void FixCanSensors()
        {
            // When the loader provides no CanSensor controller the step does nothing.
            if(GetDataLoader().GetCanSensorCtl() == null)
            {
                return;
            }
            // Collects one line per corrected sensor so the user sees a single notification
            // instead of one per sensor.
            var s = string.Empty;
            var validator = new CanSensorValidator();
            foreach (var item1 in GetDataLoader().GetCanSensorCtl()
                .GetSmartReservoir().GetSmartProducts<CanSensor>(true))
            {
                bool aktualisieren = false;
                // "All displays" is replaced by the main module plus the CanNode ids of every CAN
                // display in the sensor's own module; displays without a CanNode are left out of
                // the set.
                if(item1.GetDisplayIdSet().IsAll)
                {
                    item1.SetDisplayIdSet(DisplayIdSet.MainModuleAnd(GetDataLoader().GetCanDisplayCtl().
                        GetReservoir().GetSmartProducts(item1.ModuleNr).
                        Where(canDisplay => canDisplay.CanNode != null).
                        Select(canDisplay => canDisplay.CanNode.Id)));
                    aktualisieren = true;
                }

                // Each pass removes the last entry and asks the validator again, so a rejected set
                // loses entries from the end one at a time until MoreThenTwoDisplay returns false.
                while (validator.MoreThenTwoDisplay(item1))
                {
                    item1.SetDisplayIdSet(item1.GetDisplayIdSet().WithoutLast());
                    aktualisieren = true;
                }

                // Both corrections are written with a single Update, and only when at least one of
                // them changed the sensor.
                if(aktualisieren)
                {
                    GetDataLoader().GetCanSensorCtl().Update(item1, item1.DBKey);
                    s += "Anzeigedisplays von CanSensor " + item1.GetBusDescription() + " wurde überarbeitet." + Environment.NewLine;
                }
            }

            // Nothing is shown when no sensor was changed.
            if (!string.IsNullOrEmpty(s))
            {
                LogWriter.Instance.LogUserNotification(MessageType.INFO, s);
            }
        }

        /// <summary>
        /// Veraltet: CanTempSensor wird nur bis DB-Version 62.0.0 unterstützt und ist ab 63.0.0
        /// durch CanSensor ersetzt. Ab DB 63 liefern GetCanTempSensorCtl() und CrtCanTempSensorFactory()
        /// null. Für neue Funktionen CanSensor / CanSensorCtl verwenden.
        /// </summary>
        [Obsolete("Veraltet: CanTempSensor wird nur bis DB-Version 62.0.0 unterstützt und ist ab 63.0.0 durch CanSensor ersetzt. Ab DB 63 liefern GetCanTempSensorCtl() und CrtCanTempSensorFactory() null. Für neue Funktionen CanSensor / CanSensorCtl verwenden.")]
        private void FixCanTempSensors()
        {
            // Returns at once when no CanTempSensor controller exists.
            if (GetDataLoader().GetCanTempSensorCtl() == null)
            {
                return;
            }
            var s = string.Empty;
            foreach (var item1 in GetDataLoader().GetCanTempSensorCtl()
                .GetSmartReservoir().GetSmartProducts<CanTempSensor>(true))
            {
                // Any factor other than 1 is reset; for example a sensor stored with factor 2 is
                // written back with factor 1 and listed in the notification.
                if (item1.Factor != 1)
                {
                    {
                        item1.Factor = 1;
                        GetDataLoader().GetCanTempSensorCtl().Update(item1, item1.DBKey);
                        s += "Der Faktor von CanTempSensor " + item1.GetBusDescription() + " wurde auf 1 korrigiert." + Environment.NewLine;
                    }
                }
            }

            // All corrected sensors are reported in one user notification; nothing is shown when
            // none changed.
            if(!string.IsNullOrEmpty(s))
            {
                LogWriter.Instance.LogUserNotification(MessageType.INFO, s);
            }
        }

        /// <summary>
        /// Sets the system images from the hardware platform of the first module in ModuleNumbers.
        /// It returns without change when there is no image controller, or when the module list is
        /// empty, which also keeps the index 0 access from failing.
        /// </summary>
        private void FixSystemImages()
        {
            var smartImageCtl = GetDataLoader().GetSmartImageCtl();
            if (smartImageCtl == null || DataManager.DataLoaderFactory.Instance.ModuleNumbers.Count == 0)
            {
                return;
            }
            var module = GetDataLoader().GetModuleCtl().GetModule(DataManager.DataLoaderFactory.Instance.ModuleNumbers[0]);
            // A first module number with no matching module record leaves the system images
            // untouched.
            if(module != null)
            {
                smartImageCtl.SetSystemImages(module.HwPlattform);
            }
        }

        /// <summary>
        /// Passes the complete list of current module numbers to DeleteOrphanedModuleImages;
        /// nothing is done when no image controller is available.
        /// </summary>
        private void FixOrphanedModuleImages()
        {
            var smartImageCtl = GetDataLoader().GetSmartImageCtl();
            if (smartImageCtl == null)
            {
                return;
            }
            smartImageCtl.DeleteOrphanedModuleImages(DataManager.DataLoaderFactory.Instance.ModuleNumbers);
        }

        /// <summary>
        /// Works in two parts. On any schema with a template controller, templates for current
        /// consumption and CO2 concentration are inserted when missing. Only when the major version
        /// is exactly 64 is every listed template rebuilt from fixed values and written with Alter
        /// when it differs from the stored one. Each template holds four calibration points, each a
        /// raw reading paired with a physical value, plus a unit, a display format and a
        /// hysteresis.
        /// </summary>
        private void FixCanSensorTemplates()
        {
            // When the loader has no template controller, no template is checked or written.
            var ctl = GetDataLoader().GetCanSensorTemplateCtl();
            if (ctl == null)
            {
                return;
            }

            // Inserted only when GetTemplate finds nothing for the type; an existing template is
            // never changed by this block.
            if (ctl.GetTemplate(SensorTypeEnum.CURRENT_CONSUMPTION) == null)
            {
                var t_61 = new CanSensorTemplate();
                t_61.Type = 61;
                t_61.Name = "Walla Karbonator";
                t_61.Description = "Strom";
                t_61.Unit = "A";
                t_61.Format = 2;
                // The four points map raw readings to amperes: raw 0 gives 0.0 A, raw 50 gives 0.5
                // A, raw 100 gives 1.0 A and raw 250 gives 2.5 A.
                t_61.CalPoint1Raw = 0;
                t_61.CalPoint1Phys = 0.0;
                t_61.CalPoint2Raw = 50;
                t_61.CalPoint2Phys = 0.5;
                t_61.CalPoint3Raw = 100;
                t_61.CalPoint3Phys = 1.0;
                t_61.CalPoint4Raw = 250;
                t_61.CalPoint4Phys = 2.5;
                t_61.Hysteresis = 0.5;
                t_61.Selectable = true;
                ctl.Insert(t_61);
            }

            // Same rule as above: only a missing CO2 template is inserted.
            if (ctl.GetTemplate(SensorTypeEnum.CO2_CONCENTRATION) == null)
            {
                var t_81 = new CanSensorTemplate();
                t_81.Type = 81;
                t_81.Name = "Analox CO2";
                t_81.Description = "";
                t_81.Unit = "%";
                t_81.Format = 2;
                // Raw and physical values are equal at every point, so raw 2 reads as 2.0 %.
                t_81.CalPoint1Raw = 0;
                t_81.CalPoint1Phys = 0.0;
                t_81.CalPoint2Raw = 1;
                t_81.CalPoint2Phys = 1.0;
                t_81.CalPoint3Raw = 2;
                t_81.CalPoint3Phys = 2.0;
                t_81.CalPoint4Raw = 3;
                t_81.CalPoint4Phys = 3.0;
                t_81.Hysteresis = 0.1;
                t_81.Selectable = true;
                ctl.Insert(t_81);
            }
            // An exact comparison, so databases with major version 63 or 65 skip every correction
            // below.
            if(DataManager.DataLoaderFactory.Instance.GetMajorVersion() == 64)
            {
                // Each template is built from CanSensorTemplate.Clone of the current template, or
                // a new one when none exists. All fields are set, and the result is compared with
                // a fresh GetTemplateOrNew lookup. Alter runs only when Equals reports a
                // difference, so a database that already holds these values gets no writes.
                var t_11 = CanSensorTemplate.Clone(ctl.GetTemplateOrNew(SensorTypeEnum.TEMPERATURE_KTY_81));
                t_11.Type = 11;
                t_11.Name = "KTY-81";
                t_11.Description = " ";
                t_11.Unit = "°C";
                t_11.Format = 1;
                // Points rise by 500 raw per 50 °C: raw 500 is -50 °C, raw 1000 is 0 °C, raw 1500
                // is 50 °C and raw 2000 is 100 °C.
                t_11.CalPoint1Raw = 500;
                t_11.CalPoint1Phys = -50.0;
                t_11.CalPoint2Raw = 1000;
                t_11.CalPoint2Phys = 0.0;
                t_11.CalPoint3Raw = 1500;
                t_11.CalPoint3Phys = 50.0;
                t_11.CalPoint4Raw = 2000;
                t_11.CalPoint4Phys = 100.0;
                t_11.Hysteresis = 3.0;
                t_11.Selectable = true;
                if (!ctl.GetTemplateOrNew(SensorTypeEnum.TEMPERATURE_KTY_81).Equals(t_11))
                {
                    ctl.Alter(t_11);
                }

                var t_12 = CanSensorTemplate.Clone(ctl.GetTemplateOrNew(SensorTypeEnum.TEMPERATURE_TF_130));
                t_12.Type = 12;
                t_12.Name = "TF130";
                t_12.Description = "NTC-1k8";
                t_12.Unit = "°C";
                t_12.Format = 1;
                // This curve runs the other way: raw 1500 is 20 °C and raw 3025 is -10 °C, so a
                // higher raw value means a lower temperature.
                t_12.CalPoint1Raw = 1500;
                t_12.CalPoint1Phys = 20.0;
                t_12.CalPoint2Raw = 2045;
                t_12.CalPoint2Phys = 10.0;
                t_12.CalPoint3Raw = 2580;
                t_12.CalPoint3Phys = 0.0;
                t_12.CalPoint4Raw = 3025;
                t_12.CalPoint4Phys = -10.0;
                t_12.Hysteresis = 2.0;
                t_12.Selectable = true;
                if (!ctl.GetTemplateOrNew(SensorTypeEnum.TEMPERATURE_TF_130).Equals(t_12))
                {
                    ctl.Alter(t_12);
                }

                var t_13 = CanSensorTemplate.Clone(ctl.GetTemplateOrNew(SensorTypeEnum.TEMPERATURE_WALLA));
                t_13.Type = 13;
                t_13.Name = "Walla Karbonator";
                t_13.Description = "Temperatur";
                t_13.Unit = "°C";
                t_13.Format = 1;
                // Negative raw values are allowed as calibration points; raw -200 maps to -20 °C
                // and raw 800 to 80 °C.
                t_13.CalPoint1Raw = -200;
                t_13.CalPoint1Phys = -20.0;
                t_13.CalPoint2Raw = 0;
                t_13.CalPoint2Phys = 0.0;
                t_13.CalPoint3Raw = 500;
                t_13.CalPoint3Phys = 50.0;
                t_13.CalPoint4Raw = 800;
                t_13.CalPoint4Phys = 80.0;
                t_13.Hysteresis = 2.0;
                t_13.Selectable = true;
                if (!ctl.GetTemplateOrNew(SensorTypeEnum.TEMPERATURE_WALLA).Equals(t_13))
                {
                    ctl.Alter(t_13);
                }

                var t_21 = CanSensorTemplate.Clone(ctl.GetTemplateOrNew(SensorTypeEnum.PRESSURE_HYGIENE));
                t_21.Type = 21;
                t_21.Name = "Hygiene-Sensor 0…4 bar";
                t_21.Description = "absolut";
                t_21.Unit = "bar";
                t_21.Format = 2;
                // None of the first points sits at raw 0: raw 1354 reads as 0.0 bar and raw 4693
                // as 4.0 bar.
                t_21.CalPoint1Raw = 1354;
                t_21.CalPoint1Phys = 0.0;
                t_21.CalPoint2Raw = 2179;
                t_21.CalPoint2Phys = 1.0;
                t_21.CalPoint3Raw = 3013;
                t_21.CalPoint3Phys = 2.0;
                t_21.CalPoint4Raw = 4693;
                t_21.CalPoint4Phys = 4.0;
                t_21.Hysteresis = 0.3;
                t_21.Selectable = true;
                if (!ctl.GetTemplateOrNew(SensorTypeEnum.PRESSURE_HYGIENE).Equals(t_21))
                {
                    ctl.Alter(t_21);
                }

                var t_22 = CanSensorTemplate.Clone(ctl.GetTemplateOrNew(SensorTypeEnum.PRESSURE_HU_505_4));
                t_22.Type = 22;
                t_22.Name = "HU505 0…4 bar";
                t_22.Description = "relativ";
                t_22.Unit = "bar";
                t_22.Format = 2;
                // Point 1 at raw 492 gives 0.0 bar, and point 4 at raw 3488 gives 4.0 bar.
                t_22.CalPoint1Raw = 492;
                t_22.CalPoint1Phys = 0.0;
                t_22.CalPoint2Raw = 1236;
                t_22.CalPoint2Phys = 1.0;
                t_22.CalPoint3Raw = 1989;
                t_22.CalPoint3Phys = 2.0;
                t_22.CalPoint4Raw = 3488;
                t_22.CalPoint4Phys = 4.0;
                t_22.Hysteresis = 0.3;
                t_22.Selectable = true;
                if (!ctl.GetTemplateOrNew(SensorTypeEnum.PRESSURE_HU_505_4).Equals(t_22))
                {
                    ctl.Alter(t_22);
                }

                var t_23 = CanSensorTemplate.Clone(ctl.GetTemplateOrNew(SensorTypeEnum.PRESSURE_HU_505_12));
                t_23.Type = 23;
                t_23.Name = "HU505 0…12 bar";
                t_23.Description = "relativ";
                t_23.Unit = "bar";
                t_23.Format = 2;
                // The highest point is raw 2239 at 7.0 bar, not at the 12 bar named in the
                // template's name.
                t_23.CalPoint1Raw = 483;
                t_23.CalPoint1Phys = 0.0;
                t_23.CalPoint2Raw = 985;
                t_23.CalPoint2Phys = 2.0;
                t_23.CalPoint3Raw = 1490;
                t_23.CalPoint3Phys = 4.0;
                t_23.CalPoint4Raw = 2239;
                t_23.CalPoint4Phys = 7.0;
                t_23.Hysteresis = 1.0;
                t_23.Selectable = true;
                if (!ctl.GetTemplateOrNew(SensorTypeEnum.PRESSURE_HU_505_12).Equals(t_23))
                {
                    ctl.Alter(t_23);
                }

                var t_24 = CanSensorTemplate.Clone(ctl.GetTemplateOrNew(SensorTypeEnum.PRESSURE_HU_520_4));
                t_24.Type = 24;
                t_24.Name = "HU520 0…4 bar";
                t_24.Description = "relativ";
                t_24.Unit = "bar";
                t_24.Format = 2;
                // Raw 506 gives 0.0 bar and raw 4992 gives 4.0 bar.
                t_24.CalPoint1Raw = 506;
                t_24.CalPoint1Phys = 0.0;
                t_24.CalPoint2Raw = 1632;
                t_24.CalPoint2Phys = 1.0;
                t_24.CalPoint3Raw = 2750;
                t_24.CalPoint3Phys = 2.0;
                t_24.CalPoint4Raw = 4992;
                t_24.CalPoint4Phys = 4.0;
                t_24.Hysteresis = 0.3;
                t_24.Selectable = true;
                if (!ctl.GetTemplateOrNew(SensorTypeEnum.PRESSURE_HU_520_4).Equals(t_24))
                {
                    ctl.Alter(t_24);
                }

                // These values are the same as those inserted at the start of the method, so a
                // template inserted there already matches and needs no Alter for them.
                var t_61 = CanSensorTemplate.Clone(ctl.GetTemplateOrNew(SensorTypeEnum.CURRENT_CONSUMPTION));
                t_61.Type = 61;
                t_61.Name = "Walla Karbonator";
                t_61.Description = "Strom";
                t_61.Unit = "A";
                t_61.Format = 2;
                t_61.CalPoint1Raw = 0;
                t_61.CalPoint1Phys = 0.0;
                t_61.CalPoint2Raw = 50;
                t_61.CalPoint2Phys = 0.5;
                t_61.CalPoint3Raw = 100;
                t_61.CalPoint3Phys = 1.0;
                t_61.CalPoint4Raw = 250;
                t_61.CalPoint4Phys = 2.5;
                t_61.Hysteresis = 0.5;
                t_61.Selectable = true;
                if (!ctl.GetTemplateOrNew(SensorTypeEnum.CURRENT_CONSUMPTION).Equals(t_61))
                {
                    ctl.Alter(t_61);
                }

                // The CO2 template is rebuilt with the same four points as the insert above.
                var t_81 = CanSensorTemplate.Clone(ctl.GetTemplateOrNew(SensorTypeEnum.CO2_CONCENTRATION));
                t_81.Type = 81;
                t_81.Name = "Analox CO2";
                t_81.Description = " ";
                t_81.Unit = "%";
                t_81.Format = 2;
                t_81.CalPoint1Raw = 0;
                t_81.CalPoint1Phys = 0.0;
                t_81.CalPoint2Raw = 1;
                t_81.CalPoint2Phys = 1.0;
                t_81.CalPoint3Raw = 2;
                t_81.CalPoint3Phys = 2.0;
                t_81.CalPoint4Raw = 3;
                t_81.CalPoint4Phys = 3.0;
                t_81.Hysteresis = 0.1;
                t_81.Selectable = true;
                if (!ctl.GetTemplateOrNew(SensorTypeEnum.CO2_CONCENTRATION).Equals(t_81))
                {
                    ctl.Alter(t_81);
                }
            }
        }

        /// <summary>
        /// Cleans CanNodeObject rows per module. A negative SubIndex is set to 0. Rows whose
        /// CanNode no longer exists are deleted, and rows with a negative Value are deleted with a
        /// user notification.
        /// </summary>
        private void FixCanNodeObjects()
        {
            // Returns at once when no CanNodeObject controller exists.
            if (GetDataLoader().GetCanNodeObjectCtl() == null)
            {
                return;
            }
            foreach (short moduleNr in dataLoader.GetCanNodeObjectCtl().GetReservoir().GetModuleNumbers())
            {
                // Iterates over an array copy so rows can be deleted while the loop runs.
                foreach (var item in dataLoader.GetCanNodeObjectCtl().GetReservoir().GetSmartProducts(moduleNr).ToArray())
                {
                    if(item.SubIndex < 0)
                    {
                        // The corrected values go to Update as a second object next to the stored
                        // item, and the reservoir item is then set to 0 as well, so the checks
                        // below see the corrected value.
                        var update = CanNodeObject.Clone(item);
                        update.SubIndex = 0;
                        dataLoader.GetCanNodeObjectCtl().Update(item, update);
                        item.SubIndex = 0;
                    }

                    // The CanNode is looked up by the object's module number and CanNodeId; when
                    // no node exists for that key, the object row is deleted.
                    if (dataLoader.GetCanNodeCtl().GetReservoir().GetSmartProduct(new DBKey(moduleNr, item.CanNodeId),true) == null)
                    {
                        {
                            LogWriter.Instance.Log(MessageType.WARNING, "Datensatz wird aus CanNodeObject gelöscht!" + item);
                            dataLoader.GetCanNodeObjectCtl().Delete(item);
                            LogWriter.Instance.Log(MessageType.WARNING, item.GetTechnicalDescription() + @" wurde gelöscht!" + item);
                        }
                    }

                    // A negative Value is reported as a user notification, unlike the missing-node
                    // case above, which only goes to the log.
                    if (item.Value < 0)
                    {
                        {
                            LogWriter.Instance.LogUserNotification(MessageType.WARNING, "Datensatz wird aus CanNodeObject gelöscht, da der Value: " + item.Value.ToString() +" ungültig ist." + item.GetTechnicalDescription());
                            dataLoader.GetCanNodeObjectCtl().Delete(item);
                            LogWriter.Instance.Log(MessageType.WARNING, item.GetTechnicalDescription() + @" wurde gelöscht!" + item);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Limits the screen saver timeout by hardware platform: platform 21 allows at most 5
        /// minutes and platform 16 at most 3. For example, a platform 16 module with 10 minutes is
        /// logged and stored with 3. Module numbers without a module record are skipped.
        /// </summary>
        private void FixScreenSaverTimeoutMinutes()
        {
            foreach (short modul in DataManager.DataLoaderFactory.Instance.ModuleNumbers)
            {
                ObsaTra.Model.Data.Module module = dataLoader.GetModuleCtl().GetModule(modul);
                if (module != null && module.HwPlattform == 21 && module.ScreenSaverTimeoutMinutes > 5)
                {
                    LogWriter.Instance.Log(MessageType.INFO, @"ScreenSaverTimeoutMinutes in Module " + modul + " wird von " + module.ScreenSaverTimeoutMinutes + " auf 5 gesetzt");
                    module.ScreenSaverTimeoutMinutes = 5;
                    dataLoader.GetModuleCtl().Update(module, module.DBKey);
                }
                if (module != null && module.HwPlattform == 16 && module.ScreenSaverTimeoutMinutes > 3)
                {
                    LogWriter.Instance.Log(MessageType.INFO, @"ScreenSaverTimeoutMinutes in Module " + modul + " wird von " + module.ScreenSaverTimeoutMinutes + " auf 3 gesetzt");
                    module.ScreenSaverTimeoutMinutes = 3;
                    dataLoader.GetModuleCtl().Update(module, module.DBKey);
                }
            }
        }


        /// <summary>
        /// Sets ThresholdLowImpPerSec to 0 for every flow counter whose CanNode belongs to a
        /// HOLZFASS circuit board. Counters without a CanNode, or whose board cannot be found, are
        /// left as they are.
        /// </summary>
        private void FixFlowCounter()
        {
            CircuitBoardCtl circuitCtl = dataLoader.GetCircuitBoardCtl();
            foreach (short moduleNr in dataLoader.GetFlowCounterCtl().GetReservoir().GetModuleNumbers())
            {
                foreach (var item in dataLoader.GetFlowCounterCtl().GetReservoir().GetSmartProducts(moduleNr))
                {
                    if (item.CanNode != null)
                    {
                        CircuitBoard cb = circuitCtl.GetCircuitBoard(item.CanNode);
                        if (cb != null && cb.CircuitBoardEnum == CircuitBoardEnum.HOLZFASS && item.ThresholdLowImpPerSec != 0)
                        {
                            LogWriter.Instance.Log(MessageType.WARNING, "DFZ Holzfass ThresholdLowImpPerSec wird auf 0 gesetzt!" + item);
                            item.ThresholdLowImpPerSec = 0;
                            dataLoader.GetFlowCounterCtl().Update(item, item.DBKey);
                            LogWriter.Instance.Log(MessageType.INFO, "DFZ Holzfass ThresholdLowImpPerSec wurde auf 0 gesetzt!");
                        }

                    }

                }
            }
        }

        /// <summary>
        /// Repairs valve settings per module. A timeout outside the configured range is set to 5,
        /// and POWER_LOCKED valves get a flow time of 0. A negative mix ratio becomes the null
        /// marker. When more than one tap layout points at the same valve, the first is kept and
        /// the others are deleted.
        /// </summary>
        private void FixValves()
        {
            CircuitBoardCtl circuitCtl = dataLoader.GetCircuitBoardCtl();
            // The allowed timeout range is read from the system parameters once and used for every
            // valve.
            Range range = SysParams.GetRange<Range>("TimeoutSeconds");
            foreach (short moduleNr in dataLoader.GetValveCtl().GetReservoir().GetModuleNumbers())
            {
                LogWriter.Instance.Log(MessageType.INFO, "Ventile des Modules " + moduleNr.ToString()  + " werden geprüft.");
                
                foreach (Valve valve in dataLoader.GetValveCtl().GetReservoir().GetSmartProducts(moduleNr))
                {
                    // Only values outside the range are changed; for example, with a range of 1 to
                    // 60 a timeout of 0 becomes 5, while 30 is kept.
                    if (range.NotInRange(valve.TimeoutSeconds))
                    {
                        LogWriter.Instance.Log(MessageType.WARNING, "TimeoutSeconds für Ventil " + valve.GetTechnicalDescription() + " wird von " + valve.TimeoutSeconds + " auf 5 geändert");
                        valve.TimeoutSeconds = 5;
                        dataLoader.GetValveCtl().Update(valve, valve.DBKey);
                    }

                    // POWER_LOCKED valves must carry a flow time of 0; any other value is
                    // overwritten.
                    if (valve.Type == ValveTypeEnum.POWER_LOCKED && valve.FlowTimePerLiterMs != 0)
                    {
                        valve.FlowTimePerLiterMs = 0;
                        dataLoader.GetValveCtl().Update(valve, valve.DBKey);
                    }


                    // double.MinValue serves as the null marker here, as the log text says. A
                    // ratio of -0.5 becomes double.MinValue, while a value already equal to
                    // double.MinValue is left alone so it is not rewritten every run.
                    if (valve.MixRatio < 0 && valve.MixRatio != double.MinValue)
                    {
                        LogWriter.Instance.Log(MessageType.WARNING, "MixRatio für Ventil " + valve.GetTechnicalDescription() + " wird von " + valve.MixRatio + " auf NULL geändert");
                        valve.MixRatio = double.MinValue;
                        dataLoader.GetValveCtl().Update(valve, valve.DBKey);
                    }


                    // Searches only the valve's own module for layouts whose Valve has the same
                    // DBKey.
                    List<TapLayout> result = dataLoader.GetTapLayoutCtl().GetReservoir().GetSmartProducts(valve.ModuleNr).FindAll(x => x.Valve != null && x.Valve.DBKey.Equals(valve.DBKey));
                    if (result.Count > 1)
                    {
                        string sb = "Im Taplayout gibt es für das Ventil " + valve.GetTechnicalDescription() + " mehr als ein Layout!" + Environment.NewLine + " ACHTUNG: TapLayout wird gelöscht!";
                        LogWriter.Instance.LogUserNotification(MessageType.ERROR, sb);
                        // Index 0 is kept and the loop starts at 1; with three layouts for one
                        // valve, the second and third are deleted.
                        TapLayout[] tapLayouts = result.ToArray();
                        for(int i = 1; i < tapLayouts.Length; i++)
                        {
                            dataLoader.GetTapLayoutCtl().Delete(tapLayouts[i]);
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Runs only on major version 52 and later. Images of the four listed types go through
        /// FixImage. Then every image whose CloudTS is zero or negative gets the current Unix time.
        /// </summary>
        private void FixImages()
        {
            if (DataManager.DataLoaderFactory.Instance.GetMajorVersion() >= 52)
            {
                SmartImageCtl smartImageCtl = GetDataLoader().GetSmartImageCtl();
                // Background, header logo, self-service login and screen saver images each get the
                // same FixImage treatment.
                foreach (var item in smartImageCtl.GetReservoir().GetSmartProducts(ImageType.BACKGROUND_IMAGE))
                {
                    FixImage(smartImageCtl, item);
                }
                foreach (var item in smartImageCtl.GetReservoir().GetSmartProducts(ImageType.HEADER_LOGO))
                {
                    FixImage(smartImageCtl, item);
                }
                foreach (var item in smartImageCtl.GetReservoir().GetSmartProducts(ImageType.SELF_SERVICE_LOGIN))
                {
                    FixImage(smartImageCtl, item);
                }
                foreach (var item in smartImageCtl.GetReservoir().GetSmartProducts(ImageType.SCREENSAVER_LOGO))
                {
                    FixImage(smartImageCtl, item);
                }
                // This loop covers all images of any type, so images outside the four types above
                // also get a timestamp when theirs is zero or negative.
                foreach (var item in smartImageCtl.GetReservoir().GetSmartProducts())
                {
                    if(item.CloudTS <= 0)
                    {
                        // The current local time is converted to a UTC Unix timestamp in seconds
                        // and narrowed to int for SetCloudTS.
                        item.SetCloudTS(Convert.ToInt32(DBUtilities.ToUnixTimeUTC(DateTime.Now)));
                        smartImageCtl.Update(item, item.DBKey);
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the int.MinValue markers: CloudTS gets the current Unix time and GlobalProdId
        /// gets 0. An image with both markers is written twice, once per change.
        /// </summary>
        private void FixImage(SmartImageCtl smartImageCtl, SmartImage item)
        {
            if (item.CloudTS == int.MinValue)
            {
                item.SetCloudTS(Convert.ToInt32(DBUtilities.ToUnixTimeUTC(DateTime.Now)));
                smartImageCtl.Update(item, item.DBKey);
            }

            if (item.GlobalProdId == int.MinValue)
            {
                item.GlobalProdId = 0;
                smartImageCtl.Update(item, item.DBKey);
            }
        }

        /// <summary>
        /// For each global settings row, a negative MinusCreditDeleteMinutes is normalised to -1;
        /// for example -30 becomes -1. Every row whose Description does not contain the lowercase
        /// text "default" is deleted. The loop runs over an array copy so deletions do not disturb
        /// it.
        /// </summary>
        private void FixGlobalSettings()
        {
            foreach (var item in dataLoader.GetGlobalSettingsCtl().GetReservoir().GetSmartProducts().ToArray())
            {
                if(item.MinusCreditDeleteMinutes < 0)
                {
                    item.MinusCreditDeleteMinutes = -1;
                    dataLoader.GetGlobalSettingsCtl().Update(item, item.DBKey);
                }

                // Contains is case-sensitive, so a description holding "Default" with a capital D
                // does not match and that row is deleted.
                if (!item.Description.Contains("default"))
                {
                    {
                        LogWriter.Instance.Log(MessageType.WARNING, "Datensatz wird aus GlobalSettings gelöscht!" + item);
                        dataLoader.GetGlobalSettingsCtl().Delete(item);
                        LogWriter.Instance.Log(MessageType.WARNING, item.GetTechnicalDescription() + @" wurde gelöscht!" + item);
                    }
                }
            }
        }

        /// <summary>
        /// Runs every validator from the loader and adds its results to dbCheckMessageContainer,
        /// without changing any data. With onlyError, a validator's messages are passed on only
        /// when it reports an error. Otherwise, validators with errors or warnings are passed on as
        /// they are.
        /// </summary>
        internal void DoCheck(DBCheckMessageContainer dbCheckMessageContainer, bool onlyError)
        {
            if (dataLoader == null)
            {
                LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, Ausgabetexte.DbError);
                return;
            }
            foreach (TaltanorValidator item in GetDataLoader().GetAllValidators())
            {
                TaltanorMessageContainer messageContainer = item.Validate();
                if (onlyError)
                {
                    if (messageContainer.HasError())
                    {
                        // A new container with the same Info is filled with every message of the
                        // validator, warnings included; the filter only decides whether the
                        // validator is reported at all.
                        TaltanorMessageContainer cont = new TaltanorMessageContainer(messageContainer.Info);
                        foreach (TaltanorMessage mess in messageContainer.Messages)
                        {
                            cont.Add(mess);
                        }
                        dbCheckMessageContainer.AddMessage(cont);
                    }
                }
                else
                {
                    // Without onlyError, validators that report neither errors nor warnings are
                    // left out of the result.
                    if (messageContainer.HasErrorOrWarning())
                    {
                        dbCheckMessageContainer.AddMessage(messageContainer);
                    }
                }
            }
        }

        /// <summary>
        /// Repairs drink article groups. Groups numbered 2 to 100000 that are not deletable become
        /// deletable. The not-assigned groups for POOL and PRODUCT are inserted when they have no
        /// stored record. Drink articles with no group get the PRODUCT not-assigned group, and on
        /// major version 65 and later so do drink articles whose group is not of type PRODUCT.
        /// </summary>
        private void FixDrinkArticleGroup()
        {
            // Returns at once when no drink article group controller exists.
            if (dataLoader.GetDrinkArticleGroupsCtl() == null)
            {
                return;
            }
            foreach (var itemModule in DataManager.DataLoaderFactory.Instance.ModuleNumbers)
            {
                // The bounds are exclusive: groups 0, 1 and 100001 and above stay as they are,
                // while group 2 or 100000 becomes deletable.
                foreach (DrinkArticleGroup drinkArticleGroup in dataLoader.GetDrinkArticleGroupsCtl().GetReservoir().GetSmartProducts<DrinkArticleGroup>(itemModule).Where(X => !X.Deleteable && X.Number > 1 && X.Number < 100001))
                {
                    drinkArticleGroup.Deleteable = true;
                    dataLoader.GetDrinkArticleGroupsCtl().Update(drinkArticleGroup, drinkArticleGroup.DBKey);
                }
            }

            DrinkArticleGroup notAssigned = dataLoader.GetDrinkArticleGroupsCtl().NotAssigned(DrinkArticleGroupTypeEnum.POOL);
            // An Id of -1 marks a group that NotAssigned built but that has no stored record yet,
            // so it is inserted.
            if (notAssigned.Id == -1)
            {
                dataLoader.GetDrinkArticleGroupsCtl().Insert(notAssigned);
            }
            var notAssignedProduct = dataLoader.GetDrinkArticleGroupsCtl().NotAssigned(DrinkArticleGroupTypeEnum.PRODUCT);
            if (notAssignedProduct.Id == -1)
            {
                dataLoader.GetDrinkArticleGroupsCtl().Insert(notAssignedProduct);
            }
            // Fetched after the possible insert above, so the group assigned to articles below
            // comes from a lookup made once the PRODUCT group has been stored.
            var noOrderArticle = dataLoader.GetDrinkArticleGroupsCtl().NotAssigned(DrinkArticleGroupTypeEnum.PRODUCT);
            foreach (DrinkArticle item in dataLoader.GetDrinkArticleCtl().GetDrinkArticles())
            {
                // Only drink articles are touched; other entries without a group keep null.
                if (item.IsDrinkArticle() && item.DrinkArticleGroup == null)
                {
                    item.DrinkArticleGroup = noOrderArticle;
                    dataLoader.GetDrinkArticleCtl().Update(item, item.DBKey);
                }
                // Applies only on major version 65 and later; for example, an article in a POOL
                // group is moved to the PRODUCT not-assigned group.
                if(dataLoader.GetMajorVersion() >= 65 && item.IsDrinkArticle() && item.DrinkArticleGroup.Type != DrinkArticleGroupTypeEnum.PRODUCT)
                {
                    item.DrinkArticleGroup = noOrderArticle;
                    dataLoader.GetDrinkArticleCtl().Update(item, item.DBKey);
                }
            }
        }

        /// <summary>
        /// Makes sure the fixed user groups exist with only lock group 1 set: READONLY and
        /// SELF_SERVICE from major version 63, and RCD_CLEANER as well from major version 64.
        /// </summary>
        private void FixUserGroup()
        {
            if (DataManager.DataLoaderFactory.Instance.GetMajorVersion() >= 63)
            {
                FixtUserGroup(UserGroupEnum.READONLY, true, false, false);
                FixtUserGroup(UserGroupEnum.SELF_SERVICE, true, false, false);

            }
            if (DataManager.DataLoaderFactory.Instance.GetMajorVersion() >= 64)
            {
                FixtUserGroup(UserGroupEnum.RCD_CLEANER, true, false, false);
            }
        }

        /// <summary>
        /// Creates or corrects one user group so that it carries exactly the three given lock group
        /// flags. An existing group is changed on a copy and written only when the copy differs
        /// from the stored group. A missing group is built with the enum value as its id, module 0,
        /// and the same 0/86399 time window that FixKey treats as no time limitation.
        /// </summary>
        private void FixtUserGroup(UserGroupEnum userGroupEnum, bool lockGroup1, bool lockGroup2, bool lockGroup3)
        {
            bool isNew = false;
            UserGroup userGroup = UserGroup.Clone(DataLoaderFactory.Instance.GetDataLoader().GetUserGroupCtl().GetUserGroup(userGroupEnum));
            // When userGroup is null, a new group is built and marked for Insert instead of
            // Update.
            if (userGroup == null)
            {
                userGroup = new UserGroup((int)userGroupEnum);
                userGroup.ModuleNr = 0;
                userGroup.TimeEnabled = 0;
                userGroup.TimeDisabled = 86399;
                isNew = true;
            }
            // The flags are applied to new and existing groups alike, so an existing READONLY
            // group with lock group 2 set loses it here.
            userGroup.LockGroup1 = lockGroup1;
            userGroup.LockGroup2 = lockGroup2;
            userGroup.LockGroup3 = lockGroup3;
            // Compared against a fresh lookup, so nothing is written and no notification appears
            // when the stored group already matches.
            if (!userGroup.Equals(GetDataLoader().GetUserGroupCtl().GetUserGroup(userGroupEnum)))
            {
                if (isNew)
                {
                    DataLoaderFactory.Instance.GetDataLoader().GetUserGroupCtl().Insert(userGroup);
                    LogWriter.Instance.LogUserNotification(MessageType.INFO, "UserGroup " + userGroupEnum.ToString() + " wurde erstellt!");
                }
                else
                {
                    DataLoaderFactory.Instance.GetDataLoader().GetUserGroupCtl().Update(userGroup, userGroup.DBKey);
                    LogWriter.Instance.LogUserNotification(MessageType.INFO, "UserGroup " + userGroupEnum.ToString() + " wurde überarbeitet!");
                }
            }
        }

        /// <summary>
        /// Prepares users. Every custom name is cleared, and deletable users on reserved ids are
        /// removed. The special users each schema version needs are then created, or moved to their
        /// expected group. The groups they are assigned to come from FixUserGroup, which DoFix runs
        /// first.
        /// </summary>
        private void FixUser()
        {
            foreach (short itemModule in DataManager.DataLoaderFactory.Instance.ModuleNumbers)
            {
                // Every user with a CustomName, in every module, has it set to null; the list is
                // built before the loop so updates do not change it.
                List<User> customUsers = dataLoader.GetUserCtl().GetReservoir().GetSmartProducts<User>(itemModule).Where(X => X.CustomName != null).ToList();
                foreach (User user in customUsers)
                {
                    user.CustomName = null;
                    dataLoader.GetUserCtl().Update(user, user.DBKey);                    
                }
            }

            // Reserved-id cleanup runs before the CrtUserIfNotExist calls below, so a reserved id
            // freed by a deletion can be filled by a special user created here.
            CheckReservedUserIdsInUse();

            // The major version test is strict: version 50 creates none of these users, version 51
            // creates all of them.
            if(DataManager.DataLoaderFactory.Instance.GetMajorVersion() > 50)
            {
                CrtUserIfNotExist(SpecialUserEnum.SELF_SERVICE_CUSTOMER_CARD, UserGroupEnum.SELF_SERVICE, 0);
                CrtUserIfNotExist(SpecialUserEnum.SELF_SERVICE_HOTEL, UserGroupEnum.SELF_SERVICE, 0);
                CrtUserIfNotExist(SpecialUserEnum.SELF_SERVICE_DEBIT, UserGroupEnum.SELF_SERVICE, 0);
                CrtUserIfNotExist(SpecialUserEnum.SELF_SERVICE_DEFAULT, UserGroupEnum.SELF_SERVICE, 0);
                CrtUserIfNotExist(SpecialUserEnum.SELF_SERVICE_CREDITS, UserGroupEnum.SELF_SERVICE, 0);
                CrtUserIfNotExist(SpecialUserEnum.PAYMENT, UserGroupEnum.PAYMENT, 0);
                CrtUserIfNotExist(SpecialUserEnum.CLEANING_EXTERNAL, UserGroupEnum.CLEANING, 0);
                CrtUserIfNotExist(SpecialUserEnum.REMOTE_ACCESS, UserGroupEnum.REMOTE_ACCESS, 0);
                CrtUserIfNotExist(SpecialUserEnum.MAX, UserGroupEnum.ADMIN, 0);
                CrtUserIfNotExist(SpecialUserEnum.WAITER_FALLBACK, UserGroupEnum.AUTOMATIC, 0);
                CrtUserIfNotExist(SpecialUserEnum.SYSTEM, UserGroupEnum.AUTOMATIC, 0);
                CrtUserIfNotExist(SpecialUserEnum.BREAKFIRST, UserGroupEnum.BREAKFAST, 0);
            }
            // SELF_SERVICE_INFO belongs to SELF_SERVICE from major version 63 and to READONLY on
            // versions 51 to 62; an existing user in the other group is regrouped by
            // CrtUserIfNotExist.
            if (DataManager.DataLoaderFactory.Instance.GetMajorVersion() >= 63)
            {
                CrtUserIfNotExist(SpecialUserEnum.SELF_SERVICE_INFO, UserGroupEnum.SELF_SERVICE, 0);                
            }
            else if (DataManager.DataLoaderFactory.Instance.GetMajorVersion() > 50)
            {
                CrtUserIfNotExist(SpecialUserEnum.SELF_SERVICE_INFO, UserGroupEnum.READONLY, 0);
            }

            if(DataManager.DataLoaderFactory.Instance.GetMajorVersion() >= 63)
            {
                // User 998 is looked up by fixed id and given the SELF_SERVICE group on every run
                // from major version 63, even when it is already in that group.
                User selfServiceInfoUser = GetDataLoader().GetUserCtl().GetUser(998);
                selfServiceInfoUser.SetUserGroup(GetDataLoader().GetUserGroupCtl().GetUserGroup(UserGroupEnum.SELF_SERVICE));
                GetDataLoader().GetUserCtl().Update(selfServiceInfoUser, selfServiceInfoUser.DBKey);
            }

            // Most of these calls repeat ones made above; once the user exists in the right group,
            // CrtUserIfNotExist changes nothing, so the repeats only matter for DISPLAY_LOCK,
            // which is new in this block.
            if(DataManager.DataLoaderFactory.Instance.GetMajorVersion() >= 63)
            {
                CrtUserIfNotExist(SpecialUserEnum.DISPLAY_LOCK, UserGroupEnum.READONLY, 0);
                CrtUserIfNotExist(SpecialUserEnum.SELF_SERVICE_CUSTOMER_CARD, UserGroupEnum.SELF_SERVICE, 0);
                CrtUserIfNotExist(SpecialUserEnum.SELF_SERVICE_HOTEL, UserGroupEnum.SELF_SERVICE, 0);
                CrtUserIfNotExist(SpecialUserEnum.SELF_SERVICE_DEBIT, UserGroupEnum.SELF_SERVICE, 0);
                CrtUserIfNotExist(SpecialUserEnum.SELF_SERVICE_DEFAULT, UserGroupEnum.SELF_SERVICE, 0);
                CrtUserIfNotExist(SpecialUserEnum.SELF_SERVICE_CREDITS, UserGroupEnum.SELF_SERVICE, 0);
                CrtUserIfNotExist(SpecialUserEnum.PAYMENT, UserGroupEnum.PAYMENT, 0);
                // Runs after DISPLAY_LOCK is created above, so the access code can be attached to
                // an existing user.
                CrtAccessCodeIfNotExist(SpecialUserEnum.DISPLAY_LOCK, UserGroupEnum.READONLY, "1111");
            }

            // ZVT_PAYMENT is added only from major version 64.
            if(DataManager.DataLoaderFactory.Instance.GetMajorVersion() >= 64)
            {
                CrtUserIfNotExist(SpecialUserEnum.ZVT_PAYMENT, UserGroupEnum.PAYMENT, 0);

            }
        }
                
        /// <summary>
        /// Deletes every deletable user whose id MuxUser marks as reserved and lists each deleted
        /// id and display name in one warning notification. When no such user exists, nothing is
        /// logged.
        /// </summary>
        internal void CheckReservedUserIdsInUse()
        {
            List<User> users = dataLoader.GetUserCtl().GetReservoir().GetSmartProducts().Where(u => MuxUser.IsReservedId(u.Id)).Where(d => d.IsDeletable).ToList();
            if (users.Count > 0)
            {
                // The header lines are written only when at least one user is deleted, so the
                // message never appears empty.
                string message = "----------------------------------------------------------------\n";
                message += "Folgende Benutzer-IDs wurden gelöscht!\n";
                message += "Sie sind für Sonderbenutzer reserviert und sollten nicht verwendet werden:\n";
                message += "----------------------------------------------------------------\n";
                foreach (User deletableUser in users)
                {
                    if (deletableUser.IsDeletable)
                    {
                        message += $"ID: {deletableUser.Id}, Name: {deletableUser.DisplayMember}\n";
                        GetDataLoader().GetUserCtl().Delete(deletableUser);
                    }
                }
                LogWriter.Instance.LogUserNotification(MessageType.WARNING, message);
            }
        }


        /// <summary>
        /// Makes sure the special user whose id is the numeric value of userEnum exists and belongs
        /// to userGroupEnum. A missing user is inserted with the given Deletable value. An existing
        /// user in another group is moved with Alter, and its Deletable value is not changed.
        /// </summary>
        private void CrtUserIfNotExist(SpecialUserEnum userEnum, UserGroupEnum userGroupEnum, int deletable)
        {
            User user = GetDataLoader().GetUserCtl().GetUser((int)userEnum);
            if (user == null)
            {
                user = new User((int)userEnum);
                user.Deletable = deletable;
                user.SetUserGroup(GetDataLoader().GetUserGroupCtl().GetUserGroup(userGroupEnum));
                GetDataLoader().GetUserCtl().Insert(user);
                LogWriter.Instance.LogUserNotification(MessageType.WARNING, "Fehlender User wurde erstellt! " + user.GetTechnicalDescription());                
            }
            else
            {
                // Group membership is compared by the group's enum value, so a user already in the
                // expected group is not written again.
                if (user.UserGroup.UserGroupEnum != userGroupEnum)
                {
                    user.SetUserGroup(GetDataLoader().GetUserGroupCtl().GetUserGroup(userGroupEnum));
                    GetDataLoader().GetUserCtl().Alter(user);
                    LogWriter.Instance.LogUserNotification(MessageType.WARNING, "Der User war einer Falschen Gruppe zugeordnet! " + user.GetTechnicalDescription());
                }
            }
        }

        /// <summary>
        /// Gives the user the access code unless it already has it. When the code is already in
        /// use, a warning is shown and nothing is inserted, so two users never receive the same
        /// code from this method.
        /// </summary>
        private void CrtAccessCodeIfNotExist(SpecialUserEnum userEnum, UserGroupEnum userGroupEnum, string code)
        {
            User user = GetDataLoader().GetUserCtl().GetUser((int)userEnum);
            // Only the given user's codes are searched here; CheckCodeExist below then looks at
            // the code regardless of owner.
            AccessCode acc = GetDataLoader().GetAccessCodeCtl().GetAccessCodes(user).Find(X => X.Code == code);
            if (acc == null)
            {
                if (GetDataLoader().GetAccessCodeCtl().CheckCodeExist(code))
                {
                    LogWriter.Instance.LogUserNotification(MessageType.WARNING, "Accesscode " + code + "wird bereits verwendet und kann dem User " + Util.EnumTranslate(userGroupEnum) + " nicht zugeordnet werden.!");
                    return;
                }
                AccessCode accessCode = new AccessCode();
                accessCode.SetUser(user);
                accessCode.Code = code;
                GetDataLoader().GetAccessCodeCtl().Insert(accessCode);
                LogWriter.Instance.Log(MessageType.INFO, "Fehlender Accesscode wurde erstellt! " + accessCode);
            }
        }

        /// <summary>
        /// Deletes key-value rows whose key contains either marker text. The loop runs over an
        /// array copy so deleting does not disturb it.
        /// </summary>
        private void FixKeyValueStore()
        {
            foreach (var item in dataLoader.GetKeyValueStoreCtl().GetReservoir().GetSmartProducts().ToArray())
            {
                // Rows whose key contains "TaltanorComposite" or "ObsatraVersion" are removed.
                if (item.Key.Contains("TaltanorComposite"))
                {
                    LogWriter.Instance.Log(MessageType.WARNING, @" Datensatz wird aus KeyValueStore gelöscht!" + item);
                    dataLoader.GetKeyValueStoreCtl().Delete(item);
                    LogWriter.Instance.Log(MessageType.WARNING, item.GetTechnicalDescription() + @" wurde gelöscht!" + item);
                }

                if (item.Key.Contains("ObsatraVersion"))
                {
                    LogWriter.Instance.Log(MessageType.WARNING, @" Datensatz wird aus KeyValueStore gelöscht!" + item);
                    dataLoader.GetKeyValueStoreCtl().Delete(item);
                    LogWriter.Instance.Log(MessageType.WARNING, item.GetTechnicalDescription() + @" wurde gelöscht!" + item);
                }
            }
        }

        /// <summary>
        /// Makes each tap key's start/stop behaviour match whether it has a start key. DEFAULT with
        /// a start key becomes EXTERNAL, and EXTERNAL without one becomes INTERNAL. Because of the
        /// else-if, a key is changed at most once per run.
        /// </summary>
        private void FixTapKey()
        {
            TapKeyCtl tapKeyCtl = dataLoader.GetTapKeyCtl();
            foreach (short moduleNr in tapKeyCtl.GetSmartReservoir().GetModuleNumbers())
            {
                foreach (TapKey tapKey in tapKeyCtl.GetReservoir().GetSmartProducts(moduleNr))
                {
                    if (tapKey.StartStopBehaviour == StartStopBehaviourEnum.DEFAULT && tapKey.StartKey != null)
                    {
                        tapKey.StartStopBehaviour = StartStopBehaviourEnum.EXTERNAL;
                        tapKeyCtl.Update(tapKey, tapKey.DBKey);
                    }
                    else if (tapKey.StartStopBehaviour == StartStopBehaviourEnum.EXTERNAL && tapKey.StartKey == null)
                    {
                        tapKey.StartStopBehaviour = StartStopBehaviourEnum.INTERNAL;
                        tapKeyCtl.Update(tapKey, tapKey.DBKey);
                    }
                }
            }
        }
        /// <summary>
        /// Runs the per-module key repair for every module that has keys.
        /// </summary>
        private void FixKey()
        {
            foreach (short moduleNr in dataLoader.GetKeyCtl().GetReservoir().GetModuleNumbers())
            {
                FixKey(moduleNr);
            }
        }

        /// <summary>
        /// Repairs all keys of one module. Start keys are removed from CAN nodes that are not
        /// displays. Keys without a CanNode get breakfast mode, time limitation and colour scheme
        /// corrected. For all keys, time windows, piece counts and permanent debit flags are
        /// normalised, and Amount is recomputed from the key's components. Amount corrections are
        /// gathered into one user notification per module.
        /// </summary>
        private void FixKey(short moduleNr)
        {
            KeyCtl keyCtl = dataLoader.GetKeyCtl();
            // Reset for each call, so amount corrections appear as one notification per module.
            TaltanorMessage lpMessage = null;

            // Iterates over an array copy because start keys can be deleted while the loop runs.
            foreach (Key key in keyCtl.GetReservoir().GetSmartProducts(moduleNr).ToArray())
            {
                if (key.CanNode != null)
                {
                    var cb = dataLoader.GetCircuitBoardCtl().GetCircuitBoard(key.CanNode);
                    // Keys on a node whose circuit board is unknown are left alone; only a known
                    // board of another type triggers the start key removal.
                    if (cb != null && cb.CircuitBoardEnum != CircuitBoardEnum.DISPLAY_MODULE)
                    {
                        //If the CanNode is not a display, its start key is deleted.
                        bool isSpecKey = false;
                        // The start key is searched by module, bus id and the configured start key
                        // sequence; isSpecKey is set by GetKey, and when it comes back true the
                        // key found is not deleted.
                        var startKey = keyCtl.GetKey(moduleNr, key.GetBusId(), DataManager.DataLoaderFactory.Instance.TaltanorBasicSettings.StartKeySequnce, MuxKey.GetValidKeyTypeEnums(), ref isSpecKey);
                        if (startKey != null && !isSpecKey)
                        {
                            LogWriter.Instance.Log(MessageType.WARNING, "Starttaste für " + key.CanNode.GetTechnicalDescription() + " wird gelöscht, da der CanNode kein Display ist.!");
                            keyCtl.Delete(startKey);
                            // If the current key was the start key, it has just been deleted, so
                            // the remaining checks are skipped for it.
                            if (startKey.DBKey.Equals(key.DBKey))
                            {
                                continue;
                            }
                        }
                    }
                }
                else
                {
                    // Breakfast mode is switched off for key types that MuxKey reports as not
                    // supporting it.
                    if(key.BreakfastMode && !MuxKey.SupporsBreakfastMode(key.Type))
                    {
                        key.BreakfastMode = false;
                        keyCtl.Update(key, key.DBKey);
                    }
                    // A time limitation covering 0 to 86399 is treated as no limitation. The
                    // assignment that follows always yields false, because the same condition was
                    // just found true.
                    if (key.TimeLimitationActive && (key.GetTimeEnabled() == 0) && (key.GetTimeDisabled() == 86399))
                    {
                        key.TimeLimitationActive = !((key.GetTimeEnabled() == 0) && (key.GetTimeDisabled() == 86399));
                        keyCtl.Update(key, key.DBKey);
                        LogWriter.Instance.Log(MessageType.INFO, "für Key " + key.GetTechnicalDescription() + " wurde TimeLimitationActive korregiert.");
                    }

                    // int.MinValue is replaced by colour scheme 0.
                    if (key.ColorScheme == int.MinValue)
                    {
                        key.ColorScheme = 0;
                        keyCtl.Update(key, key.DBKey);
                    }
                }

                // For keys that are not START keys and have no time limitation, a TimeDisabled of
                // 86340, or of 59 and below, is raised to 86399; for example 30 becomes 86399,
                // while 3600 is kept.
                if (key.Type != KeyTypeEnum.START && !key.TimeLimitationActive)
                {
                    if (key.GetTimeDisabled() == 86340)
                    {
                        key.SetTimeDisabled(86399);
                        keyCtl.Update(key, key.DBKey);
                        LogWriter.Instance.Log(MessageType.INFO, "für Key " + key.GetTechnicalDescription() + " wurde TimeDisabled korregiert.");
                    }
                    if (key.GetTimeDisabled() <= 59)
                    {
                        key.SetTimeDisabled(86399);
                        keyCtl.Update(key, key.DBKey);
                        LogWriter.Instance.Log(MessageType.INFO, "für Key " + key.GetTechnicalDescription() + " wurde TimeDisabled korregiert.");
                    }
                }
                if(key.Type == KeyTypeEnum.PIECES)
                {
                    // A PIECES key with 0 pieces or the int.MinValue marker gets 1 piece.
                    if(key.Pieces == 0 || key.Pieces == int.MinValue)
                    {
                        key.Pieces = 1;
                        keyCtl.Update(key, key.DBKey);
                        LogWriter.Instance.Log(MessageType.INFO, "für Key " + key.GetTechnicalDescription() + " wurde Pieces von 0 auf 1 korregiert.");
                    }
                }

                // MODULE keys never keep permanent debit; both flags are cleared together with one
                // Update.
                if (key.Type == KeyTypeEnum.MODULE)
                {
                    if(key.PermanentDebitActive || key.PermanentDebitAllowed)
                    {
                        key.PermanentDebitActive = false;
                        key.PermanentDebitAllowed = false;
                        keyCtl.Update(key, key.DBKey);                        
                    }
                }

                // An undefined key type is only reported; the key itself is not changed.
                if (!Enum.IsDefined(typeof(KeyTypeEnum), key.Type))
                {
                    LogWriter.Instance.LogUserNotification(MessageType.WARNING, "Taste " + key.Id + " KeyTypeEnum " + ((int)key.Type) + " ist nicht definiert!");
                }
                // KeyComponentsAssembly derives the amount from the key's components; when it
                // differs from the stored Amount, the derived value is written and the key is
                // listed in the module's notification.
                KeyComponentsAssembly kcAssembly = new KeyComponentsAssembly(key);
                if (kcAssembly.Key.Amount != kcAssembly.GetAmount())
                {
                    kcAssembly.Key.Amount = kcAssembly.GetAmount();
                    keyCtl.Update(key, key.DBKey);
                    string sb = "Key " + key.GetTechnicalDescription() + " wurde korrigiert.";
                    if (lpMessage == null)
                    {
                        lpMessage = LogWriter.Instance.LogUserNotification(MessageType.INFO, sb);
                    }
                    else
                    {
                        LogWriter.Instance.AppendToUserNotification(lpMessage, MessageType.INFO, sb);
                    }
                }
            }
        }

        /// <summary>
        /// From major version 65, every module with a SelfServiceTimeoutSeconds other than 0 is set
        /// to 0 and updated; older schemas are left alone.
        /// </summary>
        internal void FixModule()
        {
            if(GetDataLoader().GetMajorVersion() >= 65)
            {
                foreach (var module in GetDataLoader().GetModuleCtl().GetSmartReservoir().GetSmartProducts<ObsaTra.Model.Data.Module>(true))
                {
                    if(module.SelfServiceTimeoutSeconds != 0)
                    {
                        module.SelfServiceTimeoutSeconds = 0;
                        GetDataLoader().GetModuleCtl().Update(module, module.DBKey);
                    }
                }
            }
        }

        /// <summary>
        /// Repairs locks. When the lock factory removes duplicate related-display entries, the
        /// reservoir is cleared and reloaded so that in-memory locks match the table again. Every
        /// lock of type RELATED_CAN_DISPLAY is then switched to CAN_DISPLAY.
        /// </summary>
        internal void FixLock()
        {
            LockCtl lockCtl = dataLoader.GetLockCtl();

            // DeleteDoubleEntry_RELATED_CAN_DISPLAY returns -1 when the reload is not needed; any
            // other value leads to the reservoir being rebuilt from the active module connection.
            if ((lockCtl.GetFactory() as LockFactory).DeleteDoubleEntry_RELATED_CAN_DISPLAY() != -1)
            {
                lockCtl.GetReservoir().Clear();
                lockCtl.GetFactory().LoadData(lockCtl,DataManager.DataLoaderFactory.Instance.GetActModuleConnection());
                // Only schemas up to major version 62 get the default user assigned after the
                // reload.
                if (DataManager.DataLoaderFactory.Instance.GetMajorVersion() <= 62)
                {
                    lockCtl.SetDefaultUser(dataLoader.GetUserCtl().GetReservoir());

                }
            }

            foreach (short moduleNr in lockCtl.GetReservoir().GetModuleNumbers())
            {
                // Iterates over an array copy of each module's locks while updates are written.
                foreach (Data.Lock item in lockCtl.GetReservoir().GetSmartProducts(moduleNr).ToArray())
                {
                    // The type change is logged with the lock and then written with Update.
                    if (item.Type == LockTypeEnum.LOCK_TYPE_RELATED_CAN_DISPLAY)
                    {
                        LogWriter.Instance.Log(MessageType.WARNING, "Lock Type wird von " + LockTypeEnum.LOCK_TYPE_RELATED_CAN_DISPLAY + "auf " + LockTypeEnum.LOCK_TYPE_CAN_DISPLAY + " geändert!");
                        LogWriter.Instance.Log(MessageType.WARNING, "Lock: ", item);
                        item.Type = LockTypeEnum.LOCK_TYPE_CAN_DISPLAY;
                        lockCtl.Update(item, item.DBKey);
                    }
                    if(!item.ShowInverted)
                    {
                        lockCtl.Update(item, item.DBKey);
                    }
                }
            }
        }

        /// <summary>
        /// Keeps exactly one global lock per module. A missing lock is created with lock group 1
        /// only. Locks for modules that no longer exist are deleted, and when a module has several
        /// locks, all but the one with the highest Id are deleted. Nothing happens when there is no
        /// CAN domain name controller.
        /// </summary>
        private void FixLockGroup()
        {
            if (GetDataLoader().GetCanDomainNameCtl() != null)
            {

                foreach (var itemModule in DataManager.DataLoaderFactory.Instance.GetModuls())
                {
                    var glock = GetDataLoader().GetGlobalLockCtl().GetGlobalLockByModulNr(itemModule.Number);
                    if (glock == null)
                    {
                        //create default for module
                        glock = new GlobalLock();
                        glock.ModuleId = itemModule.Number;
                        // A new module gets lock group 1 set to 1, and groups 2 and 3 set to the
                        // int.MinValue null marker.
                        glock.LockGroup1 = 1;
                        glock.LockGroup2 = int.MinValue;
                        glock.LockGroup3 = int.MinValue;
                        GetDataLoader().GetGlobalLockCtl().Insert(glock);
                    }
                }
                // Checked against GetModuls; a lock whose ModuleId matches no module number is
                // deleted.
                foreach (var item in GetDataLoader().GetGlobalLockCtl().GetReservoir().GetSmartProducts().ToList())
                {
                    //check if module is missing and if so delete item
                    if (DataManager.DataLoaderFactory.Instance.GetModuls().Find(x => x.Number == item.ModuleId) == null)
                    {
                        GetDataLoader().GetGlobalLockCtl().Delete(item);
                    }
                }
                int modulId = -1;
                // Sorted by module and then by descending Id, so the first lock seen for a module
                // has the highest Id and is kept. For example, locks with Ids 7 and 5 for module 3
                // keep 7 and delete 5.
                foreach (var item in GetDataLoader().GetGlobalLockCtl().GetReservoir().GetSmartProducts().OrderBy(X => X.ModuleId).ThenByDescending(Y => Y.Id).ToList())
                {
                    if (modulId == item.ModuleId)
                    {
                        GetDataLoader().GetGlobalLockCtl().Delete(item);
                        LogWriter.Instance.Log(MessageType.INFO, "Ticket #4574 --> Datensatz wurde gelöscht weil er mehrfach existiert ", item);
                    }
                    // Remembers the module of the row just seen; -1 as the start value means the
                    // first row is never treated as a duplicate.
                    modulId = item.ModuleId;
                }
            }
        }

        /// <summary>
        /// Repairs CAN display records per module. Records whose CanNode is not a display module
        /// are deleted. Default texts of display modules are normalised to four lines, and the
        /// fourth text line is cleared.
        /// </summary>
        private void FixCanDisplays()
        {
            CanDisplayCtl canDisplayCtl = dataLoader.GetCanDisplayCtl();

            foreach (short moduleNr in canDisplayCtl.GetReservoir().GetModuleNumbers())
            {
                foreach (CanDisplay canDisplay in canDisplayCtl.GetReservoir().GetSmartProducts(moduleNr).ToArray())
                {
                    if (canDisplay.CanNode.Type != CanNodeTypeEnum.DISPLAY_MODULE)
                    {
                        // If this item is not configured as a display, it should be deleted.
                        LogWriter.Instance.Log(MessageType.WARNING, "Löschen von Datenbankeintrag CanDisplay da es kein Display ist.");
                        LogWriter.Instance.Log(MessageType.WARNING, "CanDisplay: ", canDisplay);
                        canDisplayCtl.Delete(canDisplay);
                    }

                    // The normalised form is compared with the stored text first, so only displays
                    // whose text actually changes are written.
                    if (canDisplay.CanNode.Type == CanNodeTypeEnum.DISPLAY_MODULE && !string.Equals(canDisplay.DefaultTexts, SetCanDisplayDefaultTexts(canDisplay.DefaultTexts)))
                    {
                        canDisplay.DefaultTexts = SetCanDisplayDefaultTexts(canDisplay.DefaultTexts);
                        canDisplayCtl.Update(canDisplay, canDisplay.DBKey);
                    }

                    // Index 3 is the fourth line; any text there is logged and replaced by an
                    // empty string.
                    if (canDisplay.GetText(3) != string.Empty)
                    {
                        LogWriter.Instance.Log(MessageType.WARNING, canDisplay.GetTechnicalDescription() + "Zeile 4 wird auf Empty gesetzt", canDisplay);
                        canDisplay.SetText(string.Empty, 3);
                        canDisplayCtl.Update(canDisplay, canDisplay.DBKey);
                    }
                }
            }
        }

        /// <summary>
        /// Normalises a newline-separated text to exactly four lines, each followed by '\n'.
        /// Missing lines are padded with empty ones and extra lines are dropped. For example,
        /// "A\nB" becomes "A\nB\n\n\n", and null or empty becomes "\n\n\n\n". Running the result
        /// through again gives the same text, because its trailing fifth empty part is ignored.
        /// </summary>
        internal string SetCanDisplayDefaultTexts(string defaultTexts)
        {
            var actTexts = new string[] { "","","","" }; 
            if(!string.IsNullOrEmpty(defaultTexts))
            {
                string[] texts = defaultTexts.Split('\n');
                for (int i = 0; i < 4; i++)
                {
                    if (i < texts.Length)
                    {
                        actTexts[i] = texts[i];
                    }
                }
            }

            var defaultText = "";
            for (int i = 0; i < 4; i++)
            {
                defaultText = defaultText + actTexts[i] + '\n';
            }
            return defaultText;
        }


        /// <summary>
        /// CAN nodes with an update interval of 0 get 250 ms. Afterwards the domain manager's
        /// RepairCanNodeOwners runs once for all modules.
        /// </summary>
        private void FixCanNodes()
        {
            foreach (short moduleNr in dataLoader.GetCanNodeCtl().GetReservoir().GetModuleNumbers())
            {
                foreach (CanNode canNode in dataLoader.GetCanNodeCtl().GetReservoir().GetSmartProducts(moduleNr))
                {
                    if(canNode.UpdateIntervalMs == 0)
                    {
                        canNode.UpdateIntervalMs = 250;
                        dataLoader.GetCanNodeCtl().Update(canNode, canNode.DBKey);
                    }
                }
            }
            dataLoader.GetDomainManager().RepairCanNodeOwners();
        }

        /// <summary>
        /// Tidies tap layouts per module in four passes. Empty layouts are deleted and all others
        /// are rewritten. A flow-counter-only layout is deleted when that flow counter also has
        /// other layouts. Layouts the controller says to ignore are deleted. CASHBOX layouts with
        /// mix valve group 0 get the null marker.
        /// </summary>
        private void FixTapLayout()
        {
            LogWriter.Instance.Log(MessageType.INFO, "Die folgenden Updates auf TapLayout werden immer ausgeführt und sind kein Hinweis auf einen Fehler...");
            TapLayoutCtl tapLayoutCtl = dataLoader.GetTapLayoutCtl();
            // Module numbers come from the CanNode reservoir, so tap layouts of a module with no
            // CAN nodes are not visited.
            foreach (short moduleNr in dataLoader.GetCanNodeCtl().GetReservoir().GetModuleNumbers())
            {
                // DeleteIfEmpty both tests and deletes. Every layout it keeps is written back with
                // Update, which the log line above announces as expected.
                foreach (TapLayout tapLayout in tapLayoutCtl.GetReservoir().GetSmartProducts(moduleNr).ToArray())
                {
                    if (tapLayoutCtl.DeleteIfEmpty(tapLayout))
                    {
                        LogWriter.Instance.Log(MessageType.WARNING, "Datenbankeintrag TapLayout wurde gelöscht da keine Abhängigkeiten (TapPool,Valve,EmptyIndicator,FlowCounter) mehr existieren");
                        LogWriter.Instance.Log(MessageType.WARNING, "TapLayout: ", tapLayout);
                    }
                    else
                    {
                        tapLayoutCtl.Update(tapLayout, tapLayout.DBKey);
                    }
                }

                // Each pass reads the reservoir again, so layouts deleted in an earlier pass are
                // not seen here.
                foreach (TapLayout tapLayout in tapLayoutCtl.GetReservoir().GetSmartProducts(moduleNr).ToArray())
                {
                    if (tapLayout.FlowCounter != null && tapLayout.Valve == null)
                    {
                        // With more than one layout for the flow counter, this valve-less layout
                        // is deleted; a flow counter with only this one layout keeps it.
                        List<TapLayout> tapLayouts = tapLayoutCtl.GetTapLayouts(tapLayout.FlowCounter);
                        if (tapLayouts.Count > 1)
                        {
                            LogWriter.Instance.Log(MessageType.WARNING, "Datenbankeintrag TapLayout soll gelöscht werden, da der Flowcounter sowohl mit Ventil als auch ohne Ventil angelegt ist");
                            LogWriter.Instance.Log(MessageType.WARNING, "TapLayout: ", tapLayout);
                            tapLayoutCtl.Delete(tapLayout);
                        }
                    }
                }

                // IgnoreTapLayout decides which layouts count as unneeded; each one it reports is
                // deleted.
                foreach (TapLayout tapLayout in tapLayoutCtl.GetReservoir().GetSmartProducts(moduleNr).ToArray())
                {
                    if (tapLayoutCtl.IgnoreTapLayout(tapLayout))
                    {
                        LogWriter.Instance.Log(MessageType.WARNING, "TapLayout wird gelöscht, weil es leer ist, oder nicht gebraucht wird. : ", tapLayout);
                        tapLayoutCtl.Delete(tapLayout);
                    }
                }
                // No array copy here, because this pass only updates and never deletes.
                foreach (TapLayout tapLayout in tapLayoutCtl.GetReservoir().GetSmartProducts(moduleNr))
                {
                    if (tapLayout.Type == TapLayoutTypeEnum.CASHBOX && tapLayout.MixValveGroupId == 0)
                    {
                        LogWriter.Instance.Log(MessageType.WARNING, "#4438: MixValveGroupId wird von 0 auf NULL gesetzt", tapLayout);
                        // int.MinValue is the null marker, as the log text says: a mix valve group
                        // of 0 becomes NULL.
                        tapLayout.MixValveGroupId = int.MinValue;
                        tapLayoutCtl.Update(tapLayout, tapLayout.DBKey);
                    }
                }
            }
            LogWriter.Instance.Log(MessageType.INFO, "... Fertig mit Update auf TapLayout.");
        }

        /// <summary>
        /// Repairs empty indicators per module. Indicators without a name get one through
        /// ResetName. Every non-subscriber indicator numbered 21 or higher is set to type FWLINE.
        /// The type changes from all modules are gathered into a single user notification.
        /// </summary>
        private void FixEmptyIndicator()
        {
            EmptyIndicatorCtl emptyIndicatorCtl = dataLoader.GetEmptyIndicatorCtl();
            // Declared outside the module loop, so type changes from every module share one
            // notification.
            TaltanorMessage lpMessage = null;

            foreach (short moduleNr in emptyIndicatorCtl.GetReservoir().GetModuleNumbers())
            {
                foreach (EmptyIndicator emptyIndicator in emptyIndicatorCtl.GetReservoir().GetSmartProducts(moduleNr, false).ToArray())
                {
                    if (string.IsNullOrEmpty(emptyIndicator.Name))
                    {
                        emptyIndicatorCtl.ResetName(emptyIndicator, true);
                    }
                }

                foreach (EmptyIndicator emptyIndicator in emptyIndicatorCtl.GetReservoir().GetSmartProducts(moduleNr, true).ToArray())
                {
                    // Subscriber indicators and indicators numbered below 21 keep their type; for
                    // example number 21 of another type becomes FWLINE.
                    if (!emptyIndicator.IsSubscriber && emptyIndicator.Number >= 21 && emptyIndicator.Type != EmptyIndicatorType.FWLINE)
                    {
                        emptyIndicator.Type = EmptyIndicatorType.FWLINE;
                        emptyIndicatorCtl.Update(emptyIndicator, emptyIndicator.DBKey);
                        string sb = emptyIndicator.GetTechnicalDescription() + " wurde auf Fasswechsler Line gesetzt";
                        if (lpMessage == null)
                        {
                            lpMessage = LogWriter.Instance.LogUserNotification(MessageType.INFO, sb);
                        }
                        else
                        {
                            LogWriter.Instance.AppendToUserNotification(lpMessage, MessageType.INFO, sb);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Lets the drink-articles-in-use factory delete entries of missing modules, then asks the
        /// loader for the controller again with true.
        /// </summary>
        internal void FixDrinkArticlesInUse()
        {
            DrinkArticlesInUseCtl daiuCtl = dataLoader.GetDrinkArticlesInUseCtl(false);
            OnCheckEvent(new CheckEventArgs("Reading DrinkArticles Data..."));

            (daiuCtl.GetFactory() as DrinkArticlesInUseFactory).DeletMissingModule();

            GetDataLoader().GetDrinkArticlesInUseCtl(true);
        }

        /// <summary>
        /// Normalises drink articles in two passes. The first fixes stored fields: Windows line
        /// breaks in short names, a null name, missing group, old group id marker, image id 0 and
        /// the DEFAULT type. The second recomputes each drink article's type and use for every
        /// module and logs every type change.
        /// </summary>
        internal void FixDrinkArticles()
        {
            DrinkArticleCtl daCtl = dataLoader.GetDrinkArticleCtl();
            OnCheckEvent(new CheckEventArgs("Reading DrinkArticles Data..."));
            foreach (DrinkArticle item in daCtl.GetReservoir().GetSmartProducts())
            {
                bool update = false;
                if (item.IsDrinkArticle())
                {
                    // "\r\n" becomes "\n" in both short names; for example "Pils\r\n0,3" becomes
                    // "Pils\n0,3".
                    if (item.ShortName1 != null && item.ShortName1.Contains("\r\n"))
                    {
                        item.ShortName1 = item.ShortName1.Replace("\r\n", "\n");
                        update = true;
                    }
                    if (item.ShortName2 != null && item.ShortName2.Contains("\r\n"))
                    {
                        item.ShortName2 = item.ShortName2.Replace("\r\n", "\n");
                        update = true;
                    }
                }
                if (item.Name == null)
                {
                    item.Name = "";
                    update = true;
                }

                if (item.DrinkArticleGroup == null)
                {
                    // A missing group becomes a group object with id -1, which
                    // FixDrinkArticleGroup treats as not stored when it looks up not-assigned
                    // groups.
                    item.DrinkArticleGroup = new DrinkArticleGroup(-1);
                    update = true;
                }
                if (item.ProductGroupId__obsolete == int.MinValue)
                {
                    item.ProductGroupId__obsolete = -1;
                    update = true;
                }
                // Image id 0 is replaced by the int.MinValue null marker.
                if (item.ImageId == 0)
                {
                    item.ImageId = int.MinValue;
                    update = true;
                }

                if (item.Type == DrinkArticleTypeEnum.DEFAULT)
                {
                    item.SetType(DrinkArticleTypeEnum.KNOWN);
                    update = true;
                }

                // All field corrections are collected and written with one UpdateData call through
                // the factory, and only when at least one field changed.
                if (update)
                {
                    daCtl.GetFactory().UpdateData(item, item.DBKey);
                }
            }

            OnCheckEvent(new CheckEventArgs("Reading DrinkArticles State..."));
            // Runs after all stored fields are corrected, so the type recomputation sees the
            // normalised values.
            foreach (DrinkArticle item in daCtl.GetReservoir().GetSmartProducts())
            {
                if (item.IsDrinkArticle())
                {
                    foreach (short moduleNumber in DataManager.DataLoaderFactory.Instance.ModuleNumbers)
                    {
                        // Captured per module, so the comparison below reports only changes made
                        // by this module's UpdateArticleTypeAndUse call.
                        DrinkArticleTypeEnum olsType = item.Type;
                        daCtl.UpdateArticleTypeAndUse(moduleNumber, item);
                        // A change from UNKNOWN to NOT_ASSIGNED is undone and written with Alter,
                        // so such an article keeps UNKNOWN and no change is logged for it.
                        if (olsType == DrinkArticleTypeEnum.UNKNOWN && item.Type == DrinkArticleTypeEnum.NOT_ASSIGNED)
                        {
                            item.SetType(DrinkArticleTypeEnum.UNKNOWN);
                            daCtl.Alter(item);
                        }
                        if (item.Type != olsType)
                        {
                            LogWriter.Instance.Log(MessageType.WARNING, "Der Status des Artikel wurde von " + olsType + " auf " + item.Type + " gefixet." + item.GetTechnicalDescription());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Checks in-use entries of every module in ModuleNumbers against the module composite.
        /// </summary>
        private void FixDrinkArticlesIsUse()
        {
            foreach (short moduleNr in DataManager.DataLoaderFactory.Instance.ModuleNumbers)
            {
                // Iterates over an array copy so entries can be deleted inside the loop.
                foreach (var item in dataLoader.GetDrinkArticlesInUseCtl(false).GetReservoir().GetSmartProducts<DrinkArticlesInUse>(moduleNr).ToArray())
                {
                    // An entry whose module is missing from TaltanorComposite is deleted.
                    if(DataManager.DataLoaderFactory.Instance.TaltanorComposite.GetTaltanorModule(moduleNr) == null)
                    {
                        LogWriter.Instance.Log(MessageType.WARNING, "Eintrag in DrinkArticlesIsUse wird gelöscht, da das Modul nicht mehr existiert.");
                        dataLoader.GetDrinkArticlesInUseCtl(false).Delete(item);
                    }
                }
            }
        }

        /// <summary>
        /// Cleans dedicated articles per module. An entry without a key is deleted through a copy
        /// that carries a placeholder key with id -1 in the active module. Pieces outside the
        /// configured range are clamped to its nearest end.
        /// </summary>
        private void FixDedicatedArticle()
        {
            Range range = SysParams.GetRange<Range>("PiecesDedicatedArticle");
            foreach (short moduleNr in dataLoader.GetDedicatedArticleCtl().GetReservoir().GetModuleNumbers())
            {
                dataLoader.GetDedicatedArticleCtl().GetReservoir().GetSmartProducts(moduleNr);
                foreach (DedicatedArticle item in dataLoader.GetDedicatedArticleCtl().GetReservoir().GetSmartProducts(moduleNr).ToArray())
                {
                    if (item.Key == null)
                    {
                        LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "In DedicatedArticle gibt es einen Key NULL. Möglich, dass er durch einen DB Eintrag durch KeyId=-1 erfolgte.");
                        LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "Es wird versucht diesen zu löschen...");
                        // The delete is issued on a copy whose key is module = active module, id =
                        // -1, so it targets the row stored with KeyId -1 that produced the null
                        // key.
                        DedicatedArticle _temp = DedicatedArticle.Clone(item);
                        _temp.SetKey(new Key(DataManager.DataLoaderFactory.Instance.GetActiveModuleNr(), -1));
                        dataLoader.GetDedicatedArticleCtl().Delete(_temp);
                    }
                    else
                    {
                        if (range.NotInRange(item.Pieces))
                        {
                            int piecesOpald = item.Pieces;
                            // Values below Min become Min and all other out-of-range values become
                            // Max; with a range of 1 to 10, 0 becomes 1 and 12 becomes 10.
                            item.Pieces = item.Pieces < range.Min ? range.Min : range.Max;
                            dataLoader.GetDedicatedArticleCtl().Update(item, item.DBKey);
                            LogWriter.Instance.Log(MessageType.INFO, "Für DedicatedArticle " + item.GetTechnicalDescription() + " wurde Pieces von " + piecesOpald + " auf " + item.Pieces + " korrigiert.");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A scale with an Active value above 1 is set back to 1 and updated; values 0 and 1 are
        /// kept.
        /// </summary>
        private void FixScales()
        {
            foreach (short moduleNr in dataLoader.GetDedicatedArticleCtl().GetReservoir().GetModuleNumbers())
            {
                foreach (Data.Scale item in dataLoader.GetScaleCtl().GetReservoir().GetSmartProducts(moduleNr))
                {
                    if (item.Active > 1)
                    {
                        var activeOld = item.Active;
                        item.Active = 1;
                        LogWriter.Instance.Log(MessageType.INFO, "Für die Waage " + item.DisplayMember + " wurde der Status Active von " + activeOld + " wieder auf " + 1 + " gesetzt.");
                        dataLoader.GetScaleCtl().Update(item, item.DBKey);
                    }
                }
            }
        }

        /// <summary>
        /// Gives drink articles with DefaultAmount 0 the amount of a key that uses them. For each
        /// module, every key with a positive Amount overwrites and saves the value. When several
        /// keys match, the last one processed decides; for example, keys with 0.3 and 0.5 in that
        /// order leave 0.5.
        /// </summary>
        private void FixDefaultamount()
        {
            DrinkArticleCtl daCtl = dataLoader.GetDrinkArticleCtl();
            foreach (short moduleNr in dataLoader.GetKeyCtl().GetReservoir().GetModuleNumbers())
            {
                foreach (DrinkArticle item in daCtl.GetReservoir().GetSmartProducts().Where(x => x.DefaultAmount == 0))
                {
                    foreach (var key in dataLoader.GetKeyCtl().GetKeys(moduleNr, item))
                    {
                        if(key.Amount > 0)
                        {
                            LogWriter.Instance.Log(MessageType.INFO, "Für den Artikel " + item.DisplayMember + " wird der DefaultAmount von " + item.DefaultAmount + " auf " + key.Amount + " geändert");
                            item.DefaultAmount = key.Amount;
                            daCtl.Update(item, item.DBKey);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Repairs devices per module. A timeout of exactly 1000 ms becomes 900 ms. Devices without
        /// a serial interface are written back with Update. Devices whose protocol does not support
        /// polling get the int.MinValue null marker as polling interval.
        /// </summary>
        private void FixDevices()
        {
            foreach (short moduleNumber in dataLoader.GetDeviceCtl().GetReservoir().GetModuleNumbers())
            {
                foreach (Device device in dataLoader.GetDeviceCtl().GetReservoir().GetSmartProducts(moduleNumber))
                {
                    // Only the exact value 1000 is changed; 1200 or 500 stay as they are.
                    if (device.TimeoutMs == 1000)
                    {
                        device.TimeoutMs = 900;
                        dataLoader.GetDeviceCtl().Update(device, device.DBKey);
                    }
                    if (device.SerialInterface == null)
                    {
                        dataLoader.GetDeviceCtl().Update(device, device.DBKey);
                    }
                    // Skipped when the interval already holds int.MinValue, so these devices are
                    // not rewritten on every run.
                    if(!MuxDevice.SupportsPolling(device.Protocol) && device.PollingIntervalMs != int.MinValue)
                    {
                        device.PollingIntervalMs = int.MinValue;
                        dataLoader.GetDeviceCtl().Update(device, device.DBKey);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the factory's loader at the time of the call, not the dataLoader field set by
        /// the constructor.
        /// </summary>
        private DataLoader GetDataLoader()
        {
            return DataManager.DataLoaderFactory.Instance.GetDataLoader();
        }

        #region "Help classes"
        /// <summary>
        /// Carries the step text in Info and a timestamp in Message; OnCheckEvent fills Message
        /// just before the event is raised.
        /// </summary>
        internal class CheckEventArgs
        {
            public CheckEventArgs(string argInfo)
            {
                Info = argInfo;
            }
            /// <summary>
            /// Settable only inside the assembly; the constructor leaves it null until OnCheckEvent
            /// appends the time.
            /// </summary>
            public string Message { get; internal set; }
            public string Info { get; set; }
        }

        #endregion
    }
}

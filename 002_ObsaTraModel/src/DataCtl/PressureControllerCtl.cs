/*
 * Manages pressure controllers held in the PressureControllerReservoir and links each controller
 * to its CAN pressure sensor, its temperature sensor, its empty indicators and a GAS_CONTROL valve
 * located at the pressure sensor's bus and number. After loading, SetSensors, SetEmptyIndicator
 * and SetValves swap the loaded references for reservoir instances and attach valves, and
 * SetValves needs the valves to be loaded already. Insert and Update normalize the controller and
 * store it through the base class. They then write two pressure setpoint objects and an optional
 * signal input type object to the sensor's CAN node, and finally store the gas valve. Delete and
 * DeleteByCanNode reverse this by clearing those node objects and removing the gas valve, and the
 * virtual pair methods let a subclass handle two linked controllers together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObsaTra.DataManager;
using ObsaTra.Model.Components;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataFactory;
using ObsaTra.Model.InitData;
using ObsaTra.Model.Mux;
using ObsaTra.Model.Reservoir;

namespace ObsaTra.Model.DataCtl
{
    public class PressureControllerCtl : SmartProductCtl
    {
        /// <summary>
        /// Value written to the sensor's signal input type object by ManageSignalInputTypeObject;
        /// the delete path writes -1 in its place.
        /// </summary>
        private const int SIGNAL_INPUT_TYPE_PRESSURE = 4;

        /// <summary>
        /// Registers reservoir and factory with the base class; the subclass passes its own factory
        /// type through this constructor.
        /// </summary>
        public PressureControllerCtl(PressureControllerFactory smartFactory, PressureControllerReservoir smartReservoir)
        {
            SetReservoir(smartReservoir);
            SetFactory(smartFactory);
        }


        /// <summary>
        /// Because of the as-cast this returns null if the base holds a reservoir of another type,
        /// so every loop below relies on the reservoir given to the constructor.
        /// </summary>
        internal PressureControllerReservoir GetReservoir()
        {
            return (smartReservoir as PressureControllerReservoir);
        }


        /// <summary>
        /// Setzt zu den Druckreglern die Ventile für die Drücke.
        /// Kann erst genutzt werden, wenn die Ventile schon geladen sind.
        /// </summary>
        internal void SetValves()
        {
            // Only assigns PressureValve in memory; a newly created valve is not stored here, that
            // happens in PersistPressureValve through Alter.
            foreach (short moduleNr in GetReservoir().GetModuleNumbers())
            {
                foreach (PressureController pressureController in GetReservoir().GetSmartProducts(moduleNr))
                {
                    ManageValve(pressureController);
                }
            }
        }

        /// <summary>
        /// Setzt zum Druckregler das "Gas Control"-Ventil am Bus und Steckplatz seines Drucksensors.
        /// Kann der Drucksensor kein Ventil schalten, wird kein Ventil gesetzt. Fehlt das Ventil, wird es neu angelegt.
        /// </summary>
        /// <param name="pressureController"></param>
        internal void ManageValve(PressureController pressureController)
        {
            // With no sensor, or a board position that cannot switch a gas valve, any earlier
            // valve reference is dropped so no stale valve stays attached.
            if (pressureController.PressureSensor == null 
                || !CanCarryGasValve(pressureController.PressureSensor))
            {
                pressureController.PressureValve = null;
                return;
            }

            // The lookup key is module, sensor bus and sensor number; a valve found there is kept
            // whatever its Type, whereas DeletePressureValve removes only GAS_CONTROL valves.
            pressureController.PressureValve = GetDataLoader().GetValveCtl()
                .GetValveByBus(pressureController.ModuleNr, pressureController.PressureSensor.BusId, 
                                    pressureController.PressureSensor.Number);

            if (pressureController.PressureValve == null)
            {
                // Beim Neuanlegen sollen gute Vorschlagswerte entstehen.
                pressureController.PressureValve = new Valve(pressureController.ModuleNr);
                pressureController.PressureValve.Type = ValveTypeEnum.GAS_CONTROL;
                new InitializerValve().FirstInit(pressureController.PressureValve);

                // Name, CAN node and number are set after FirstInit, so these sensor-derived
                // values are the ones that remain whatever FirstInit assigns.
                pressureController.PressureValve.Name = pressureController.Description;
                pressureController.PressureValve.SetCanNode(pressureController.PressureSensor.CanNode);
                pressureController.PressureValve.Number = pressureController.PressureSensor.Number;
            }
        }

        /// <summary>
        /// Nachträgliches Setzen des EmptyIndicator-Reservoirs.
        /// 
        /// Als virtuell markiert, weil es für die PressureControllerCtl_66 eine überschreibende Unterklasse gibt.
        /// </summary>
        /// <param name="emptyIndicatorReservoir"></param>
        internal virtual void SetEmptyIndicator(EmptyIndicatorReservoir emptyIndicatorReservoir)
        {
            // Each loaded controller holds indicator references that are replaced by the reservoir
            // instances with the same DBKey; a missing reference is logged as a serious error and
            // the loop goes on with the next controller.
            foreach (short moduleNr in GetReservoir().GetModuleNumbers())
            {
                foreach (PressureController pressureController in GetReservoir().GetSmartProducts(moduleNr))
                {
                    if (pressureController.EmptyIndicatorKeg != null)
                    {
                        pressureController.SetEmptyIndicatorKeg(
                                emptyIndicatorReservoir.GetSmartProduct(pressureController.EmptyIndicatorKeg.DBKey, true));
                    }
                    else
                    {
                        LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "PressureControllerCtl.SetEmptyIndicator: "
                            + "EmptyIndicatorKeg konnte nicht geladen werden", pressureController);
                    }

                    if (pressureController.EmptyIndicatorTap != null)
                    {
                        pressureController.SetEmptyIndicatorTap(
                                emptyIndicatorReservoir.GetSmartProduct(pressureController.EmptyIndicatorTap.DBKey, true));
                    }
                    else
                    {
                        LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "PressureControllerCtl.SetEmptyIndicator: "
                            + "EmptyIndicatorTap konnte nicht geladen werden", pressureController);
                    }
                }
            }
        }

        /// <summary>
        /// Nachträgliches Setzen der Reservoire für die Drucksensoren. 
        /// Kann erst funktionieren, wenn die Reservoire schon vorliegen und alle CanNodes gesetzt wurden!
        /// </summary>
        internal void SetSensors(CanSensorReservoir canSensorReservoir)
        {
            // Same resolution as SetEmptyIndicator for the pressure and temperature sensor; each
            // missing sensor is logged separately, so a controller lacking both produces two
            // errors.
            foreach (short moduleNr in GetReservoir().GetModuleNumbers())
            {
                foreach (PressureController pressureController in GetReservoir().GetSmartProducts(moduleNr))
                {
                    if (pressureController.PressureSensor != null)
                    {
                        pressureController.SetPressureSensor(
                                canSensorReservoir.GetSmartProduct(pressureController.PressureSensor.DBKey, true));
                    }
                    else
                    {
                        LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "PressureControllerCtl.SetSensors: PressureSensor konnte nicht geladen werden", pressureController);
                    }

                    if (pressureController.TemperatureSensor != null)
                    {
                        pressureController.SetTempSensor(
                                canSensorReservoir.GetSmartProduct(pressureController.TemperatureSensor.DBKey, true));
                    }
                    else
                    {
                        LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "PressureControllerCtl.SetSensors: Tempsensor konnte nicht geladen werden", pressureController);
                    }
                }
            }
        }


        /// <summary>
        /// Holt alle vorliegenden Ventile vom Typ GAS_CONTROL des Moduls, die der Druckeinstellung dienen können.
        /// </summary>
        /// <param name="pressureController"></param>
        /// <returns></returns>
        internal List<SmartProduct> GetPressureValveList(PressureController pressureController)
        {
            List<SmartProduct> result = new List<SmartProduct>();

            // Filters the module's valves to GAS_CONTROL and copies them into a
            // List<SmartProduct>; the controller argument supplies only the module number.
            foreach (Valve item in DataLoaderFactory.Instance.GetDataLoader().GetValveCtl().GetReservoir().GetSmartProducts(pressureController.ModuleNr)
                                                .Where(valve => valve.Type ==  ValveTypeEnum.GAS_CONTROL)
                                                .ToList())
            {
                result.Add(item);
            }
            return result;
        }


        /// <summary>
        /// Holt eine Liste aller vorhandenen Temperatursensoren, die für die Zuordnung zum Druckregler geeignet sind.
        /// </summary>
        /// <param name="pressureController"></param>
        /// <returns></returns>
        internal List<SmartProduct> GetTemperatureSensorList(PressureController pressureController)
        {
            List<SmartProduct> result = new List<SmartProduct>();
            
            // Without a CanSensorCtl the result is an empty list.
            if(DataLoaderFactory.Instance.GetDataLoader().GetCanSensorCtl() != null) 
            {
                // Only sensors of the controller's module accepted by MuxCanSensor.IsTemperature
                // are offered; unlike GetPressureSensorList, sensors already used by other
                // controllers stay in the list.
                result.AddRange(DataLoaderFactory.Instance.GetDataLoader().GetCanSensorCtl().GetReservoir().GetSmartProducts(pressureController.ModuleNr)
                    .Where(sensor => MuxCanSensor.IsTemperature(sensor)));
            }
            return result;
        }


        /// <summary>
        /// Holt eine Liste aller vorhandenen Drucksensoren, die für die Zuordnung zum Druckregler geeignet sind.
        ///  
        /// <para> Drucksensoren, die schon von anderen Druckreglern genutzt werden, sind ausgeschlossen.
        /// Fremde Drucksensoren werden nur angeboten, wenn sie ein Gasventil schalten können. </para>
        /// </summary>
        /// <param name="pressureController"></param>
        /// <returns></returns>
        internal List<SmartProduct> GetPressureSensorList(PressureController pressureController)
        {
            // Collects the sensors taken by the module's other controllers; the Equals check keeps
            // this controller's current sensor out of the excluded set.
            List<CanSensor> usedPressureSensors = new List<CanSensor>();

            foreach (PressureController item in GetReservoir().GetSmartProducts(pressureController.ModuleNr))
            {
                if (item.PressureSensor != null && !item.PressureSensor.Equals(pressureController.PressureSensor))
                {
                    usedPressureSensors.Add(item.PressureSensor);
                }
            }
           

            List<SmartProduct> result = new List<SmartProduct>();

            if(DataLoaderFactory.Instance.GetDataLoader().GetCanSensorCtl() != null)
            {
                foreach (CanSensor item in DataLoaderFactory.Instance.GetDataLoader().GetCanSensorCtl().GetReservoir().GetSmartProducts(pressureController.ModuleNr)
                    .Where(sensor => MuxCanSensor.IsPressure(sensor)))
                {
                    var isPressureSensorOfThisPressureController = item.Equals(pressureController.PressureSensor);
                    if (!usedPressureSensors.Contains(item))
                    {
                        // The current sensor is offered even if its board cannot carry a gas
                        // valve, so an existing assignment stays selectable. Example: controller A
                        // uses S1 and B uses S2; for A, S2 is excluded, S1 is listed, and a free
                        // S3 is listed only if CanCarryGasValve(S3) is true.
                        if (isPressureSensorOfThisPressureController || CanCarryGasValve(item))
                        {
                            result.Add(item);
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Prüft anhand der Platine des Drucksensors, ob an seinem Anschluss ein Gasventil geschaltet werden kann.
        /// </summary>
        /// <param name="pressureSensor"></param>
        /// <returns></returns>
        internal bool CanCarryGasValve(CanSensor pressureSensor)
        {
            // The board is looked up by the sensor's CAN node; if none is found the answer is
            // false, and ManageValve then clears the valve.
            CircuitBoard circuitBoard = GetDataLoader().GetCircuitBoardCtl().GetCircuitBoard(pressureSensor.CanNode, false);
            return (circuitBoard == null ? false : MuxCircuitBoard.CanCarryPressureController(circuitBoard.CircuitBoardEnum, pressureSensor.Number));
        }

     
        internal List<SmartProduct> GetEmptyIndicatorList(PressureController pressureController, bool incBarrelSwitch)
        {
            List<SmartProduct> result = new List<SmartProduct>();

            // incBarrelSwitch is passed straight to the reservoir query; the result is a new list
            // filled from it.
            result.AddRange(DataLoaderFactory.Instance.GetDataLoader().GetEmptyIndicatorCtl().GetReservoir().GetSmartProducts(pressureController.ModuleNr, incBarrelSwitch));
            return result;
        }


        internal override bool Delete(SmartProduct smartProduct, ReportQueue preReporting = null)
        {
            LogWriter.Instance.Log(MessageType.BASIC, "Start löschen PressureControllerCtl ", smartProduct);
            PressureController pressureController = (PressureController) smartProduct;

            // The base delete runs first; node objects and the gas valve are touched only when it
            // succeeds.
            bool result = base.Delete(pressureController, preReporting);

            if (result)
            {
                // With a preReporting queue the CAN node setpoints are left as they are, while the
                // valve deletion still runs and receives the same queue.
                if (preReporting == null)
                {
                    ManageCanNodeObjects(pressureController, true);
                }
                DeletePressureValve(pressureController, preReporting);
            }

            return result;
        }

        internal void DeleteByCanNode(CanNode canNode, ReportQueue preReporting)
        {
            // Delete may also remove a pair partner, as PressureControllerCtl_66 does, so partner
            // keys are recorded to skip a controller that has already been handled.
            var alreadyDeletedKeys = new HashSet<DBKey>();

            // ToList iterates a copy of the module's controllers while Delete runs inside the
            // loop.
            foreach (var pressureController in GetReservoir().GetSmartProducts(canNode.ModuleNr).ToList())
            {
                if (alreadyDeletedKeys.Contains(pressureController.DBKey))
                {
                    continue;
                }

                if (!UsesCanNode(pressureController, canNode))
                {
                    continue;
                }

                var pairPartner = GetPairPartner(pressureController);
                if (pairPartner != null)
                {
                    alreadyDeletedKeys.Add(pairPartner.DBKey);
                }

                alreadyDeletedKeys.Add(pressureController.DBKey);
                Delete(pressureController, preReporting);
            }
        }

        private static bool UsesCanNode(PressureController pressureController, CanNode canNode)
        {
            // A controller uses the node if any of its four linked devices sits on it; a missing
            // device passes null into DBKeyEquals through the null-conditional.
            return DBUtilities.DBKeyEquals(pressureController.PressureSensor?.CanNode, canNode)
                || DBUtilities.DBKeyEquals(pressureController.TemperatureSensor?.CanNode, canNode)
                || DBUtilities.DBKeyEquals(pressureController.EmptyIndicatorTap?.CanNode, canNode)
                || DBUtilities.DBKeyEquals(pressureController.EmptyIndicatorKeg?.CanNode, canNode);
        }

        /// <summary>
        /// Compares by DBKey, so another object instance of the same sensor still counts; only the
        /// sensor's own module is searched.
        /// </summary>
        internal bool IsUsedByPressureController(CanSensor canSensor)
        {
            if (canSensor == null)
            {
                return false;
            }

            return GetReservoir().GetSmartProducts(canSensor.ModuleNr)
                .Any(item => DBUtilities.DBKeyEquals(item.PressureSensor, canSensor)
                    || DBUtilities.DBKeyEquals(item.TemperatureSensor, canSensor));
        }

        /// <summary>
        /// Unlike the overload above, only the pressure sensor role counts, so a sensor used only
        /// for temperature returns false.
        /// </summary>
        internal bool IsPressureSensorOfPressureController(CanSensor canSensor)
        {
            if (canSensor == null)
            {
                return false;
            }

            return GetReservoir().GetSmartProducts(canSensor.ModuleNr)
                .Any(item => DBUtilities.DBKeyEquals(item.PressureSensor, canSensor));
        }

        /// <summary>
        /// An empty indicator counts if any controller in its module uses it as tap or keg
        /// indicator.
        /// </summary>
        internal bool IsUsedByPressureController(EmptyIndicator emptyIndicator)
        {
            if (emptyIndicator == null)
            {
                return false;
            }

            return GetReservoir().GetSmartProducts(emptyIndicator.ModuleNr)
                .Any(item => DBUtilities.DBKeyEquals(item.EmptyIndicatorTap, emptyIndicator)
                    || DBUtilities.DBKeyEquals(item.EmptyIndicatorKeg, emptyIndicator));
        }


        private void DeletePressureValve(PressureController pressureController, ReportQueue preReporting)
        {
            // Without a sensor there is no bus position to look up, so nothing is deleted.
            if (pressureController.PressureSensor == null)
            {
                return;
            }

            Valve valve = GetDataLoader().GetValveCtl().GetValveByBus(pressureController.ModuleNr, pressureController.PressureSensor.BusId, pressureController.PressureSensor.Number);

            // Only a GAS_CONTROL valve at that position is deleted, so a valve of another type
            // sharing bus and number remains.
            if (valve != null && valve.Type == ValveTypeEnum.GAS_CONTROL)
            {
                GetDataLoader().GetValveCtl().Delete(valve, preReporting);
            }
        }

        internal bool IsPressureValveMissing(PressureController pressureController)
        {
            // Returns true only when the sensor's board can carry a gas valve and no valve of any
            // type exists at its bus and number; a null controller or sensor yields false.
            if (pressureController?.PressureSensor == null)
            {
                return false;
            }

            return CanCarryGasValve(pressureController.PressureSensor)
                && GetDataLoader().GetValveCtl().GetValveByBus(pressureController.ModuleNr, pressureController.PressureSensor.BusId, pressureController.PressureSensor.Number) == null;
        }

        internal bool IsGasValveOfPressureController(Valve valve)
        {
            // A GAS_CONTROL valve belongs to a controller when a controller in the same module has
            // a sensor on the same bus and number whose board can carry a gas valve.
            if (valve == null || valve.Type != ValveTypeEnum.GAS_CONTROL)
            {
                return false;
            }

            return GetReservoir().GetSmartProducts(valve.ModuleNr).Any(item => item.PressureSensor != null
                                                                          && item.PressureSensor.BusId == valve.BusId
                                                                          && item.PressureSensor.Number == valve.Number
                                                                          && CanCarryGasValve(item.PressureSensor));
        }



        internal override bool Update(SmartProduct smartProduct, DBKey dbKey)
        {
            // The stored version is read before anything is written, so the old sensor is still
            // known for the comparison.
            PressureController oldItem = GetReservoir().GetSmartProduct(dbKey, true);
            if (oldItem != null && oldItem.PressureSensor != null)
            {
                // When the pressure sensor changes by DBKey, setpoints and gas valve at the old
                // sensor are removed before the new state is written; without this they would stay
                // on the old node. Removing the sensor altogether also counts as a change.
                if (!DBUtilities.DBKeyEquals(oldItem.PressureSensor, (smartProduct as PressureController)?.PressureSensor))
                {
                    ManageCanNodeObjects(oldItem, true);
                    DeletePressureValve(oldItem, null);
                }
            }

            (smartProduct as PressureController)?.NormalizeFixedFields();
            // UpdateBase is used here, and node objects are rewritten only if it succeeds.
            bool result = base.UpdateBase(smartProduct, dbKey);
            if (result)
            {
                ManageCanNodeObjects(smartProduct as PressureController);
            }
            // The valve is persisted whatever the update result.
            PersistPressureValve(smartProduct as PressureController);

            return result;
        }

        internal override bool Insert(SmartProduct smartProduct)
        {
            (smartProduct as PressureController)?.NormalizeFixedFields();
            // Same order as Update: normalize, store, write node objects on success, then persist
            // the valve whatever the result.
            bool result = base.Insert(smartProduct);
            if (result)
            {
                ManageCanNodeObjects(smartProduct as PressureController);
            }
            PersistPressureValve(smartProduct as PressureController);

            return result;
        }

        internal void PersistPressureValve(PressureController pressureController)
        {
            // ManageValve decides whether a valve belongs at the sensor position; Alter then
            // stores it, whether it was found or just created.
            ManageValve(pressureController);
            if (pressureController.PressureValve != null)
            {
                GetDataLoader().GetValveCtl().Alter(pressureController.PressureValve);
            }
        }





        /// <summary>
        /// Liefert null, überschrieben von <see cref="PressureControllerCtl_66"/>
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        internal virtual PressureController GetPairPartner(PressureController item)
        {
            // Plain controllers have no partner, so DeleteByCanNode records none for them.
            return null;
        }

        /// <summary>
        /// Dupliert <see cref="Insert"/> bei <see cref="PressureController"/>. Überschrieben von <see cref="PressureControllerCtl_66"/>
        /// </summary>
        /// <param name="standBy"></param>
        /// <param name="operation"></param>
        /// <returns></returns>
        internal virtual bool InsertPair(PressureController standBy, PressureController operation)
        {
            // operation is not used here; only standBy is inserted.
            return Insert(standBy);
        }

        /// <summary>
        /// Dupliert <see cref="Update"/> bei <see cref="PressureController"/>.Überschrieben o.g.
        /// </summary>
        /// <param name="standBy"></param>
        /// <param name="operation"></param>
        /// <returns></returns>
        internal virtual bool UpdatePair(PressureController standBy, PressureController operation)
        {
            // operation is not used here; standBy is updated under its own DBKey.
            return Update(standBy, standBy.DBKey);
        }




        /// <summary>
        /// Setzt die Drucksollwerte für Stand-By und für das Fass in Betrieb direkt im Drucksensor.
        /// Druck ist Sättigungsdruck(Getränketemperatur) + Überdruck. Mit delete werden die Objekte entfernt.
        /// </summary>
        /// <param name="pressureController"></param>
        private void ManageCanNodeObjects(PressureController pressureController, bool delete = false)
        {
            // The saturation pressure at the drink temperature is the common base of both
            // setpoints; it is also computed on the delete path, where the value is not used.
            double drinkBasePressure = pressureController.CalcSaturationPressureFrom(pressureController.DrinkTemperatureDegrees);

            CanSensor cs = pressureController.PressureSensor;

            // The sensor supplies node, subindex and digit conversion, so without it no object can
            // be addressed; the error is logged and nothing is written.
            if (pressureController.PressureSensor == null)
            {
                LogWriter.Instance.Log(MessageType.ERROR_SERIOUS,
                    pressureController.Description + " besitzt keinen PressureSensor. ManageCanNodeObjects wird abgebrochen.");
                return;
            }


            // Both setpoint objects sit on the sensor's CAN node, with the sensor number as
            // subindex and a length of 2.
            CanNodeObject cno = new CanNodeObject(pressureController.ModuleNr);
            cno.CanNodeId = cs.CanNode.Id;
            cno.ObjectIndex = (int)ObjectIndexEnum.PRESSURE_SETPOINT_STANDBY;
            cno.SubIndex = cs.Number;
            cno.Length = 2;
            cno.Comment = $"Drucksollwert für Stand-By bei {pressureController.DrinkTemperatureDegrees:F1} °C";
            if (delete)
            {
                cno.Value = -1;
            }
            else
            {
                // Example: with a saturation pressure of 1200 and OverPressStandbyMbar of 300,
                // CalcDigitsFrom receives 1500 and its result becomes the object value.
                cno.Value = cs.CalcDigitsFrom(drinkBasePressure + pressureController.OverPressStandbyMbar);
            }

            GetDataLoader().GetCanNodeObjectCtl().AlterOrDeleteCanNodeObject(cno,
                    cno.SubIndex,
                    cno.Value);



            // Second object with the same addressing, but it uses OverPressHighMbar for the keg in
            // operation.
            cno = new CanNodeObject(pressureController.ModuleNr);
            cno.ObjectIndex = (int)ObjectIndexEnum.PRESSURE_SETPOINT_OPERATION;
            cno.CanNodeId = cs.CanNode.Id;
            cno.SubIndex = cs.Number;
            cno.Length = 2;
            cno.Comment = $"Drucksollwert für Fass in Betrieb bei {pressureController.DrinkTemperatureDegrees:F1} °C";
            if (delete)
            {
                cno.Value = -1;
            }
            else
            {
                cno.Value = cs.CalcDigitsFrom(drinkBasePressure + pressureController.OverPressHighMbar);
            }

            GetDataLoader().GetCanNodeObjectCtl().AlterOrDeleteCanNodeObject(cno,
                    cno.SubIndex,
                    cno.Value);

            // Runs after both setpoints and also on delete, so the signal input type object is
            // removed along with them.
            ManageSignalInputTypeObject(cs, delete);
        }

        /// <summary>
        /// Setzt den Signaleingangstyp (Objekt 610Ch) des Drucksensors auf den Wert für Drucksensoren,
        /// sofern die Platine dieses Objekt benötigt. Mit delete wird das Objekt entfernt.
        /// </summary>
        /// <param name="canPressureSensor"></param>
        private void ManageSignalInputTypeObject(CanSensor canPressureSensor, bool delete)
        {
            // A missing board is only a warning here; the setpoints above have already been
            // written.
            CircuitBoard circuitBoard = this.GetDataLoader().GetCircuitBoardCtl().GetCircuitBoard(canPressureSensor.CanNode, false);
            if (circuitBoard == null)
            {
                LogWriter.Instance.Log(MessageType.WARNING, "Zum Drucksensor " + canPressureSensor.GetTechnicalDescription() +
                    " wurde keine Platine gefunden. Das Objekt 610Ch wird nicht verwaltet.");
                return;
            }

            // Boards that do not need the object are skipped without a log entry.
            if(!MuxPressureController.NeedsSignalInputTypeObject(circuitBoard.CircuitBoardEnum))
            {
                return;
            }
            // The existing object is fetched by node, index CAN_SENSOR_PRESSURE and sensor number,
            // then written back with the pressure signal type, or with -1 when deleting.
            CanNodeObject cno = this.GetDataLoader().GetCanNodeObjectCtl().GetCanNodeObject(canPressureSensor.CanNode, 
                ObjectIndexEnum.CAN_SENSOR_PRESSURE, canPressureSensor.Number, true, "", "");
            this.GetDataLoader().GetCanNodeObjectCtl().AlterOrDeleteCanNodeObject(cno,
                canPressureSensor.Number,
                delete ? -1 : SIGNAL_INPUT_TYPE_PRESSURE);
        }
    }
}

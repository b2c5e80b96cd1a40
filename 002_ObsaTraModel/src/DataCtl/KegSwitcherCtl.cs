using System.Collections.Generic;
using System.Linq;
using ObsaTra.Model.Components;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataFactory;
using ObsaTra.Model.InitData;
using ObsaTra.Model.Mux;
using ObsaTra.Model.Reservoir;

namespace ObsaTra.Model.DataCtl
{
    /// <summary>
    /// Controller for keg switcher records: links each switcher to its CAN node, creates switchers
    /// with their pressure sensor, reports setup issues and stores the switching threshold.
    /// </summary>
    public class KegSwitcherCtl : SmartProductCtl
    {
        /// <summary>
        /// Der VDB09 nutzt genau einen Drucksensor-Kanal (Nummer 1) zur Umschaltung. 
        /// </summary>
        internal const int PressureSensorNumber = 1;


        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="smartFactory"></param>
        /// <param name="smartReservoir"></param>
        public KegSwitcherCtl(KegSwitcherFactory smartFactory, KegSwitcherReservoir smartReservoir) 
        {
            this.SetReservoir(smartReservoir);
            this.SetFactory(smartFactory);
        }


        /// <summary>
        /// Holt das Reservoir.
        /// </summary>
        /// <returns></returns>
        internal KegSwitcherReservoir GetReservoir()
        {
            return this.smartReservoir as KegSwitcherReservoir;
        }


        /// <summary>
        /// Weist allen KegSwitcher den CanNode zu. 
        /// </summary>
        /// <param name="canNodeReservoir"></param>
        internal void SetCanNodes(CanNodeReservoir canNodeReservoir)
        {
            foreach (short moduleNumber in this.GetReservoir().GetModuleNumbers())
            {
                foreach (KegSwitcher kegSwitcher in this.GetReservoir().GetSmartProducts(moduleNumber))
                {
                    // Swaps the node object for the one held in the node reservoir; a switcher
                    // without a node stays unlinked and is logged.
                    if (kegSwitcher.CanNode != null)
                    {
                        // CanNode aus der Datenbank holen 
                        kegSwitcher.SetCanNode(canNodeReservoir.GetSmartProduct(kegSwitcher.CanNode.DBKey, kegSwitcher.CanNode));
                    }
                    else
                    {
                        LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "KegSwitcherCtl.SetCanNodes: CanNode konnte nicht geladen werden", kegSwitcher);
                    }
                }
            }
        }


        /// <summary>
        /// Holt den KegSwitcher (VDB09)
        /// </summary>
        /// <param name="canNode"></param>
        /// <returns></returns>
        internal KegSwitcher GetKegSwitch(CanNode canNode)
        {
            // Only the switchers in the node's own module are searched, matched by node Id;
            // returns null if none matches.
            return this.GetReservoir().GetSmartProducts(canNode.ModuleNr).FirstOrDefault(x => x.CanNode != null && x.CanNode.Id == canNode.Id);
        }


        /// <summary>
        /// Holt einen vorhandenen KegSwitcher oder legt einen neuen an.
        /// Bei Neuanlage wird der VDB09-Typ auf den CanNode persistiert und der Druck-Sensor
        /// automatisch angelegt.
        /// </summary>
        internal KegSwitcher GetOrCreate(CanNode canNode, KegSwitcherTypeChoice chosenType, CanSensorCtl canSensorCtl, CircuitBoard circuitBoard)
        {
            KegSwitcher kegSwitcher = this.GetKegSwitch(canNode);
            // Type and sensor are applied only when a record is created; an existing switcher is
            // returned unchanged and chosenType is ignored.
            if (kegSwitcher == null)
            {
                kegSwitcher = new KegSwitcher(canNode);
                this.Insert(kegSwitcher);
                this.ApplyKegSwitcherType(canNode, chosenType, canSensorCtl, circuitBoard);
            }
            return kegSwitcher;
        }


        /// <summary>
        /// Prüft, ob der VDB09 am aktuell geöffneten Modul weitere Setup-Probleme hat.
        /// Liefert die Liste aller eintreffenden <see cref="KegSwitcherSetupIssue"/>.
        /// </summary>
        internal List<KegSwitcherSetupIssue> GetSetupIssues(CanNode canNode)
        {
            // A null node yields an empty list, so callers can always iterate the result.
            if (canNode == null)
            {
                return new List<KegSwitcherSetupIssue>();
            }

            var canSensorCtl = ObsaTra.DataManager.DataLoaderFactory.Instance.GetDataLoader().GetCanSensorCtl();
            var canFailureInputCtl = ObsaTra.DataManager.DataLoaderFactory.Instance.GetDataLoader().GetCanFailureInputCtl();

            // Without a sensor controller this check is skipped and counts as passed, so it never
            // produces an issue.
            bool hasPressureSensorOnSlotOne = true;
            bool anotherPressureSensorOnNode = false;
            if (canSensorCtl != null)
            {
                hasPressureSensorOnSlotOne = canSensorCtl.GetPressureSensor(canNode, KegSwitcherCtl.PressureSensorNumber) != null;
                // Only checked when slot one is empty: it flags a pressure sensor that sits on
                // another slot of the same node.
                anotherPressureSensorOnNode = !hasPressureSensorOnSlotOne
                    && canSensorCtl.GetCanSensor(canNode).Exists(x => x.Number != KegSwitcherCtl.PressureSensorNumber
                        && ObsaTra.Model.Mux.MuxCanSensor.IsPressure(x));
            }

            // Looks for failure input 2 on this bus; without a failure input controller this also
            // counts as present.
            bool hasFailureInputSlot = canFailureInputCtl == null || canFailureInputCtl.GetCanFailureInputByBus(canNode.ModuleNr, canNode.BusId, 2) != null;

            return MuxKegSwitcher.GetSetupIssues(
                this.GetKegSwitch(canNode) != null,
                canNode.CanNodeStateInfo != null && canNode.CanNodeStateInfo.Bit45,
                hasPressureSensorOnSlotOne,
                anotherPressureSensorOnNode,
                hasFailureInputSlot);
        }


        /// <summary>
        /// Übernimmt den gewählten VDB09-Typ: persistiert das Protokoll-Flag (SW2 DIP1)
        /// auf den CanNode und legt den Druck-Sensor an, sofern der CanNode nicht
        /// als DoNotTouch markiert ist.
        /// </summary>
        private void ApplyKegSwitcherType(CanNode canNode, KegSwitcherTypeChoice chosenType, CanSensorCtl canSensorCtl, CircuitBoard circuitBoard)
        {
            SensorTypeEnum? requiredSensorType = MuxKegSwitcher.GetPressureSensorType(chosenType);
            if (requiredSensorType == null)
            {
                return;
            }

            // The flag is written to the database before the sensor is created, and only for types
            // that have a pressure sensor type; other types return above without touching the
            // node.
            canNode.SetSw2Dip1On();
            ObsaTra.DataManager.DataLoaderFactory.Instance.GetDataLoader().GetCanNodeCtl().Alter(canNode, canNode.DBKey);

            // Nodes marked DoNotTouch keep the stored flag but get no automatically created
            // sensor.
            if (!canNode.DoNotTouch)
            {
                this.CreatePressureSensorForKegSwitcher(canNode, requiredSensorType.Value, canSensorCtl, circuitBoard);
            }
        }


        /// <summary>
        /// Sucht die CAN-Sensoren, deren Druckwert für den Drucksensor-Kanal des Umschalters
        /// mitgenutzt werden kann.
        /// </summary>
        /// <param name="canNode">Aktuell im Dialog geöffneter KegSwitcher-Knoten.</param>
        internal List<CanSensor> FindPressureSensorShareSources(CanNode canNode)
        {

            var canSensorCtl = ObsaTra.DataManager.DataLoaderFactory.Instance.GetDataLoader().GetCanSensorCtl();
            if (canSensorCtl == null)
            {
                return new List<CanSensor>();
            }

            // Only sensor number PressureSensorNumber is looked up as a sharing source.
            return canSensorCtl.FindLeadModuleShareSources(canNode, new[] { PressureSensorNumber });
        }


        /// <summary>
        /// Legt den Drucksensor auf dem ersten freien Sensor-Slot des CanNode an.
        /// </summary>
        private CanSensor CreatePressureSensorForKegSwitcher(CanNode canNode, SensorTypeEnum sensorType, CanSensorCtl canSensorCtl, CircuitBoard circuitBoard)
        {
            if (canSensorCtl == null)
            {
                return null;
            }

            // The number starts at int.MinValue and is only replaced by a real slot number once a
            // free slot is found below.
            CanSensor newSensor = new CanSensor(canNode.ModuleNr, int.MinValue);
            newSensor.SetCanNode(canNode);

            // FirstInit runs between the two SetCanNode calls, so the node is set again afterwards
            // in case initialisation changed it.
            new InitializerSensor().FirstInit(newSensor, sensorType);

            newSensor.SetCanNode(canNode);

            // The first free slot is used, so the sensor does not have to land on
            // PressureSensorNumber; with no free slot nothing is inserted and null is returned.
            List<int> availableNumbers = circuitBoard.GetCanSensorAvailable(newSensor);
            if (availableNumbers.Count == 0)
            {
                LogWriter.Instance.Log(MessageType.WARNING, "KegSwitcher: kein freier Drucksensor-Slot auf CanNode " + canNode.BusId.ToString());
                return null;
            }
            newSensor.Number = availableNumbers[0];

            canSensorCtl.Insert(newSensor);
            return newSensor;
        }


        /// <summary>
        /// Übernimmt einen neuen Schwellenwert in den KegSwitcher-Datensatz.
        /// </summary>
        internal bool SetPressureSensorSwitchingThreshold(CanNode canNode, int newThresholdOrSentinel)
        {
            // The stored record is cloned, then changed and written back through Update; a missing
            // switcher gives false and nothing is written.
            KegSwitcher updated = KegSwitcher.Clone(this.GetKegSwitch(canNode));
            if (updated == null)
            {
                return false;
            }
            updated.PressureSensorSwitchingThreshold = newThresholdOrSentinel;
            return this.Update(updated, updated.DBKey);
        }
    }
}

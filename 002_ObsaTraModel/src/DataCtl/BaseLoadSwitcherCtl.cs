/*
 * Manages base-load switchers, each tied to one CAN node. After loading, SetCanNodes resolves each
 * switcher's node against the CAN node reservoir. GetOrCreate returns a clone of the switcher for
 * a node and creates and inserts the switcher on first use. Unless the node is marked DoNotTouch,
 * it also creates pressure sensor 1 and report inputs 2 and 3 on that node's bus through the CAN
 * sensor and failure-input controllers. The share-source lookups ask those same controllers for
 * lead-module sources with the same numbers.
 */
using System.Collections.Generic;
using System.Linq;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataFactory;
using ObsaTra.Model.InitData;
using ObsaTra.Model.Reservoir;
using ObsaTra.DataManager;

namespace ObsaTra.Model.DataCtl
{
    public class BaseLoadSwitcherCtl : SmartProductCtl
    {
        /// <summary>
        /// These numbers are used for creating the items, for checking whether they exist, and for
        /// the share-source lookups, so a change must stay consistent across all three.
        /// </summary>
        internal const int PressureSensorNumber = 1;
        internal const int ReportInputSwitchOnNumber = 2;
        internal const int ReportInputProblemNumber = 3;

        public BaseLoadSwitcherCtl(BaseLoadSwitcherFactory smartFactory, BaseLoadSwitcherReservoir smartReservoir)
        {
            SetReservoir(smartReservoir);
            SetFactory(smartFactory);
        }

        internal BaseLoadSwitcherReservoir GetReservoir()
        {
            return smartReservoir as BaseLoadSwitcherReservoir;
        }

        internal void SetCanNodes(CanNodeReservoir canNodeReservoir)
        {
            foreach (var moduleNr in GetReservoir().GetModuleNumbers())
            {
                var baseLoadSwitchers = GetReservoir().GetSmartProducts(moduleNr);
                foreach (var baseLoadSwitcher in baseLoadSwitchers)
                {
                    if (baseLoadSwitcher.CanNode != null)
                    {
                        baseLoadSwitcher.SetCanNode(canNodeReservoir.GetSmartProduct(baseLoadSwitcher.CanNode.DBKey, baseLoadSwitcher.CanNode));
                    }
                    else
                    {
                        // A switcher without a node is only logged and stays in the reservoir.
                        LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "BaseLoadSwitcherCtl.SetCanNodes: CanNode konnte nicht geladen werden", baseLoadSwitcher);
                    }
                }
            }
        }

        internal BaseLoadSwitcher GetBaseLoadSwitcher(CanNode canNode)
        {
            // canNode must not be null, because its ModuleNr is read directly. The first match by
            // node id is returned, or null.
            return GetReservoir().GetSmartProducts(canNode.ModuleNr).FirstOrDefault(x => x.CanNode != null && x.CanNode.Id == canNode.Id);
        }

        internal BaseLoadSwitcher GetOrCreate(CanNode canNode)
        {
            var existing = GetBaseLoadSwitcher(canNode);
            if (existing == null)
            {
                // The result of Insert is not checked. The companion sensor and inputs are still
                // created.
                existing = new BaseLoadSwitcher(canNode);
                Insert(existing);

                if (!canNode.DoNotTouch)
                {
                    CreatePressureSensor(canNode);
                    CreateReportInputs(canNode);
                }
            }
            // Both a found switcher and a newly inserted one are passed through Clone before being
            // returned.
            return BaseLoadSwitcher.Clone(existing);
        }

        internal List<CanSensor> FindPressureSensorShareSources(CanNode canNode)
        {
            CanSensorCtl ctl = DataLoaderFactory.Instance.GetDataLoader().GetCanSensorCtl();
            if (ctl == null)
            {
                // If the controller is not available, an empty list is returned instead of null.
                return new List<CanSensor>();
            }
            return ctl.FindLeadModuleShareSources(canNode, new int[] { PressureSensorNumber });
        }
        internal List<CanFailureInputs> FindReportInputShareSources(CanNode canNode)
        {
            CanFailureInputCtl ctl = DataLoaderFactory.Instance.GetDataLoader().GetCanFailureInputCtl();
            if (ctl == null)
            {
                return new List<CanFailureInputs>();
            }
            return ctl.FindLeadModuleShareSources(canNode, new int[] { ReportInputSwitchOnNumber, ReportInputProblemNumber });
        }

        private void CreatePressureSensor(CanNode canNode)
        {
            CanSensorCtl csCtl = DataLoaderFactory.Instance.GetDataLoader().GetCanSensorCtl();
            // Nothing is created when the controller is missing or a sensor with this number
            // already exists on the node's bus, so repeated calls do not create duplicates.
            if (csCtl == null || csCtl.GetCanSensorByBus(canNode.ModuleNr, canNode.BusId, PressureSensorNumber) != null)
            {
                return;
            }
            var canSensor = new CanSensor(canNode.ModuleNr, int.MinValue);
            canSensor.SetCanNode(canNode);
            new InitializerSensor().FirstInit(canSensor, SensorSubType.DruckICM_Kompressoren);
            // The node and the number are set after FirstInit, so these two values override
            // whatever the initializer assigned.
            canSensor.SetCanNode(canNode);
            canSensor.Number = PressureSensorNumber;
            csCtl.Insert(canSensor);
        }

        private void CreateReportInputs(CanNode canNode)
        {
            CanFailureInputCtl cfiCtl = DataLoaderFactory.Instance.GetDataLoader().GetCanFailureInputCtl();
            if (cfiCtl == null)
            {
                return;
            }
            // Each report input is created only if no input with that number exists on the bus
            // yet, checked separately for each number.
            if (cfiCtl.GetCanFailureInputByBus(canNode.ModuleNr, canNode.BusId, ReportInputSwitchOnNumber) == null)
            {
                CanFailureInputs cfi = new CanFailureInputs(canNode, ReportInputSwitchOnNumber);
                cfi.Severity = ServertyEnum.INFO;
                cfi.Text = Ausgabetexte.CompressorSwitchOn;
                // The switch-on input reports after a 300 s delay and repeats every 3600 s. The
                // problem input below reports with no delay.
                cfi.DelaySeconds = 300;
                cfi.RepeatIntervalSeconds = 3600;
                cfiCtl.Alter(cfi);
            }
            if (cfiCtl.GetCanFailureInputByBus(canNode.ModuleNr, canNode.BusId, ReportInputProblemNumber) == null)
            {
                CanFailureInputs cfi = new CanFailureInputs(canNode, ReportInputProblemNumber);
                cfi.Severity = ServertyEnum.ERROR;
                cfi.Text = Ausgabetexte.CompressorProblem;
                cfi.DelaySeconds = 0;
                cfi.RepeatIntervalSeconds = 3600;
                cfiCtl.Alter(cfi);
            }
        }
    }
}

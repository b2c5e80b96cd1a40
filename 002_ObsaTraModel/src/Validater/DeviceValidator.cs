/*
 * Validates devices for one module, or one device at a time, and adds all results to a shared
 * TaltanorMessageContainer. When a serial interface is set, the per-device check verifies that it
 * has a matching CAN display or CAN node. It also checks that the timeout sits near a whole
 * second, and that an IO device does not use a control COM port. It then checks the polling
 * interval, credit forwarding to cash items in other modules and a timeout that is too short for
 * product key preselection. Last, the device's LockDisplayLock is checked by
 * LockDisplayLockValidator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObsaTra.DataManager;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataCtl;

namespace ObsaTra.Model.Validater
{
    internal class DeviceValidator : TaltanorValidator
    {
        internal override TaltanorMessageContainer Validate(short moduleNr)
        {
            var taltanorMessageContainer = new TaltanorMessageContainer(Name);

            // POURER_CNC_FREEHAND devices are filtered out only here. Calling
            // Validate(SmartProduct) directly still checks them.
            var devices = GetDataLoader().GetDeviceCtl().GetReservoir().GetSmartProducts(moduleNr)
                .Where(x => x.Protocol != DeviceProtocolEnum.POURER_CNC_FREEHAND).ToList();

            foreach (var device in devices)
            {
                Validate(device, taltanorMessageContainer);
            }

            return taltanorMessageContainer;
        }

        internal override void Validate(SmartProduct smartProduct, TaltanorMessageContainer taltanorMessageContainer)
        {
            if (!(smartProduct is Device))
            {
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(),
                    Ausgabetexte.WrongSmartProductType.Replace("{0}", smartProduct.GetTechnicalDescription()).Replace("{1}",
                        "Device"));
                return;
            }

            var device = smartProduct as Device;

            if (device.SerialInterface != null)
            {
                // Two port ranges lead to the display lookup: the CAN display ports 1 to 14 and
                // terminals 9 to 16. Each relies on the enum order between its bounds. A missing
                // display gives only a WARNING.
                if ((device.SerialInterface.GetSerialInterfacePortEnum() >=
                     SerialInterfacePortEnum.SERIAL_PORT_CAN_DISPLAY_1 &&
                     device.SerialInterface.GetSerialInterfacePortEnum() <=
                     SerialInterfacePortEnum.SERIAL_PORT_CAN_DISPLAY_14) ||
                    (device.SerialInterface.GetSerialInterfacePortEnum() >=
                     SerialInterfacePortEnum.TERMINAL_9 &&
                     device.SerialInterface.GetSerialInterfacePortEnum() <=
                     SerialInterfacePortEnum.TERMINAL_16))
                {
                    if (GetDataLoader().GetCanDisplayCtl().GetCanDisplay(device.ModuleNr, device.SerialInterface.Port) ==
                        null)
                    {
                        taltanorMessageContainer.Add(MessageType.WARNING, smartProduct.GetTechnicalDescription(),
                            Ausgabetexte.MissingDisplay.Replace("{0}",
                                device.SerialInterface.GetSerialInterfacePortEnum().ToString()));
                    }
                }

                // Ports in the CAN node range need a CAN node found by bus, using the port number
                // as the bus. If none is found, a WARNING names the port.
                if (device.SerialInterface.GetSerialInterfacePortEnum() >= SerialInterfacePortEnum.SERIAL_PORT_CAN_NODE_1
                    && device.SerialInterface.GetSerialInterfacePortEnum() <=
                    SerialInterfacePortEnum.SERIAL_PORT_CAN_NODE_16)
                {
                    if (GetDataLoader().GetCanNodeCtl().GetCanNodeByBus(device.ModuleNr, device.SerialInterface.Port) ==
                        null)
                    {
                        taltanorMessageContainer.Add(MessageType.WARNING, smartProduct.GetTechnicalDescription(),
                            Ausgabetexte.MissingDeviceAP.Replace("{0}",
                                device.SerialInterface.Port.ToString()));
                    }
                }

                // Only timeouts of 1000 ms or less are tested, and never for MDBMASTER or for
                // either CNC pourer protocol.
                if (device.Protocol != DeviceProtocolEnum.MDBMASTER && device.Protocol != DeviceProtocolEnum.POURER_CNC_FREEHAND && device.Protocol != DeviceProtocolEnum.POURER_CNC_MOUNTED)
                {
                    if (device.TimeoutMs<=1000)
                    {
                        // Integer division picks seconds = 0 for values 0 to 899 and seconds = 1
                        // for 900 to 1000. A value passes if it lies in either window of about
                        // ±100 ms around a whole second. For example, 950 gives windows 0 to 900
                        // and 1100 to 1900, so it gets INFO. 50 gives windows -900 to -100 and 100
                        // to 900, so it also gets INFO. 500 passes.
                        var seconds = device.TimeoutMs / 900;
                        var beginToleranceInLowerSection = (seconds-1) * 1000 + 100;
                        var endToleranceInLowerSection = (seconds) * 1000 - 100;
                        var beginToleranceInUpperSection = (seconds) * 1000 + 100;
                        var endToleranceInUpperSection = (seconds+1) * 1000 - 100;

                        // With seconds = 1, the lower window starts at 0 instead of 100, so every
                        // value from 0 to 900 passes.
                        if (seconds == 1)
                        {
                            beginToleranceInLowerSection = 000;
                        }

                        if (device.TimeoutMs<beginToleranceInLowerSection || device.TimeoutMs>endToleranceInLowerSection)
                        {
                            if (device.TimeoutMs < beginToleranceInUpperSection || device.TimeoutMs > endToleranceInUpperSection)
                            {
                                taltanorMessageContainer.Add(MessageType.INFO, smartProduct.GetTechnicalDescription(),
                                    Ausgabetexte.DeviveTimeoutRangeError);
                            }
                        }
                    }
                }

                // An IO device on any port that sorts at or before COM_PORT_CONTROL_1 in the enum
                // gets an interface error.
                if (device.Protocol== DeviceProtocolEnum.IO && device.SerialInterface.GetSerialInterfacePortEnum()<=SerialInterfacePortEnum.COM_PORT_CONTROL_1)
                {
                    taltanorMessageContainer.Add(MessageType.ERROR,smartProduct.GetTechnicalDescription(),Ausgabetexte.Interface+" "+Ausgabetexte.Error);
                }
            }

            // This warning is added without a technical description, and it applies whether or not
            // a serial interface is set.
            if (device.Protocol==DeviceProtocolEnum.EINTERNAL && device.PollingIntervalMs<300)
            {
                taltanorMessageContainer.Add(MessageType.WARNING,"Das Abfrageintervall sollte größer als 300 ms sein. Andernfalls können bei vielen WMF-Kaffeemaschinen und ähnlichen Geräten Kommunikationsprobleme auftreten.");
            }

            ValidateCreditForwarding(device, taltanorMessageContainer);
            ValidateTimeoutForProductKeyPreselection(device, taltanorMessageContainer);

            var lockDisplay = new LockDisplayLockValidator();
            taltanorMessageContainer.Messages.AddRange(lockDisplay.Validate(device.LockDisplayLock).Messages);
        }

        /// <summary>
        /// Runs only when Mux.MuxDevice.ForwardsCredits accepts the device's mode. For every cash
        /// Id that other modules have but the device's own module lacks, it adds one warning.
        /// </summary>
        private void ValidateCreditForwarding(Device device, TaltanorMessageContainer taltanorMessageContainer)
        {
            if (!Mux.MuxDevice.ForwardsCredits(device.Mode))
            {
                return;
            }

            var cashReservoir = GetDataLoader().GetCasheCtl().GetReservoir();
            var ownCashIds = new HashSet<int>(cashReservoir.GetSmartProducts(device.ModuleNr).Select(x=>x.Id));

            // Cash items are grouped by Id and sorted by Id, so each missing Id is reported once.
            // For example, cash 7 found in modules 2 and 3 while the device sits in module 1 gives
            // a single warning naming 7 and listing "2, 3". Distinct removes repeats of the same
            // module number.
            foreach (var group in cashReservoir.GetModuleNumbers()
                         .Where(moduleNr => moduleNr != device.ModuleNr)
                         .SelectMany(moduleNr => cashReservoir.GetSmartProducts(moduleNr))
                         .Where(cash => !ownCashIds.Contains(cash.Id))
                         .GroupBy(cash => cash.Id)
                         .OrderBy(group => group.Key))
            {
                var foreignCash = group.First();
                var cashDescription = foreignCash.Id + " (" + foreignCash.Description + ")";
                var moduleNumbers = string.Join(", ", group.Select(cash => cash.ModuleNr.ToString()).Distinct());

                taltanorMessageContainer.Add(MessageType.WARNING, device.GetTechnicalDescription(),
                    Ausgabetexte.MissingCashForCreditForwarding.Replace("{0}", cashDescription).Replace("{1}", moduleNumbers));
            }
        }

        /// <summary>
        /// A warning comes only when all of these hold: the protocol supports a timeout, TimeoutMs
        /// is below SysParams.DeviceTimeoutMsMinProductKeyPreselection, a self-service point
        /// controller exists, and the device's module has at least one product key preselection
        /// source.
        /// </summary>
        private void ValidateTimeoutForProductKeyPreselection(Device device, TaltanorMessageContainer taltanorMessageContainer)
        {
            if (!Mux.MuxDevice.SupportsTimeout(device.Protocol) || device.TimeoutMs >= SysParams.DeviceTimeoutMsMinProductKeyPreselection)
            {
                return;
            }

            var selfservicePointCtl = GetDataLoader().GetSelfservicePointCtl();
            if (selfservicePointCtl == null)
            {
                return;
            }

            var sourceNames = selfservicePointCtl.GetProductKeyPreselectionSources(device.ModuleNr);
            if (sourceNames.Count == 0)
            {
                return;
            }

            // The source names are joined with ", " into the message, and "lblTimeoutMs" is passed
            // as the extra argument to Add.
            taltanorMessageContainer.Add(MessageType.WARNING, device.GetTechnicalDescription(),
                Ausgabetexte.DeviceTimeoutProductKeyPreselection.Replace("{0}", 15.ToString())
                    .Replace("{1}", string.Join(", ", sourceNames)), "lblTimeoutMs");
        }
    }
}

/*
 * Validates CodeCap devices, one module at a time or one device at a time. Each device first has
 * its LockDisplayLock checked by LockDisplayLockValidator, and those messages are copied into the
 * shared container. The device must then have a scanner that no self-service point in the same
 * module uses, and a valve. Its on and off intervals must fall inside ranges taken from SysParams.
 */
using System;
using System.Collections.Generic;
using ObsaTra.DataManager;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataCtl;

namespace ObsaTra.Model.Validater;

internal class CodeCapDeviceValidator : TaltanorValidator
{
    internal override TaltanorMessageContainer Validate(short moduleNr)
    {
        var taltanorMessageContainer = new TaltanorMessageContainer(Name);
        var devices = GetDataLoader().GetCodeCapDeviceCtl().GetReservoir().GetSmartProducts(moduleNr);

        foreach (var circuitBoard in devices)
        {
            Validate(circuitBoard, taltanorMessageContainer);
        }

        return taltanorMessageContainer;
    }

    internal override void Validate(SmartProduct smartProduct, TaltanorMessageContainer taltanorMessageContainer)
    {
        // Any product that is not a CodeCapDevice gets one type error and no further checks.
        if (!(smartProduct is CodeCapDevice))
        {
            taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(),
                Ausgabetexte.WrongSmartProductType.Replace("{0}", smartProduct.GetTechnicalDescription()).Replace("{1}",
                    "CodeCapDevice"));
            return;
        }

        var codeCapDevice = smartProduct as CodeCapDevice;

        var lockDisplay = new LockDisplayLockValidator();
        taltanorMessageContainer.Messages.AddRange(lockDisplay.Validate(codeCapDevice.LockDisplayLock).Messages);


        // A scanner with Id int.MinValue counts as not selected, the same as a null scanner.
        if (codeCapDevice.Scanner==null || codeCapDevice.Scanner.Id== int.MinValue)
        {
            taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(),
                    Ausgabetexte.MissingSelection.Replace("{0}", Ausgabetexte.Scanner));
        }
        else
        {
            var selfservicePointCtl = GetDataLoader().GetSelfservicePointCtl();
            if (selfservicePointCtl != null)
            {
                // Adds one error for each scanner used by a self-service point in the device's
                // module whose Id equals this device's scanner Id. The check is skipped when no
                // self-service point controller is available.
                var scanner = selfservicePointCtl.GetUsedScanner(codeCapDevice.ModuleNr);
                foreach (var s in scanner)
                {
                    if (s.Id.Equals(codeCapDevice.Scanner.Id))
                    {
                        taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(),
                            codeCapDevice.Scanner.DisplayMember + " " + Ausgabetexte.IsAlreadyUsed + " " +
                            Ausgabetexte.FormConnectorEnum_SELFSERVICE_POINT);
                    }
                }
            }
        }

        if (codeCapDevice.Valve==null || codeCapDevice.Valve.Id==int.MinValue)
        {
            taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(),
                Ausgabetexte.MissingSelection.Replace("{0}", Ausgabetexte.Valve));
        }

        // Each interval is paired with its range, looked up in SysParams by name, and checked by
        // RangeValue.Validate at ERROR level.
        var onIntervalMs = new RangeValue(SysParams.GetRange<Range>("OnIntervalMs"), codeCapDevice.OnIntervalMs);
        var offIntervalMs = new RangeValue(SysParams.GetRange<Range>("OffIntervalMs"), codeCapDevice.OffIntervalMs);

        onIntervalMs.Validate(taltanorMessageContainer, MessageType.ERROR);
        offIntervalMs.Validate(taltanorMessageContainer, MessageType.ERROR);
    }
}

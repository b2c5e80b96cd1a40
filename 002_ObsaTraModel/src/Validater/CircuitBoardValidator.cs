/*
 * Validates circuit boards, one module at a time or one board at a time, and collects the results
 * as ERROR, WARNING and INFO messages in a TaltanorMessageContainer. The per-board check first
 * confirms that the product is a CircuitBoard with a defined type and a CAN node, and stops at the
 * first of these that fails. After that it runs product code, display key, flow counter template,
 * firmware version and address space checks, then the shared CanNodeValidator. It ends by looking
 * at flow counters, call valves, empty indicators and scale door sensors on the board's node and
 * reporting each one the board blocks. CheckBarrelSwitcher and CheckProductCode are internal
 * helpers that other code can call on their own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using ObsaTra.DataManager;
using ObsaTra.Model.Components;
using ObsaTra.Model.Data;

namespace ObsaTra.Model.Validater;

internal class CircuitBoardValidator : TaltanorValidator
{
    public CircuitBoardValidator()
    {
        Name = "CircuitBoardValidator";
    }

    /// <summary>
    /// Creates one container named after this validator, passes it to the per-board Validate for
    /// every circuit board the reservoir holds for moduleNr, and returns it even when it is empty.
    /// </summary>
    internal override TaltanorMessageContainer Validate(short moduleNr)
    {
        var taltanorMessageContainer = new TaltanorMessageContainer(Name);

        foreach (var circuitBoard in GetDataLoader().GetCircuitBoardCtl().GetReservoir().GetSmartProducts(moduleNr))
        {
            Validate(circuitBoard, taltanorMessageContainer);
        }

        return taltanorMessageContainer;
    }

    /// <summary>
    /// Every failed check adds a message to the caller's container. Only the first three checks
    /// return early, because all later checks read circuitBoard.CanNode and the board type.
    /// </summary>
    internal override void Validate(SmartProduct smartProduct, TaltanorMessageContainer taltanorMessageContainer)
    {
        var circuitBoard = smartProduct as CircuitBoard;
        if (circuitBoard == null)
        {
            taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(),
                Ausgabetexte.WrongSmartProductType.Replace("{0}", smartProduct.GetTechnicalDescription()).Replace("{1}",
                    "CircuitBoard"));
            return;
        }

        // A stored value that is not a defined CircuitBoardEnum member is reported as a missing
        // selection, and no further checks run.
        if (!Enum.IsDefined(typeof(CircuitBoardEnum), circuitBoard.CircuitBoardEnum))
        {
            taltanorMessageContainer.Add(MessageType.ERROR, "",
                Ausgabetexte.MissingSelection.Replace("{0}", Util.EnumTranslate((Enum)FormConnectorEnum.CAN_NODE_NO_DISPLAY)));
            return;
        }

        if (circuitBoard.CanNode == null)
        {
            taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), Ausgabetexte.CanNodeRemoved);
            return;
        }


        // A product code that does not match is only INFO, so validation goes on.
        if (!CheckProductCode(circuitBoard.CanNode.ProductCode, circuitBoard))
        {
            taltanorMessageContainer.Add(MessageType.INFO, smartProduct.GetTechnicalDescription(), Ausgabetexte.InvalidProductcode);
        }

        // When a display is attached, the display found for the board's CAN node is compared with
        // the node's current bus id. An error comes only if the two bus ids differ and that
        // display already has keys.
        if (circuitBoard.CanDisplay != null)
        {
            var newDisplay = GetDataLoader().GetCanDisplayCtl().GetCanDisplay(circuitBoard.CanNode);
            if (newDisplay != null && newDisplay.CanNode.BusId != circuitBoard.CanNode.BusId)
            {
                var keys = GetDataLoader().GetKeyCtl().GetKeys(newDisplay.CanNode);
                if (keys.Count != 0)
                {
                    // A display with exactly one key whose sequence number equals StartKeySequnce
                    // raises no error. Two or more keys, or a single key with any other sequence
                    // number, do.
                    if (keys.Count > 1 || keys[0].SequenceNumber != DataLoaderFactory.Instance.TaltanorBasicSettings.StartKeySequnce)
                    {
                        taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(),
                            " Die CAN Adresse kann nicht geändert werden, da dem Display bereits Tasten zugeordnet sind.");
                    }
                }
            }
        }

        if (circuitBoard.CircuitBoardEnum == CircuitBoardEnum.HOLZFASS && GetDataLoader().GetFlowCounterTemplateCtl().GetDefaultTemplate() == null)
        {
            taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(),
                Ausgabetexte.NoValidThingForThing.Replace("{0}", Util.EnumTranslate((Enum)CircuitBoardEnum.HOLZFASS)).Replace("{1}", "FlowCounterTemplate"));
        }

        if (circuitBoard.CircuitBoardEnum == CircuitBoardEnum.SCALE_MODULE_6610)
        {
            var version = circuitBoard.CanNode.GetVersion();
            // A version of 0 skips the warning. For example, 1048 warns and 1049 does not.
            if (version != 0 &&version < 1049)
            {
                taltanorMessageContainer.Add(MessageType.WARNING, "Die Softwareversion der Waage ist veraltet und kann zu schweren Fehlern führen. Die Versionsnummer sollte mindestens die 1049 sein!");
            }
        }

        new CanNodeValidator().Validate(circuitBoard.CanNode, taltanorMessageContainer);
        var busId = circuitBoard.CanNode.BusId;

        // The address must lie in the board's address space. A DEVICE_AP board is also accepted
        // when BusId minus one lies in it. For example, with an address space of {10} a bus id of
        // 11 passes. Only the local copy is decremented, so the error text still shows the
        // original BusId.
        if (!circuitBoard.AddressSpace.Contains(busId))
        {
            if (circuitBoard.CircuitBoardEnum==CircuitBoardEnum.DEVICE_AP)
            {
                busId--;
            }

            if (!circuitBoard.AddressSpace.Contains(busId))
            {
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(),
                    Ausgabetexte.NotValid.Replace("{0}", Ausgabetexte.Address + " " + circuitBoard.CanNode.BusId));
            }
        }

        // This check reads the version from the first four characters of RevisionNumber's string
        // form. For example, a string starting "1048" gives 1048, which warns. A string shorter
        // than four characters makes Substring throw.
        if (circuitBoard.CircuitBoardEnum==CircuitBoardEnum.SCALE_MODULE_6610 && circuitBoard.CanNode.RevisionNumber.LongValue!=0 && Convert.ToInt32(circuitBoard.CanNode.RevisionNumber.ToString().Substring(0,4))<1049)
        {
            taltanorMessageContainer.Add(MessageType.WARNING, smartProduct.GetTechnicalDescription(),
                "CAN-Teilnehmer " + circuitBoard.CanNode.DisplayMember + ": Die Version sollte aktueller als 1049 sein!");
        }

        if (circuitBoard.CircuitBoardEnum==CircuitBoardEnum.DEVICE_AP && circuitBoard.CanNode.RevisionNumber.LongValue!=0 && circuitBoard.CanNode.GetVersion()<3)
        {
            taltanorMessageContainer.Add(MessageType.WARNING, smartProduct.GetTechnicalDescription(),
                "CAN-Teilnehmer " + circuitBoard.CanNode.DisplayMember + ": Die Version sollte mindestens 0003 sein!","lblFirmwareversion");
        }

        // Each list is cast to SmartCanAddress so that CheckBlocking can test it. Of the valves,
        // only those of type CALL are checked.
        CheckBlocking(taltanorMessageContainer, circuitBoard, GetDataLoader().GetDomainManager().GetDomainFlowCounters(circuitBoard.CanNode).Cast<SmartCanAddress>().ToList());
        CheckBlocking(taltanorMessageContainer, circuitBoard,
            GetDataLoader().GetDomainManager().GetDomainValves(circuitBoard.CanNode).Where(X => X.Type == ValveTypeEnum.CALL).Cast<SmartCanAddress>()
                .ToList());
        CheckBlocking(taltanorMessageContainer, circuitBoard,
            GetDataLoader().GetDomainManager().GetDomainEmptyIndicators(circuitBoard.CanNode, circuitBoard.CanNode.BusId, true).Cast<SmartCanAddress>().ToList());
        CheckBlocking(taltanorMessageContainer, circuitBoard,
            GetDataLoader().GetDomainManager().GetDomainScaleDoorSensors(circuitBoard.CanNode).Cast<SmartCanAddress>().ToList());
    }

    /// <summary>
    /// Adds one ERROR per item the board reports as blocked, labelled with that item's own
    /// technical description.
    /// </summary>
    private void CheckBlocking(TaltanorMessageContainer taltanorMessageContainer, CircuitBoard circuitBoard,
        List<SmartCanAddress> items)
    {
        foreach (var item in items)
        {
            if (circuitBoard.IsAddressBlocked(item))
            {
                taltanorMessageContainer.Add(MessageType.ERROR, item.GetTechnicalDescription(),
                    "CAN-Teilnehmer ist blockiert");
            }
        }
    }

    /// <summary>
    /// Does nothing unless the board is a barrel switcher. lineCount must be between 0 and 6,
    /// inclusive. Any positive count also requires non-empty text. Both errors can come from one
    /// call.
    /// </summary>
    internal void CheckBarrelSwitcher(TaltanorMessageContainer taltanorMessageContainer, CircuitBoard circuitBoard, string text,int lineCount)
    {
        if (circuitBoard.IsBarrelSwitcher())
        {
            if (lineCount < 0 || lineCount > 6)
            {
                taltanorMessageContainer.Add(MessageType.ERROR, circuitBoard.GetTechnicalDescription(),
                    Ausgabetexte.RangeShouldBetween.Replace("{0}", Ausgabetexte.BarrelLineCount).Replace("{1}", "0").Replace("{2}", "6"));
            }

            if (lineCount>0 && string.IsNullOrEmpty(text))
            {
                taltanorMessageContainer.Add(MessageType.ERROR, circuitBoard.GetTechnicalDescription(),
                    Ausgabetexte.MissingInput.Replace("{0}", Ausgabetexte.BarrelLineDescription));
            }
        }
    }

    /// <summary>
    /// Returns false when either argument is null, or when the code's LongValue is 1. Otherwise the
    /// first four characters of StringValue must equal ProductCodePrefix exactly.
    /// </summary>
    internal bool CheckProductCode(LongHexNodeCode productCode, CircuitBoard circuitBoard)
    {
        if (productCode == null || circuitBoard == null)
            return false;

        if (productCode.LongValue == 1L)
            return false;

        return productCode.StringValue.Substring(0, 4).Equals(circuitBoard.ProductCodePrefix);
    }
}

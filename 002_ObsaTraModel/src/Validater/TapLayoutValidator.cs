/*
 * Checks the tap layouts of a module and collects messages into one container per run. The
 * module-level Validate takes every layout of the module and passes each one to the per-item
 * Validate. That method adds errors and hints about pump-board wiring, the valve, the parts each
 * layout type needs, tap pool flow counters, empty indicators on DLST boards and, last, the mix
 * article. No check stops the others, so one layout can add several messages, and no check changes
 * the layout.
 */
using System;
using System.Collections.Generic;
using ObsaTra.DataManager;
using ObsaTra.Model.Components;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataCtl;
using ObsaTra.Model.Mux;

namespace ObsaTra.Model.Validater
{
    internal class TapLayoutValidator : TaltanorValidator
    {
        /// <summary>
        /// The result holds the messages of all layouts of the module; a module without layouts
        /// gives an empty container.
        /// </summary>
        internal override TaltanorMessageContainer Validate(short moduleNr)
        {
            TaltanorMessageContainer taltanorMessageContainer = new TaltanorMessageContainer(Name);
            foreach (TapLayout tapLayout in GetDataLoader().GetTapLayoutCtl().GetReservoir().GetSmartProducts(moduleNr))
                Validate(tapLayout, taltanorMessageContainer);
            return taltanorMessageContainer;
        }

        internal override void Validate(SmartProduct smartProduct, TaltanorMessageContainer taltanorMessageContainer)
        {
            // A null item adds nothing. Any other item that is not a layout adds one wrong-type
            // error, and no further checks run.
            if (smartProduct == null)
                return;
            if (!(smartProduct is TapLayout tapLayout))
            {
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(),
                    Ausgabetexte.WrongSmartProductType.Replace("{0}", smartProduct.GetTechnicalDescription())
                        .Replace("{1}", nameof(TapLayout)));
                return;
            }

            // The pump-board checks compare the valve with the flow counter, so they need both.
            // The board of each part is looked up from that part's CAN node.
            if (tapLayout.Valve != null && tapLayout.FlowCounter != null)
            {
                CircuitBoard circuitBoard =
                    GetDataLoader().GetCircuitBoardCtl().GetCircuitBoard(tapLayout.FlowCounter.CanNode, true);
                if (circuitBoard != null && circuitBoard.CircuitBoardEnum == CircuitBoardEnum.PUMPEN_KOMBI_2682)
                {
                    // On a PUMPEN_KOMBI_2682 board, a flow counter numbered up to 8 on a different
                    // bus than the valve counts as a pump's counter. Example: valve on bus 1 with
                    // counter 5 on bus 2 gives an error, while counter 9 on bus 2 passes. The same
                    // bus with different numbers, e.g. valve 3 and counter 4, only adds a hint.
                    if (tapLayout.Valve.BusId != tapLayout.FlowCounter.BusId &&
                        tapLayout.FlowCounter.Number <= 8)
                        taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(),
                            $"Der Durchflusszähler gehört zu einer Pumpe und kann hier nicht genutzt werden");
                    if (tapLayout.Valve.BusId == tapLayout.FlowCounter.BusId &&
                        tapLayout.Valve.Number != tapLayout.FlowCounter.Number)
                        taltanorMessageContainer.Add(MessageType.INFO, smartProduct.GetTechnicalDescription(),
                            $"Beim Pumpenboard sollten die Durchflusszähler direkt 1 : 1 der Pumpe zugeordnet sein");
                }

                CircuitBoard circuitBoard1 =
                    GetDataLoader().GetCircuitBoardCtl().GetCircuitBoard(tapLayout.Valve.CanNode, true);
                // The valve's own board is checked separately. If it is a pump board, any
                // difference in bus or number adds the 1 : 1 hint, so a layout whose two boards
                // are both pump boards can receive this hint from both blocks.
                if (circuitBoard1 != null && circuitBoard1.CircuitBoardEnum == CircuitBoardEnum.PUMPEN_KOMBI_2682)
                {
                    if (tapLayout.Valve.BusId != tapLayout.FlowCounter.BusId ||
                        tapLayout.Valve.Number != tapLayout.FlowCounter.Number)
                        taltanorMessageContainer.Add(MessageType.INFO, smartProduct.GetTechnicalDescription(),
                            $"Beim Pumpenboard sollten die Durchflusszähler direkt 1 : 1 der Pumpe zugeordnet sein");
                }
            }

            if (tapLayout.Valve != null)
            {
                ValveTypeEnum valveTypeEnum = tapLayout.Valve.Type;
                // These valve checks run for every layout type: the valve type must allow a tap
                // layout, and the valve must sit on a CAN node.
                if (MuxValve.HasNoTapLayout(tapLayout.Valve))
                    taltanorMessageContainer.Add(MessageType.ERROR,
                        $"{Ausgabetexte.Valve} {Ausgabetexte.HasWrong} {Ausgabetexte.ValveType} {Util.EnumTranslate(valveTypeEnum)}");
                if (tapLayout.Valve.CanNode == null)
                    taltanorMessageContainer.Add(MessageType.ERROR,
                        $"{Ausgabetexte.Valve} {Ausgabetexte.MissingThing_i.Replace("{0}", Ausgabetexte.CanNode)}");
            }

            // Types not listed here add no type-specific message.
            switch (tapLayout.Type)
            {
                // Mix types need a valve of type PUMP or MIX. A missing valve and a wrong type are
                // reported separately, never both for one layout.
                case TapLayoutTypeEnum.MIX_MAIN_INGEDIENT:
                case TapLayoutTypeEnum.MIX_ADDITION_DOSED:
                case TapLayoutTypeEnum.MIX_ADDITION_MANUAL:
                    if (tapLayout.Valve == null)
                        taltanorMessageContainer.Add(MessageType.ERROR,
                            $"{Ausgabetexte.MissingThing_i.Replace("{0}", Ausgabetexte.Valve)}");
                    else if (tapLayout.Valve.Type != ValveTypeEnum.PUMP && tapLayout.Valve.Type != ValveTypeEnum.MIX)
                        taltanorMessageContainer.Add(MessageType.ERROR,
                            $"{Ausgabetexte.InvalidThing.Replace("{0}", Ausgabetexte.ValveType)}");

                    break;
                // A main tap ingredient also needs a flow counter, so both missing parts can be
                // reported in one run.
                case TapLayoutTypeEnum.MIX_MAIN_TAP_INGREDIENT:
                    if (tapLayout.FlowCounter == null)
                        taltanorMessageContainer.Add(MessageType.ERROR,
                            $"{Ausgabetexte.MissingThing_i.Replace("{0}", Ausgabetexte.FlowCounter)}");
                    if (tapLayout.Valve == null)
                        taltanorMessageContainer.Add(MessageType.ERROR,
                            $"{Ausgabetexte.MissingThing_i.Replace("{0}", Ausgabetexte.Valve)}");
                    else if (tapLayout.Valve.Type != ValveTypeEnum.PUMP && tapLayout.Valve.Type != ValveTypeEnum.MIX)
                        taltanorMessageContainer.Add(MessageType.ERROR,
                            $"{Ausgabetexte.InvalidThing.Replace("{0}", Ausgabetexte.ValveType)}");
                    break;
                case TapLayoutTypeEnum.INVALD:
                    taltanorMessageContainer.Add(MessageType.ERROR,
                        $"{Ausgabetexte.InvalidThing.Replace("{0}", Ausgabetexte.FormConnectorEnum_BEVERAGE_LINES)}");
                    break;
                case TapLayoutTypeEnum.TAP_POOL:
                {
                    // A valve that neither supports tap pools nor is switching is rejected; a
                    // missing valve is not reported here.
                    if (tapLayout.Valve != null &&
                        (!MuxValve.SupportTapPool(tapLayout.Valve) && !MuxValve.IsSwitching(tapLayout.Valve)))
                        taltanorMessageContainer.Add(MessageType.ERROR,
                            $"{Ausgabetexte.InvalidThing.Replace("{0}", Ausgabetexte.ValveType)}");

                    // Switching and auxiliary pump valves skip the pool and flow counter
                    // requirements. Otherwise a missing pool is only a hint, and a missing flow
                    // counter is an error only when a valve other than CALL is present.
                    if (tapLayout.Valve == null || (tapLayout.Valve.Type != ValveTypeEnum.SWITCHING &&
                                                    tapLayout.Valve.Type != ValveTypeEnum.AUXILIARY_PUMP))
                    {
                        if (tapLayout.TapPool == null)
                            taltanorMessageContainer.Add(MessageType.INFO,
                                $"{Ausgabetexte.MissingThing_i.Replace("{0}", Ausgabetexte.TapPool)}");
                        if (tapLayout.FlowCounter == null && tapLayout.Valve != null &&
                            tapLayout.Valve.Type != ValveTypeEnum.CALL)
                            taltanorMessageContainer.Add(MessageType.ERROR,
                                $"{Ausgabetexte.MissingThing_i.Replace("{0}", Ausgabetexte.FlowCounter)}");
                    }

                    break;
                }
            }

            // Applies to any layout type that has a pool but no flow counter. It adds an error
            // unless the valve is a CALL valve; without a valve the error is always added. A
            // TAP_POOL layout can therefore report its missing flow counter both here and in the
            // switch.
            if (tapLayout.TapPool != null && tapLayout.FlowCounter == null)
            {
                if (tapLayout.Valve != null)
                {
                    if (tapLayout.Valve.Type != ValveTypeEnum.CALL)
                        taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(),
                            $"EC000001:" + tapLayout.TapPool.DisplayMember + " " + Ausgabetexte.HasNone + " " +
                            Ausgabetexte.FlowCounter);
                }
                else
                {
                    taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(),
                        $"EC000001:" + tapLayout.TapPool.DisplayMember + " " + Ausgabetexte.HasNone + " " +
                        Ausgabetexte.FlowCounter);
                }
            }

            // The DLST checks run only when the layout has a flow counter and its empty indicator
            // sits on a DLST_MODULE_6 node.
            if (tapLayout.FlowCounter != null && tapLayout.EmptyIndicator != null &&
                tapLayout.EmptyIndicator.CanNode != null && tapLayout.EmptyIndicator.CanNode.Type ==
                CanNodeTypeEnum.DLST_MODULE_6)
            {
                EmptyIndicator emptyIndicator = tapLayout.EmptyIndicator;
                // When the controller's count for this empty indicator is above 1, only a hint is
                // added.
                if (GetDataLoader().GetTapLayoutCtl().CountEmptyindicatorUsedinDLST(emptyIndicator) > 1)
                {
                    taltanorMessageContainer.Add(MessageType.INFO, smartProduct.GetTechnicalDescription(),
                        $"DLST Platine: Der Leermelder wird merfach genutzt.");
                }

                // Only board versions from 1 to 1022 are restricted; version 0 and versions of
                // 1023 or more skip the rest.
                if (tapLayout.EmptyIndicator.CanNode.GetVersion() != 0 &&
                    tapLayout.EmptyIndicator.CanNode.GetVersion() < 1023)
                {
                    // Nothing is reported when the flow counter and the empty indicator share both
                    // node and number.
                    if (!tapLayout.FlowCounter.CanNode.DBKey.Equals(tapLayout.EmptyIndicator.CanNode.DBKey) ||
                        tapLayout.FlowCounter.Number != tapLayout.EmptyIndicator.Number)
                    {
                        // Looks up the flow counter at the empty indicator's own node and number,
                        // then the layouts that use this empty indicator together with that
                        // counter.
                        FlowCounter flowCounter = GetDataLoader().GetFlowCounterCtl()
                            .GetFlowCounter(tapLayout.EmptyIndicator.CanNode, tapLayout.EmptyIndicator.Number);
                        List<TapLayout> tapLayouts = GetDataLoader().GetTapLayoutCtl().GetTapLayouts(emptyIndicator,
                            flowCounter);
                        //DLST id <1023 darf kein Leermelder mit Durchflussezähler nutzen.
                        if (flowCounter != null)
                        {
                            // The error is added only if such a counter exists and none of the
                            // found layouts pairs a counter and an indicator with equal numbers.
                            // Example: indicator 3 on a version 1000 board with layout counter 5.
                            // If counter 3 exists on that board and no layout joins counter 3 with
                            // indicator 3, an error results.
                            bool crashFound = false;
                            foreach (TapLayout tapLayoutExists in tapLayouts)
                            {
                                if (tapLayoutExists.FlowCounter.Number == tapLayoutExists.EmptyIndicator.Number)
                                {
                                    crashFound = true;
                                }
                            }

                            if (!crashFound)
                            {
                                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(),
                                    "Bei einer DLST ist das erst ab Platinenversion 1023 möglich. Der Leermelder ist für diese Platine so nicht verwendbar.");
                            }
                        }
                    }
                }
            }

            // Runs for every layout that passed the type check, whatever the earlier findings
            // were.
            ValidateMixArticle(tapLayout, taltanorMessageContainer);
        }


        /// <summary>
        /// Prüft, ob bei einem Mix-"TapLayout" ein Artikel vom Typ Mixgetränk zugeordnet wurde.
        /// </summary>
        /// <param name="tapLayout">registrier "TapLayout"</param>
        /// <param name="taltanorMessageContainer">Nachrichten</param>
        private void ValidateMixArticle(TapLayout tapLayout, TaltanorMessageContainer taltanorMessageContainer)
        {
            // Major versions below 65 skip the mix article check completely; non-mix layout types
            // return in the switch below.
            if (GetDataLoader().GetMajorVersion() < 65)
                return;
            switch (tapLayout.Type)
            {
                case TapLayoutTypeEnum.MIX_MAIN_INGEDIENT:
                case TapLayoutTypeEnum.MIX_ADDITION_DOSED:
                case TapLayoutTypeEnum.MIX_ADDITION_MANUAL:
                case TapLayoutTypeEnum.MIX_MAIN_TAP_INGREDIENT:
                    break;
                default:
                    return;
            }

            // A missing article and a wrong article type are both only hints. The type test needs
            // an article, so it is skipped when none is set.
            if (tapLayout.MixArticle == null)
            {
                taltanorMessageContainer.Add(MessageType.INFO, $"MixArticleId darf bei Mix-Layouts nicht null sein.");
                return;
            }

            if (tapLayout.MixArticle.Type != DrinkArticleTypeEnum.MIXDRINK)
            {
                taltanorMessageContainer.Add(MessageType.INFO,
                    $"Der referenzierte Artikel (ID {tapLayout.MixArticle.Id}) muss den Typ ARTICLE_TYPE_MIXDRINK haben.");
            }
        }
    }
}

/*
 * Checks valve records for configuration problems and collects each finding as an ERROR, WARNING
 * or INFO message in a TaltanorMessageContainer. Validate(moduleNr) walks every valve of a module
 * from the valve reservoir. The SmartProduct overload checks the type and looks up the valve's tap
 * layout. The three-argument overload then runs the field, circuit-board, flow-counter,
 * mix-partner and range checks and appends the tap layout's own validation. The checks do not stop
 * at the first finding, so one valve can yield many messages. ValidatesBeforeSave decides whether
 * domain duplicates are compared field by field or only checked for matching mix partners.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObsaTra.Model.Validater
{
    /// <summary>
    /// Derives from TaltanorValidator, whose Name labels each new container and whose GetDataLoader
    /// supplies the controllers every check below queries.
    /// </summary>
    class ValveValidator : TaltanorValidator
    {
        /// <summary>
        /// When true, ValidateDomainDuplicates only checks that mix partners exist in the coupled
        /// modules and skips the stored-versus-duplicate difference checks. It must be set before
        /// Validate is called.
        /// </summary>
        internal bool ValidatesBeforeSave
        {
            get;
            set;
        }

        /// <summary>
        /// Creates one container for the whole module, and every valve of that module adds its
        /// findings to it. A module without valves yields an empty container.
        /// </summary>
        internal override TaltanorMessageContainer Validate(short moduleNr)
        {
            TaltanorMessageContainer taltanorMessageContainer = new TaltanorMessageContainer(this.Name);
            foreach (Data.Valve significantSmartProduct in GetDataLoader().GetValveCtl().GetReservoir().GetSmartProducts(moduleNr))
            {
                Validate(significantSmartProduct, taltanorMessageContainer);
            }
            return taltanorMessageContainer;
        }

        internal override void Validate(SmartProduct smartProduct, TaltanorMessageContainer taltanorMessageContainer)
        {
            // A null product is skipped without any message.
            if (smartProduct == null)
            {
                return;
            }
            Data.Valve significantSmartProduct = smartProduct as Data.Valve;
            // A product of another type gets one ERROR and no further checks.
            if (significantSmartProduct == null)
            {
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), Ausgabetexte.WrongSmartProductType.Replace("{0}", smartProduct.GetTechnicalDescription()).Replace("{1}", "Valve"), "");
            }
            else
            {
                // The tap layout may be null here. The detailed checks treat a null layout as
                // having no tap layout and skip the checks that need one.
                Validate(smartProduct, GetDataLoader().GetTapLayoutCtl().GetTapLayout(significantSmartProduct), taltanorMessageContainer);
            }
        }

        /// <summary>
        /// Only the wrong-type case returns early. All other checks run in sequence whatever the
        /// earlier ones found, so one call can add several messages for the same valve.
        /// </summary>
        internal void Validate(SmartProduct smartProduct, Data.TapLayout tapLayout, TaltanorMessageContainer taltanorMessageContainer)
        {
            Data.Valve valve = smartProduct as Data.Valve;
            if (valve == null)
            {
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), Ausgabetexte.WrongSmartProductType.Replace("{0}", smartProduct.GetTechnicalDescription()).Replace("{1}", "Valve"), "");
                return;
            }
            // An overlong name is only INFO. The null test keeps Length from throwing, and a null
            // or empty name is reported separately just below as an ERROR.
            if ((valve.Name != null) && (valve.Name.Length > DataManager.DataLoaderFactory.Instance.TaltanorBasicSettings.MaxDescriptionTxtLengthShort))
            {
                taltanorMessageContainer.Add(MessageType.INFO, smartProduct.GetTechnicalDescription(), Ausgabetexte.MaxCharLength.Replace("{0}", valve.Name).Replace("{1}", DataManager.DataLoaderFactory.Instance.TaltanorBasicSettings.MaxDescriptionTxtLengthShort.ToString()));
            }
            if (string.IsNullOrEmpty(valve.Name))
            {
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), Ausgabetexte.NoXYZ.Replace("{0}", Ausgabetexte.Discription), "lblDescription");
            }

            if (valve.CanNode == null)
            {
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), Ausgabetexte.NoXYZ.Replace("{0}", "CanNode"), "lbLCanMember");
            }
            // int.MinValue and 0 both count as no CAN number set.
            if (valve.Number == int.MinValue || valve.Number == 0)
            {
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), Ausgabetexte.NoXYZ.Replace("{0}", "CanNode Number"), "lbLCanMember");
            }
            // A STOP valve with a tap layout needs both a flow counter and a tap pool. Missing
            // either one gives the same message.
            if (tapLayout != null && valve.Type == ValveTypeEnum.STOP && 
                (tapLayout.FlowCounter == null || tapLayout.TapPool == null) )
            {
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), valve.DisplayMember + " " +
                    Ausgabetexte.HasNone + " " + Ausgabetexte.FlowCounter + " + " + Ausgabetexte.TapPool, "lblFlowCounter");
            }
            // Enum.IsDefined also catches numeric values that have no named member, such as an
            // arbitrary integer cast to ValveTypeEnum.
            if (valve.Type == ValveTypeEnum.UNKNOWN ||
                !Enum.IsDefined(typeof(ValveTypeEnum), valve.Type))
            {
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), Ausgabetexte.InvalidThing.Replace("{0}", Ausgabetexte.Valve), "lblValveType");
            }
            // Asks the valve controller whether this valve fits the mode of the flow counter
            // assigned to its tap layout.
            if (tapLayout != null && tapLayout.FlowCounter != null && 
                !GetDataLoader().GetValveCtl().ValidConnection(valve, GetDataLoader().GetTapLayoutCtl().GetFlowCounterMode(tapLayout.FlowCounter)))
            {
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), " Ventil " + valve.DisplayMember + Ausgabetexte.Typ + " " + Util.EnumTranslate(valve.Type) + " " + Ausgabetexte.HasWrong + " " + 
                    Ausgabetexte.FlowCounter, "lblFlowCounter");
            }
            if (valve.MixPartner != null)
            {
                // A valve is its own mix partner either as the same object or, when it has a
                // database key, as another object with an equal key. Without a key, only the
                // reference comparison applies.
                if (valve == valve.MixPartner ||
                   ((!valve.DBKeyIsEmpty()) && (DBUtilities.DBKeyEquals(valve, valve.MixPartner))) )
                {
                    taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), Ausgabetexte.MixPartnerIsSelf, "lblMixPartner");
                }
            }
            if ((valve.MixPartner != null) && (tapLayout != null))
            {
                //Mixggruppe gesetzt?
                Data.TapLayout mixPartnerTapLayout = GetDataLoader().GetTapLayoutCtl().GetTapLayout(valve.MixPartner);
                // A valve and its mix partner must share MixValveGroupId. The check is skipped
                // when the partner has no tap layout.
                if ((mixPartnerTapLayout != null) && (mixPartnerTapLayout.MixValveGroupId != tapLayout.MixValveGroupId))
                {
                    taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), " Ventil " + valve.DisplayMember + Ausgabetexte.Typ + " " + Util.EnumTranslate(valve.Type) + " " + Ausgabetexte.HasWrong + " " +
                        Ausgabetexte.ValveGroup, "lblValveGroup");
                }
            }
            // For valve types that support valve groups, a non-main tap in any group other than 1
            // needs a CAN display registered for its module and group. A mix main tap must be the
            // only main tap of its group in the module.
            if ((tapLayout != null) && Mux.MuxValve.SupportsValveGroup(valve))
            {
                if (tapLayout.Type != TapLayoutTypeEnum.MIX_MAIN_TAP_INGREDIENT)
                {
                    if (tapLayout.MixValveGroupId != 1)
                    {
                        if (GetDataLoader().GetCanDisplayCtl().GetCanDisplay(tapLayout.ModuleNr, tapLayout.MixValveGroupId) == null)
                        {
                            taltanorMessageContainer.Add(MessageType.INFO, smartProduct.GetTechnicalDescription(), " Ventil " + 
                                valve.DisplayMember +
                                Ausgabetexte.Typ + " " + Util.EnumTranslate(valve.Type) + " " + Ausgabetexte.HasWrong + " " +
                                Ausgabetexte.ValveGroup + " " + Ausgabetexte.MissingThing_i.Replace("{0}", Ausgabetexte.Display));
                        }
                    }

                }
                else
                { 
                    IList<Data.TapLayout> tapLayouts = DataManager.DataLoaderFactory.Instance.GetDataLoader().GetTapLayoutCtl().GetReservoir().GetSmartProducts(valve.ModuleNr);
                    foreach (Data.TapLayout mixMainTap in tapLayouts)
                    {
                        // Skips its own tap layout by Id. Every other main tap with the same group
                        // adds its own INFO, so two clashing main taps in the module give one
                        // message per clashing partner.
                        if ((mixMainTap.Id != tapLayout.Id) && (mixMainTap.Type == TapLayoutTypeEnum.MIX_MAIN_TAP_INGREDIENT) &&
                            (mixMainTap.MixValveGroupId == tapLayout.MixValveGroupId))
                        {
                            taltanorMessageContainer.Add(MessageType.INFO, smartProduct.GetTechnicalDescription(), " Ventil " + 
                                valve.DisplayMember +
                                Ausgabetexte.Typ + " " + Util.EnumTranslate(valve.Type) + " " + Ausgabetexte.HasWrong + " " +
                                Ausgabetexte.ValveGroup + " " + Ausgabetexte.TapLayoutTypeEnum_MIX_MAIN_TAP_INGREDIENT);
                        }
                    }
                }

            }
            if ((tapLayout != null) && Mux.MuxValve.SupportsDrinkArticleType(valve))
            {
                // Both INVALD and the enum's default value count as no drink article type.
                if ((tapLayout.Type == TapLayoutTypeEnum.INVALD) || (tapLayout.Type == default(TapLayoutTypeEnum)))
                {
                    taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), valve.DisplayMember + " " + Ausgabetexte.HasNone + " " +
                        Ausgabetexte.DrinkArticleType);
                }
            }
            // Open-time limits depend on the type: STOP allows at most 200 ms and POWER_LOCKED at
            // most 550 ms. So an OpenTimeMs of 300 is an error for STOP but passes for
            // POWER_LOCKED.
            if ((valve.Type == ValveTypeEnum.STOP) && (valve.OpenTimeMs > 200))
            {
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), valve.DisplayMember + " " + 
                    Ausgabetexte.PowerOpen + " " + Ausgabetexte.ShouldToBeSmalerAs + " " + 200 + " ms");
            }
            if ((valve.Type == ValveTypeEnum.POWER_LOCKED) && (valve.OpenTimeMs > 550))
            {
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), valve.DisplayMember + " " +
                    Ausgabetexte.PowerOpen + " " + Ausgabetexte.ShouldToBeSmalerAs + " " + 550 + " ms");
            }
            // A pump without a flow counter is only a warning, unlike the STOP case above, which
            // is an error.
            if ((valve.Type == ValveTypeEnum.PUMP) && (tapLayout != null) && (tapLayout.FlowCounter == null))
            {
                taltanorMessageContainer.Add(MessageType.WARNING, smartProduct.GetTechnicalDescription(), Ausgabetexte.MissingThing_i.Replace("{0}", Ausgabetexte.FlowCounter));
            }
            // A flow counter shared by more than one valve is accepted only if every sharing valve
            // is MIX or PUMP. Two MIX valves give INFO, while a MIX and a STOP valve give ERROR.
            if ((tapLayout != null) && (tapLayout.FlowCounter != null) && (GetDataLoader().GetTapLayoutCtl().GetValves(tapLayout.FlowCounter).Count() > 1))
            {
                bool isAdditiveFlowDevice = true;
                foreach (Data.Valve oth in GetDataLoader().GetTapLayoutCtl().GetValves(tapLayout.FlowCounter))
                {
                    if ((oth.Type != ValveTypeEnum.MIX) && (oth.Type != ValveTypeEnum.PUMP))
                    {
                        isAdditiveFlowDevice = false;
                    }
                }
                if (isAdditiveFlowDevice)
                {
                    taltanorMessageContainer.Add(MessageType.INFO, "Der Durchflusszähler ist mehreren Ventilen zugeordnet.");
                }
                else
                {
                    taltanorMessageContainer.Add(MessageType.ERROR, "Der Durchflusszähler darf nur einem Zapfventil oder einer Pumpe mehrfach zugeordnet werden.", "lblFlowCounter");
                }
            }
            if (valve.CanNode != null)
            {
                // The board is looked up from the CAN node. A node without a board adds an ERROR,
                // and all board-specific checks are then skipped.
                Components.CircuitBoard circuitBoard = GetDataLoader().GetCircuitBoardCtl().GetCircuitBoard(valve.CanNode, true);
                if (circuitBoard == null)
                {
                    taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), Ausgabetexte.NoXYZ.Replace("{0}", "CircuitBoard"), "lblCanMember");
                }
                else
                {
                    // SIGNAL and WALLA boards accept only SWITCHING and AUXILIARY_PUMP valves.
                    if ((circuitBoard.CircuitBoardEnum == CircuitBoardEnum.SIGNAL) || (circuitBoard.CircuitBoardEnum == CircuitBoardEnum.WALLA))
                    {
                        if ((valve.Type != ValveTypeEnum.SWITCHING) && (valve.Type != ValveTypeEnum.AUXILIARY_PUMP))
                        {
                            taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), Ausgabetexte.InvalidThing.Replace("{0}", Ausgabetexte.ValveType), "lblValveType");
                        }
                    }
                    // int.MinValue is rejected explicitly, in addition to the board's own number
                    // check.
                    if (!circuitBoard.ValveNumberValid(valve.Number) || (valve.Number == int.MinValue))
                    {
                        taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), Ausgabetexte.NoValidThingForThing.Replace("{0}", Ausgabetexte.Valve).Replace("{1}", Ausgabetexte.CanAddress), "lblCanMember");
                    }
                    // Only for valves whose Id is still int.MinValue. The number is set aside and
                    // Number is set to -1 while the board lists the available numbers, then
                    // restored. If the set-aside number is not in that list, it is reported as
                    // already used.
                    if (valve.Id == int.MinValue)
                    {
                        int number = valve.Number;
                        valve.Number = -1;
                        if(!circuitBoard.GetValveCanNodeNumbersAvailable(valve, null).Contains(number))
                        {
                            taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), number.ToString() + " " + Ausgabetexte.AlreadyUsed, "lblCanMember");
                        }
                        valve.Number = number;
                    }
                    // For example, a board with RetrievalSignalQuantity 4 and a CALL valve
                    // numbered 5 produces a warning that names the 4 supported signals.
                    if ((valve.Type == ValveTypeEnum.CALL) && (valve.Number > circuitBoard.RetrievalSignalQuantity))
                    {
                        taltanorMessageContainer.Add(MessageType.WARNING, smartProduct.GetTechnicalDescription(), Ausgabetexte.NoValidThing.Replace("{0}",
                                Ausgabetexte.RetrievalSignals) + " Die Platine unterstützt " + circuitBoard.RetrievalSignalQuantity.ToString() + " Abrufsignale");
                    }
                }
            }
            // For types other than CODE_CAP and PUMP, a DefaultPowerPercent outside 25 to 50, such
            // as 60, is only INFO. The same field is also passed to ValidateRangeValue further
            // down.
            if ((valve.Type != ValveTypeEnum.CODE_CAP) && (valve.Type != ValveTypeEnum.PUMP))
            {
                if ((valve.DefaultPowerPercent < 25) || (valve.DefaultPowerPercent > 50))
                {
                    taltanorMessageContainer.Add(MessageType.INFO, smartProduct.GetTechnicalDescription(), Ausgabetexte.DefaultPowerPercentRangeWaring.Replace("{0}", valve.DefaultPowerPercent.ToString()));
                }
            }
            if ((valve.Type == ValveTypeEnum.MIX) || (valve.Type == ValveTypeEnum.PUMP))
            {
                // The ratio is checked only when a partner is set and the ratio is not
                // double.MinValue, which this code treats as unset. Valid values lie between 1 and
                // 200 inclusive, so 0.5 or 250 fail.
                if ((valve.MixPartner != null) && (valve.MixRatio != double.MinValue))
                {
                    if ((valve.MixRatio < 1) || (valve.MixRatio > 200))
                    {
                        taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), Ausgabetexte.MixRatio + " " +
                            Ausgabetexte.ZahlZwischen_Und_Eingeben.Replace("{0}", 1.ToString()).Replace("{1}", 200.ToString()), "lblMixRatio");
                    }
                }
            }
            // The limits come from the system parameter range TimeoutSeconds and are also written
            // into the message text.
            Range timeoutRange = SysParams.GetRange<Range>("TimeoutSeconds");
            if (timeoutRange.NotInRange(valve.TimeoutSeconds))
            {
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), Ausgabetexte.Timeout + " " +
                    Ausgabetexte.ZahlZwischen_Und_Eingeben.Replace("{0}", timeoutRange.Min.ToString()).Replace("{1}", timeoutRange.Max.ToString()), "lblTimeoutSeconds");
            }
            // Each call validates one field against the range stored under the given key and adds
            // the resulting messages to the container.
            taltanorMessageContainer.Add(ValidateRangeValue("RefreshIntervalSeconds", valve.RefreshIntervalSeconds));
            taltanorMessageContainer.Add(ValidateRangeValue("PumpMinPowerPercent", valve.PumpMinPowerPercent));
            taltanorMessageContainer.Add(ValidateRangeValue("DefaultPowerPercent", valve.DefaultPowerPercent));
            taltanorMessageContainer.Add(ValidateRangeValue("OpenTimeMs", valve.OpenTimeMs));
            taltanorMessageContainer.Add(ValidateRangeValue("TimeoutSeconds", valve.TimeoutSeconds));
            taltanorMessageContainer.Add(ValidateRangeValue("LeverToKeyNum", valve.LeverToKeyNum));
            // The flow time is converted from milliseconds to the base unit before the check, so
            // the range under this key is expressed in that unit.
            taltanorMessageContainer.Add(ValidateDoubleRangeValue("Valve.FlowTimePerLiterMs", Util.MilliToBaseUnit(valve.FlowTimePerLiterMs)));
            // A null AutomaticReverse means it is not set, and then no range check runs for it.
            if (valve.AutomaticReverse != null)
            {
                RangeValue rangeValue = new RangeValue(SysParams.GetRange<Range>("AutomaticReverse"), valve.AutomaticReverse.Value, -1);
                rangeValue.Validate(taltanorMessageContainer, MessageType.ERROR);
            }
            // Runs after all field checks and compares the valve with its counterparts in coupled
            // modules.
            ValidateDomainDuplicates(valve, taltanorMessageContainer);

            // A saved valve (Id not int.MinValue) with no tap layout gets a warning unless its
            // type needs none. When a tap layout exists, its own validation messages are appended
            // to this container.
            if ((tapLayout == null) && (valve.Id != int.MinValue) && (!Mux.MuxValve.HasNoTapLayout(valve)))
            {
                taltanorMessageContainer.Add(MessageType.WARNING, "Zu dem Ventil wurde kein TapLayout gefunden! Kann das sein? Valve:" + valve.GetTechnicalDescription());
            }
            else if (tapLayout != null)
            {
                taltanorMessageContainer.Messages.AddRange(new TapLayoutValidator().Validate(tapLayout).Messages);
            }
        }

        /// <summary>
        /// Prüft, ob in anderen gekoppelten Modulen gleichartige Ventile (Bus/Nummer) existieren, und meldet,
        /// wenn sich deren Domänenwerte unterscheiden.
        /// </summary>
        /// <param name="valve"></param>
        /// <param name="taltanorMessageContainer"></param>
        private void ValidateDomainDuplicates(Data.Valve valve, TaltanorMessageContainer taltanorMessageContainer)
        {
            // There is nothing to compare without a database key or when the module does not use
            // domains.
            if ((valve.DBKeyIsEmpty()) || (!GetDataLoader().GetDomainManager().UseDomain(valve.ModuleNr)))
            {
                return;
            }
            // Comparisons use the valve as stored in the reservoir under its key, not the instance
            // being validated. Without a stored valve or without its CAN node, there is nothing to
            // match.
            Data.Valve storedValve = GetDataLoader().GetValveCtl().GetReservoir().GetSmartProduct(valve.DBKey, false);
            if (storedValve == null || storedValve.CanNode == null)
            {
                return;
            }
            // Duplicates are the domain valves that have a CAN node and the same BusId and Number
            // as the stored valve.
            List<Data.Valve> duplicates = GetDataLoader().GetDomainManager().GetDomainValves(storedValve.ModuleNr, false)
                .Where(x => x.CanNode != null && x.BusId == storedValve.BusId && x.Number == storedValve.Number).ToList();
            // Before saving, only mix partners are checked and the method returns. In this mode,
            // differences between stored and duplicate values are not reported.
            if (ValidatesBeforeSave)
            {
                ValidateMixPartnerInDuplicateModules(valve, duplicates, taltanorMessageContainer);
                return;
            }
            Data.TapLayout tapLayout = GetDataLoader().GetTapLayoutCtl().GetTapLayout(storedValve);
            foreach (Data.Valve duplicateValve in duplicates)
            {
                // Each differing duplicate adds one ERROR that lists all its field differences,
                // joined by commas.
                List<string> differences = storedValve.GetDomainDuplicateDifferences(duplicateValve);
                if (differences.Count > 0)
                {
                    taltanorMessageContainer.Add(MessageType.ERROR, valve.GetTechnicalDescription(), Ausgabetexte.ValveDomainDuplicateDiffers.Replace("{0}", storedValve.GetBusInfo()).Replace("{1}", duplicateValve.ModuleNr.ToString()).Replace("{2}", string.Join(", ", differences)));
                }
                // The other tap layout is looked up only when the stored valve has one, which
                // keeps tapLayout non-null in the comparison below.
                Data.TapLayout lotherTapLayout = (tapLayout == null) ? null : GetDataLoader().GetTapLayoutCtl().GetTapLayout(duplicateValve);
                if (lotherTapLayout != null)
                {
                    List<string> tapLayoutdifferences = tapLayout.GetDomainDuplicateDifferences(lotherTapLayout);
                    if (tapLayoutdifferences.Count > 0)
                    {
                        taltanorMessageContainer.Add(MessageType.ERROR, valve.GetTechnicalDescription(), Ausgabetexte.BeverageLineDomainDuplicateDiffers.Replace("{0}", storedValve.GetBusInfo()).Replace("{1}", duplicateValve.ModuleNr.ToString()).Replace("{2}", string.Join(", ", tapLayoutdifferences)));
                    }
                }
            }
        }

        /// <summary>
        /// Prüft, dass jedes gefundene Duplikat in jedem zu valve gekoppelten Modul auch einen
        /// passenden MixPartner besitzt, falls valve ein MixPartner gesetzt hat.
        /// </summary>
        /// <param name="valve">Das zu validierende Valve</param>
        /// <param name="duplicates">Die in den gekoppelten Modulen gefundenen Duplikate von valve (nach Bus/Nummer)</param>
        /// <param name="taltanorMessageContainer">Sammelt die erkannten Fehler</param>
        private void ValidateMixPartnerInDuplicateModules(Model.Data.Valve valve, List<Data.Valve> duplicates, TaltanorMessageContainer taltanorMessageContainer)
        {
            // No check is made when the valve has no mix partner or its partner has no CAN node.
            if (valve.MixPartner == null || valve.MixPartner.CanNode == null)
            {
                return;
            }
            foreach (Data.Valve duplicateValve in duplicates)
            {
                // For each duplicate's module, asks the duplicate manager for the counterpart of
                // the valve's mix partner. A missing counterpart adds one ERROR naming the
                // partner's bus info and that module number.
                Data.Valve mixPartnerDuplicate = Domain.DuplicateManager.Instance.GetModuleMixparter(duplicateValve.ModuleNr, valve.MixPartner);
                if (mixPartnerDuplicate == null)
                {
                    taltanorMessageContainer.Add(MessageType.ERROR, valve.GetTechnicalDescription(), Ausgabetexte.MixPartnerMissingInModule.Replace("{0}", valve.MixPartner.GetBusInfo()).Replace("{1}", duplicateValve.ModuleNr.ToString()), "lblMixPartner");
                }
            }
        }
    }
}

/*
 * Validates the scales of a module: name, mode, CAN wiring, door assignment, thresholds, parameter
 * ranges and, for scales on a scale module CAN node, their circuit board. The mode picks the
 * branch. Container scale pool modes check the pool and the smallest key amount in it. Key modes
 * check the scale's key and compare the thresholds with the digits per content unit. Ranges are
 * read from SysParams by name and checked through RangeValue into the shared container.
 * ScaleValidatorGeneralCargo runs the same per-scale checks, but only for general cargo scales.
 */
using ObsaTra.Model.Components;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataCtl;
using ObsaTra.Model.Mux;
using System;
using System.Collections.Generic;

namespace ObsaTra.Model.Validater
{
    internal class ScaleValidator : TaltanorValidator
    {
        internal override TaltanorMessageContainer Validate(short moduleNr)
        {
            var taltanorMessageContainer = new TaltanorMessageContainer(Name);

            foreach (Scale scale in DataManager.DataLoaderFactory.Instance.GetDataLoader().GetScaleCtl().GetReservoir().GetSmartProducts(moduleNr))
            {
                Validate(scale, taltanorMessageContainer);
            }

            return taltanorMessageContainer;
        }

        /// <summary>
        /// A product that is not a Scale gets only the wrong type error. The remaining checks do
        /// not exclude each other, so one scale can collect many messages.
        /// </summary>
        internal override void Validate(SmartProduct smartProduct, TaltanorMessageContainer taltanorMessageContainer)
        {
            Scale cloneDrinkArticle = smartProduct as Scale;

            if (cloneDrinkArticle == null)
            {
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), Ausgabetexte.WrongSmartProductType.Replace("{0}", smartProduct.GetTechnicalDescription()).Replace("{1}","Scale"), "");
                return;
            }

            if (string.IsNullOrEmpty(cloneDrinkArticle.Name))
            {
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), Ausgabetexte.NoName, "");
            }
            // A scale in a pool-based mode that has no container scale pool is reported.
            if (MuxScale.UsesContainerScalePool(cloneDrinkArticle.Mode))
            {
                if (cloneDrinkArticle.ContainerScalePool == null)
                {
                    taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), Ausgabetexte.ScaleModeEnum_OPEN_CARGO + ": " + Ausgabetexte.HasNone + " " + Ausgabetexte.ContainerScalePool, "");
                }                   
            }
            // A mode that uses neither a container scale pool nor a key is reported with the mode
            // text.
            if (!MuxScale.UsesContainerScalePool(cloneDrinkArticle.Mode) && !MuxScale.UsesKey(cloneDrinkArticle.Mode))
            {
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(),Ausgabetexte.Mode, "");
            }
            if (cloneDrinkArticle.CanNode == null)
            {
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), Ausgabetexte.NoCanNodeDefined, "");

            }
            // int.MinValue in Number is treated as no CAN address set.
            if (cloneDrinkArticle.Number == int.MinValue)
            {
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), Ausgabetexte.CanAddress, "");
            }
            if (cloneDrinkArticle.ScaleDoor == null)
            {
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), Ausgabetexte.HasNone + " " + Ausgabetexte.ScaleDoor, "");
            }
            if (MuxScale.UsesContainerScalePool(cloneDrinkArticle.Mode))
            {
                // The pool threshold check runs only when the pool has a billable key.
                if (cloneDrinkArticle.ContainerScalePool != null && cloneDrinkArticle.ContainerScalePool.BillableKey != null)
                {
                    // The starting key is only a placeholder whose Amount of int.MaxValue loses to
                    // any real key. If the pool has no keys it stays in place, and the threshold
                    // test below is skipped.
                    Key smallestKey = new Key(((Scale)cloneDrinkArticle).ModuleNr,0);
                    smallestKey.Amount = int.MaxValue;
                    List<Key> keys = GetDataLoader().GetKeyCtl(null).GetKeys(cloneDrinkArticle.ContainerScalePool);
                    foreach (Key key in keys)
                    {
                        if(key.Amount < smallestKey.Amount)
                        {
                            smallestKey = key;
                        }
                    }
                    // Requires a positive adjusted tara. amountPoolMl multiplies the smallest
                    // amount by the digits per content unit and divides by 1000: amount 500 with
                    // 20 digits gives 10, so a relevance threshold of 6, doubled to 12, exceeds it
                    // and warns. A threshold below the configured minimum also warns.
                    if(cloneDrinkArticle.AdjustedTaraDigits > 0 && smallestKey.Amount != int.MaxValue)
                    {
                        double amountPoolMl = (double)smallestKey.Amount * cloneDrinkArticle.DigitsPerContentUnit / 1000.0;
                        Range RelevanceThresholdDigits = SysParams.GetRange<Range>("RelevanceThresholdDigits");
                        if (cloneDrinkArticle.RelevanceThresholdDigits < RelevanceThresholdDigits.Min 
                            || cloneDrinkArticle.RelevanceThresholdDigits * 2 > amountPoolMl)
                        {
                            // The pool text names the smallest key's Id and Amount, so the message
                            // shows which key set the limit.
                            string pool = "";
                            if (smallestKey.Amount != int.MaxValue)
                                pool = Ausgabetexte.InfoMsgKeyAmountPool.Replace("{0}", smallestKey.Id.ToString()).Replace("{1}", smallestKey.Amount.ToString());
                            taltanorMessageContainer.Add(MessageType.WARNING, smartProduct.GetTechnicalDescription(), pool + " | " + Ausgabetexte.DigitsPerContentMlToLow, "");
                        }
                    }   
                }
            }
            // Key modes need a key for this scale. A missing key is a warning, while a key with no
            // drink article, or one whose Id is int.MinValue, is an error.
            if (MuxScale.UsesKey(cloneDrinkArticle.Mode))
            {
                Key key = GetDataLoader().GetKeyCtl(null).GetKey(cloneDrinkArticle);
                if (key == null)
                {
                    taltanorMessageContainer.Add(MessageType.WARNING, smartProduct.GetTechnicalDescription(), Ausgabetexte.NoKeyForScale.Replace("{0}", cloneDrinkArticle.DisplayMember), "");
                }
                else
                {
                    if (key.DrinkArticle == null || key.DrinkArticle.Id == int.MinValue)
                    {
                        taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), Ausgabetexte.DrinkArticle + " " + Ausgabetexte.NotFound + " " + Ausgabetexte.For + " " + key.Description, "");
                    }
                }
                // Twice each threshold must not exceed the digits per content unit: with 20
                // digits, 10 passes and 11 warns. A relevance threshold below the configured
                // minimum also warns.
                Range RelevanceThresholdDigits = SysParams.GetRange<Range>("RelevanceThresholdDigits");
                if (cloneDrinkArticle.RelevanceThresholdDigits < RelevanceThresholdDigits.Min || cloneDrinkArticle.RelevanceThresholdDigits * 2 > cloneDrinkArticle.DigitsPerContentUnit )
                {
                    taltanorMessageContainer.Add(MessageType.WARNING, smartProduct.GetTechnicalDescription(), Ausgabetexte.DigitsPerContentUnitToLow, "lblRelevanceThresholdDigits");
                }
                if (cloneDrinkArticle.DriftThresholdDigits < RelevanceThresholdDigits.Min || cloneDrinkArticle.DriftThresholdDigits * 2 > cloneDrinkArticle.DigitsPerContentUnit)
                {
                    taltanorMessageContainer.Add(MessageType.WARNING, smartProduct.GetTechnicalDescription(), Ausgabetexte.DriftPerContentUnitToLow, "lblDriftThresholdDigits");
                }
            }
            // Each RangeValue pairs a SysParams range with the scale's value and is validated with
            // MessageType.ERROR. These checks apply in every mode.
            RangeValue capacityRange = new RangeValue(SysParams.GetRange<Range>("RelevanceTimeoutSeconds"), cloneDrinkArticle.RelevanceTimeoutSeconds);
            capacityRange.Validate(taltanorMessageContainer, Ausgabetexte.RelevanceTimeoutSeconds, MessageType.ERROR);
            capacityRange = new RangeValue(SysParams.GetRange<Range>("ValidityThresholdDigits"), cloneDrinkArticle.ValidityThresholdDigits);
            capacityRange.Validate(taltanorMessageContainer, Ausgabetexte.ValidityThresholdDigits, MessageType.ERROR);
            capacityRange = new RangeValue(SysParams.GetRange<Range>("DriftThresholdDigits"), cloneDrinkArticle.DriftThresholdDigits);
            capacityRange.Validate(taltanorMessageContainer, Ausgabetexte.DriftThresholdDigits, MessageType.ERROR);
            capacityRange = new RangeValue(SysParams.GetRange<Range>("DriftLimitMl"), cloneDrinkArticle.DriftLimitMl);
            capacityRange.Validate(taltanorMessageContainer, Ausgabetexte.DriftLimitMl, MessageType.ERROR);
            capacityRange = new RangeValue(SysParams.GetRange<Range>("DigitsPerContentUnit"), cloneDrinkArticle.DigitsPerContentUnit);
            capacityRange.Validate(taltanorMessageContainer, Ausgabetexte.DigitsPerContentUnit, MessageType.ERROR);
            // Capacity is range-checked only for general cargo scales.
            if (cloneDrinkArticle.Mode == ScaleModeEnum.GENERAL_CARGO)
            {
                capacityRange = new RangeValue(SysParams.GetRange<Range>("Capacity"), cloneDrinkArticle.Capacity);
                capacityRange.Validate(taltanorMessageContainer, Ausgabetexte.ScaleCapacity, MessageType.ERROR);
            }
            // The circuit board is fetched and validated only for scale module nodes, and its
            // messages join this scale's container.
            if(cloneDrinkArticle.CanNode != null && cloneDrinkArticle.CanNode.Type == CanNodeTypeEnum.SCALE_MODULE)
            {
                CircuitBoard circuitBoard = DataManager.DataLoaderFactory.Instance.GetDataLoader().GetCircuitBoardCtl().GetCircuitBoard(cloneDrinkArticle.CanNode, true);
                CircuitBoardValidator circuitBoardValidator = new CircuitBoardValidator();
                circuitBoardValidator.Validate(circuitBoard, taltanorMessageContainer);
            }
        }

    }

    /// <summary>
    /// Checks only scales in GENERAL_CARGO mode and inherits the per-scale checks unchanged.
    /// </summary>
    internal class ScaleValidatorGeneralCargo : ScaleValidator
    {
        internal override TaltanorMessageContainer Validate(short moduleNr)
        {
            var taltanorMessageContainer = new TaltanorMessageContainer(Name);

            foreach (Scale scale in DataManager.DataLoaderFactory.Instance.GetDataLoader().GetScaleCtl().GetReservoir().GetSmartProducts(moduleNr))
            {
                if (scale.Mode == ScaleModeEnum.GENERAL_CARGO)
                {
                    Validate(scale, taltanorMessageContainer);
                }
            }

            return taltanorMessageContainer;
        }
    }
}

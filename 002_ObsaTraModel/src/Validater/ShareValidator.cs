/*
 * Checks the share links of CAN sensors, empty indicators and CAN failure inputs that subscribe to
 * data from a source in another module. The module-wide Validate only returns an empty container,
 * so these checks run only when a single product is passed to the per-product Validate. For a
 * subscriber, ValidateSubscription first reports missing address parts and unknown modules or CAN
 * nodes. If the address is complete, the matching controller looks up the share source: not found
 * gives a warning, found but not publishing gives an error, and found and publishing gives at most
 * one warning listing payload differences.
 */
using System;
using System.Collections.Generic;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataCtl;

namespace ObsaTra.Model.Validater
{
    internal class ShareValidator : TaltanorValidator
    {
        internal override TaltanorMessageContainer Validate(short moduleNr)
        {
            return new TaltanorMessageContainer(Name);
        }

        internal override void Validate(SmartProduct smartProduct, TaltanorMessageContainer taltanorMessageContainer)
        {
            // The three branches follow the same steps and differ only in the label text and the
            // controller used for the source lookup.
            if (smartProduct is CanSensor canSensor)
            {
                // A product that does not subscribe has no source to check, so it gets no message
                // at all.
                if (!canSensor.IsSubscriber)
                    return;

                ValidateSubscription(canSensor, taltanorMessageContainer);
                if (HasCompleteSourceAddress(canSensor))
                {
                    var sensorText = Ausgabetexte.Sensor + " " + canSensor.GetAddress();
                    // With no controller loaded, the null-conditional call yields null, which is
                    // reported the same way as a missing source.
                    var shareSource = GetDataLoader().GetCanSensorCtl()?.GetShareSource(canSensor);
                    if (shareSource == null)
                        taltanorMessageContainer.Add(MessageType.WARNING, Ausgabetexte.Share, string.Format(Ausgabetexte.ShareSourceNotFound, sensorText, canSensor.SourceModuleNr));
                    else if (!shareSource.IsPublisher)
                        taltanorMessageContainer.Add(MessageType.ERROR, Ausgabetexte.Share, string.Format(Ausgabetexte.ShareSourceNotPublished, sensorText, canSensor.SourceModuleNr));
                    else
                        AddPayloadDifferences(taltanorMessageContainer, sensorText, canSensor.SourceModuleNr, canSensor.GetPayloadDifferences(shareSource));
                }
            }
            else if (smartProduct is EmptyIndicator emptyIndicator)
            {
                if (!emptyIndicator.IsSubscriber)
                    return;

                ValidateSubscription(emptyIndicator, taltanorMessageContainer);
                if (HasCompleteSourceAddress(emptyIndicator))
                {
                    var indicatorText = Ausgabetexte.EmptyIndicator + " " + emptyIndicator.GetAddress();
                    var shareSource = GetDataLoader().GetEmptyIndicatorCtl()?.GetShareSource(emptyIndicator);
                    if (shareSource == null)
                        taltanorMessageContainer.Add(MessageType.WARNING, Ausgabetexte.Share, string.Format(Ausgabetexte.ShareSourceNotFound, indicatorText, emptyIndicator.SourceModuleNr));
                    else if (!shareSource.IsPublisher)
                        taltanorMessageContainer.Add(MessageType.ERROR, Ausgabetexte.Share, string.Format(Ausgabetexte.ShareSourceNotPublished, indicatorText, emptyIndicator.SourceModuleNr));
                    else
                        AddPayloadDifferences(taltanorMessageContainer, indicatorText, emptyIndicator.SourceModuleNr, emptyIndicator.GetPayloadDifferences(shareSource));
                }
            }
            else if (smartProduct is CanFailureInputs canFailureInputs)
            {
                if (!canFailureInputs.IsSubscriber)
                    return;

                ValidateSubscription(canFailureInputs, taltanorMessageContainer);
                if (HasCompleteSourceAddress(canFailureInputs))
                {
                    var failureInputText = Ausgabetexte.CanFailureInput + " " + canFailureInputs.GetAddress();
                    var shareSource = GetDataLoader().GetCanFailureInputCtl()?.GetShareSource(canFailureInputs);
                    if (shareSource == null)
                        taltanorMessageContainer.Add(MessageType.WARNING, Ausgabetexte.Share, string.Format(Ausgabetexte.ShareSourceNotFound, failureInputText, canFailureInputs.SourceModuleNr));
                    else if (!shareSource.IsPublisher)
                        taltanorMessageContainer.Add(MessageType.ERROR, Ausgabetexte.Share, string.Format(Ausgabetexte.ShareSourceNotPublished, failureInputText, canFailureInputs.SourceModuleNr));
                    else
                        AddPayloadDifferences(taltanorMessageContainer, failureInputText, canFailureInputs.SourceModuleNr, canFailureInputs.GetPayloadDifferences(shareSource));
                }
            }
            else
            {
                // Any other product type is an error. The expected type is named by fixed text
                // rather than by a type name.
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), Ausgabetexte.WrongSmartProductType.Replace("{0}", smartProduct.GetTechnicalDescription()).Replace("{1}", "Element mit Share Eingenschaft"));
            }
        }

        /// <summary>
        /// Adds a single warning whose last placeholder gets the differences joined with comma and
        /// space; for example, Name and Type give "Name, Type". An empty list adds nothing.
        /// </summary>
        private static void AddPayloadDifferences(TaltanorMessageContainer taltanorMessageContainer, string sourceText, short sourceModuleNr, List<string> differences)
        {
            if (differences.Count == 0)
                return;

            taltanorMessageContainer.Add(MessageType.WARNING, Ausgabetexte.Share, string.Format(Ausgabetexte.ShareSourceDiffers, sourceText, sourceModuleNr, string.Join(", ", differences)));
        }

        /// <summary>
        /// A source address counts as complete only when module number, bus id and number are all
        /// set. -1 marks each as unset, and int.MinValue is also treated as an unset number.
        /// </summary>
        private static bool HasCompleteSourceAddress(SmartCanAddress subscriber)
        {
            return subscriber.SourceModuleNr != -1 && subscriber.BusId != -1 && subscriber.Number != -1 && subscriber.Number != int.MinValue;
        }

        /// <summary>
        /// Every missing part gets its own error, so a subscriber with neither module nor bus gets
        /// two errors.
        /// </summary>
        private void ValidateSubscription(SmartCanAddress subscriber, TaltanorMessageContainer taltanorMessageContainer)
        {
            if (subscriber.SourceModuleNr == -1)
                taltanorMessageContainer.Add(MessageType.ERROR, Ausgabetexte.Share, Ausgabetexte.MissingThing_i.Replace("{0}", Ausgabetexte.Share + " " + Ausgabetexte.Modul));

            if (subscriber.BusId == -1)
                taltanorMessageContainer.Add(MessageType.ERROR, Ausgabetexte.Share, Ausgabetexte.MissingThing_i.Replace("{0}", Ausgabetexte.Share + "Bus"));

            if (subscriber.Number == -1 || subscriber.Number == int.MinValue)
                taltanorMessageContainer.Add(MessageType.ERROR, Ausgabetexte.Share, Ausgabetexte.MissingThing_i.Replace("{0}", Ausgabetexte.Share + " " + Ausgabetexte.Number));

            // The existence checks run only with a complete address. A module absent from the
            // configuration is a warning, while a missing CAN node on that module and bus is only
            // an info message.
            if (HasCompleteSourceAddress(subscriber))
            {
                if (GetDataLoader().GetModuleCtl().GetModule(subscriber.SourceModuleNr) == null)
                    taltanorMessageContainer.Add(MessageType.WARNING, Ausgabetexte.Share, "Das Modul " + subscriber.SourceModuleNr.ToString() + " existiert nicht in dieser Konfiguration.");

                if (GetDataLoader().GetCanNodeCtl().GetCanNodeByBus(subscriber.SourceModuleNr, subscriber.BusId) == null)
                    taltanorMessageContainer.Add(MessageType.INFO, Ausgabetexte.Share, "Der CAN-Teilnehmer im Module " + subscriber.SourceModuleNr.ToString() + " mit der Bus " + subscriber.BusId.ToString() + " existiert nicht");
            }
        }
    }
}

/*
 * Checks the amounts in mix sequence steps. The module-level and single-product entry points only
 * add an ERROR_SERIOUS telling the caller to use the list overload. That overload checks each
 * sequence in turn into one container. Every step that is not a pause gets amount checks; steps
 * that are admixture or carry the main product then get a pulsing-amount check, unless their valve
 * is a pump.
 */
using System.Collections.Generic;
using ObsaTra.Model.DataCtl;
using ObsaTra.Model.Data;
using ObsaTra.Model.Mux;
using ObsaTra.DataManager;
namespace ObsaTra.Model.Validater
{
    internal class MixSequenceValidator : TaltanorValidator

    {
        internal override TaltanorMessageContainer Validate(short moduleNr)
        {
            TaltanorMessageContainer container = new TaltanorMessageContainer(Name);
            container.Add(MessageType.ERROR_SERIOUS, "MixSequenceValidator has to use Validate(TaltanorMessageContainer taltanorMessageContainer, List<MixSequence> mixSequences)");
            return container;
        }

        internal override void Validate(SmartProduct smartProduct, TaltanorMessageContainer taltanorMessageContainer)
        {
            taltanorMessageContainer.Add(MessageType.ERROR_SERIOUS, "MixSequenceValidator has tu use Validate(TaltanorMessageContainer taltanorMessageContainer, List<MixSequence> mixSequences)");
        }

        internal void Validate(TaltanorMessageContainer taltanorMessageContainer, List<MixSequence> mixSequences)
        {
            foreach (var mixSequence in mixSequences)
            {

                Validate(taltanorMessageContainer, mixSequence);

            }
        }

        internal void Validate(TaltanorMessageContainer taltanorMessageContainer, MixSequence mixSequence)
        {

            // Only the first failing amount rule is reported, because the rules form an else-if
            // chain. Example: a rinse of 50 ml on a step of 40 ml reports only the rinse-over-step
            // error.
            if (mixSequence.Type != MixSequenceTypeEnum.PAUSE)
            {
                if (mixSequence.RinseAmountMl > mixSequence.StepAmountMl)
                {
                    taltanorMessageContainer.Add(new TaltanorMessage(MessageType.ERROR, mixSequence.GetTechnicalDescription(), mixSequence.TapLayout.DisplayMemberValve + " : Die Nachspülmenge darf nicht größer als die Zapfmenge sein."));
                }
                else if (mixSequence.RinseAmountMl != int.MinValue && mixSequence.RinseAmountMl < 0)
                {
                    // int.MinValue is excluded from the negative-rinse test, so a rinse amount of
                    // int.MinValue falls through to the step test instead.
                    taltanorMessageContainer.Add(new TaltanorMessage(MessageType.ERROR, mixSequence.GetTechnicalDescription(), "Die Nachspülmenge darf nicht kleiner als 0 sein."));
                }
                else if (mixSequence.StepAmountMl <= 0)
                {
                    taltanorMessageContainer.Add(new TaltanorMessage(MessageType.ERROR, mixSequence.GetTechnicalDescription(), "Die Schrittmenge darf nicht kleiner oder gleich 0 sein."));
                }
            }

            if (MuxMixSequence.IsAdmixtureOrWithMainProduct(mixSequence.Type))
            {
                Valve valve = mixSequence.GetValve();

                // Steps on a pump valve skip the pulsing check entirely.
                if (valve != null && valve.Type == ValveTypeEnum.PUMP)
                {
                    // return, if valve pump
                    return;
                }

                if (mixSequence.ValvePulsingAmountMl != 0)
                {
                    // Zero means no pulsing and is accepted. Otherwise 30 to 500 ml inclusive
                    // passes, so 20 or 501 gives an ERROR_SERIOUS and 30 does not.
                    if (mixSequence.ValvePulsingAmountMl < 30 || mixSequence.ValvePulsingAmountMl > 500)
                    {
                        taltanorMessageContainer.Add(MessageType.ERROR_SERIOUS, mixSequence.GetTechnicalDescription(), mixSequence.TapLayout.DisplayMemberValve + " : Die Schrittmenge muss " + (short)0 + " oder im Bereich von " + (short)30 + " - " + (short)500 + " ml liegen");
                    }
                }


            }
        }
    }
}

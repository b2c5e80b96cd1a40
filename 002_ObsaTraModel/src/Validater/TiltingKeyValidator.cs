/*
 * Checks the tilting keys of a module: the key and station references and the deactivation amount.
 * An extra overload also compares that amount with a mix recipe's output.
 */
using System;
using ObsaTra.Model.Data;
using ObsaTra.DataManager;
using ObsaTra.Model.Components;

namespace ObsaTra.Model.Validater
{
    internal class TiltingKeyValidator : TaltanorValidator
    {
        internal override TaltanorMessageContainer Validate(Int16 moduleNr)
        {
            TaltanorMessageContainer taltanorMessageContainer = new TaltanorMessageContainer(Name);

            // Without a tilting key controller the container stays empty.
            if (GetDataLoader().GetTiltingKeyCtl() != null)
            {
                foreach (TiltingKey tiltingKey in GetDataLoader().GetTiltingKeyCtl().GetReservoir().GetSmartProducts(moduleNr))
                    Validate(tiltingKey, taltanorMessageContainer);
            }

            return taltanorMessageContainer;
        }

        internal override void Validate(SmartProduct smartProduct, TaltanorMessageContainer taltanorMessageContainer)
        {
            if (smartProduct is not TiltingKey tiltingKey)
            {
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(),
                    Ausgabetexte.WrongSmartProductType.Replace("{0}", smartProduct.GetTechnicalDescription())
                    .Replace("{1}", nameof(TiltingKey)));
                return;
            }

            if (tiltingKey.Key == null)
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(),
                    Ausgabetexte.MissingThing_i.Replace("{0}", $"{Ausgabetexte.ProductKey} {tiltingKey.GetKeyId()}"));

            if (tiltingKey.TiltingStation == null)
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(),
                    Ausgabetexte.MissingThing_i.Replace("{0}", $"{Ausgabetexte.TiltingStation} {tiltingKey.StationId}"));

            // Int32.MinValue and 0 both mean no deactivation amount, so the range check is skipped
            // for them.
            if (tiltingKey.DeactivationMl != Int32.MinValue && tiltingKey.DeactivationMl != 0)
                taltanorMessageContainer.Add((ValidateRangeValue("TiltingKey.DeactivationMl", tiltingKey.DeactivationMl)));
        }

        /// <summary>
        /// Runs all single-key checks first, then requires the deactivation amount to stay below
        /// the recipe amount, with the message bound to lblDeactivationMl. Example: recipe amount
        /// 400 with deactivation 400 gives an error, 399 passes, and an unset Int32.MinValue always
        /// passes.
        /// </summary>
        internal void Validate(TiltingKey tiltingKey, MixRecipe MixRecipe, TaltanorMessageContainer taltanorMessageContainer)
        {
            Validate(tiltingKey, taltanorMessageContainer);
            if (tiltingKey.DeactivationMl >= MixRecipe.GetAmount())
                taltanorMessageContainer.Add(new TaltanorMessage(MessageType.ERROR, tiltingKey.GetTechnicalDescription(),
                    $"{Ausgabetexte.Deactivation} {Ausgabetexte.HastToBeSmalerAs} {Ausgabetexte.OutputQuantity}", "lblDeactivationMl"));
        }
    }
}

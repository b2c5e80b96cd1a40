/*
 * Validates a module's CAN failure inputs. Subscriber inputs are passed to a new ShareValidator.
 * Other inputs need a CAN node that belongs to a circuit board, and a number. Every input,
 * subscriber or not, then has its text checked for length and presence.
 */
using ObsaTra.DataManager;
using ObsaTra.Model.Data;
namespace ObsaTra.Model.Validater
{
    class CanFailureInputValidator : TaltanorValidator
    {

        internal override TaltanorMessageContainer Validate(Int16 moduleNr)
        {
            var taltanorMessageContainer = new TaltanorMessageContainer(Name);
            var canFailureInputCtl = GetDataLoader().GetCanFailureInputCtl();
            var reservoir = canFailureInputCtl.GetReservoir();
            var canFailureInputs = reservoir.GetSmartProducts(moduleNr);
            foreach (var canFailureInput in canFailureInputs)
            {
                Validate(canFailureInput, taltanorMessageContainer);
            }
            return taltanorMessageContainer;
        }

        internal override void Validate(SmartProduct smartProduct, TaltanorMessageContainer taltanorMessageContainer)
        {
            // A null product is skipped without a message.
            if (smartProduct == null)
            {
                return;
            }
            if (smartProduct is not CanFailureInputs canFailureInput)
            {
                taltanorMessageContainer.Add(
                    MessageType.ERROR,
                    smartProduct.GetTechnicalDescription(),
                    Ausgabetexte.WrongSmartProductType.Replace("{0}", smartProduct.GetTechnicalDescription()).Replace("{1}", "CanTempSensor"),
                    ""
                );
                return;
            }

            // Subscriber inputs skip the node and number checks and get share validation instead.
            if (canFailureInput.IsSubscriber)
            {
                new ShareValidator().Validate(canFailureInput, taltanorMessageContainer);
            }
            else
            {
                if (canFailureInput.CanNode == null)
                {
                    taltanorMessageContainer.Add(MessageType.ERROR,
                                            smartProduct.GetTechnicalDescription(),
                                            Ausgabetexte.MissingThing_i.Replace("{0}", Ausgabetexte.CanNode));
                }
                else if (GetDataLoader().GetCircuitBoardCtl().GetCircuitBoard(canFailureInput.CanNode, true) == null)
                {
                    taltanorMessageContainer.Add(MessageType.ERROR,
                                            smartProduct.GetTechnicalDescription(),
                                            Ausgabetexte.MissingThing_i.Replace("{0}", Ausgabetexte.CanNode));
                }

                // Both Int32.MinValue and 0 count as no number.
                if (canFailureInput.Number == Int32.MinValue || canFailureInput.Number == 0)
                {
                    taltanorMessageContainer.Add(MessageType.ERROR,
                                            smartProduct.GetTechnicalDescription(),
                                            Ausgabetexte.MissingThing_i.Replace("{0}", Ausgabetexte.Number));
                }
            }
            // Text over the configured maximum length is only INFO. The message quotes the full
            // text and the limit.
            if (canFailureInput.Text != null && canFailureInput.Text.Length > DataLoaderFactory.Instance.TaltanorBasicSettings.MaxDescriptionTxtLength)
                taltanorMessageContainer.Add(MessageType.INFO, smartProduct.GetTechnicalDescription(),
                                        Ausgabetexte.MaxCharLength.Replace("{0}", canFailureInput.Text).Replace("{1}", DataLoaderFactory.Instance.TaltanorBasicSettings.MaxDescriptionTxtLength.ToString()));
            // Null or empty text is an error, so a null Text yields this error and never the
            // length message.
            if (string.IsNullOrEmpty(canFailureInput.Text))
            {
                taltanorMessageContainer.Add(MessageType.ERROR,
                    smartProduct.GetTechnicalDescription(),
                    Ausgabetexte.NoXYZ.Replace("{0}", Ausgabetexte.NoDiscription));
            }
        }
    }
}

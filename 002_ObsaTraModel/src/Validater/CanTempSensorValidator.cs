/*
 * Validates the older CanTempSensor products of a module in the same way as the other validators:
 * a module-wide Validate returns an empty container when the sensor controller is null, and a
 * per-product check covers type, CAN node, number and description text. There is no subscriber
 * handling, no limit check and no display check here.
 */
using ObsaTra.DataManager;
using ObsaTra.Model.Data;
using System;

namespace ObsaTra.Model.Validater
{
    [Obsolete("Veraltet: CanTempSensor wird nur bis DB-Version 62.0.0 unterstützt und ist ab 63.0.0 durch CanSensor ersetzt. " +
      "Ab DB 63 liefern GetCanTempSensorCtl() und CrtCanTempSensorFactory() null. " +
      "Für neue Funktionen CanSensor / CanSensorCtl verwenden.")]
    internal class CanTempSensorValidator : TaltanorValidator
    {
        internal override TaltanorMessageContainer Validate(Int16 moduleNr)
        {
            TaltanorMessageContainer TaltanorMessageContainer = new TaltanorMessageContainer(Name);

            if (GetDataLoader().GetCanTempSensorCtl() == null)
                return TaltanorMessageContainer;

            foreach (CanTempSensor CanTempSensor in GetDataLoader().GetCanTempSensorCtl().GetReservoir().GetSmartProducts(moduleNr))
            {
                Validate(CanTempSensor, TaltanorMessageContainer);
            }

            return TaltanorMessageContainer;
        }

        internal override void Validate(SmartProduct smartProduct, TaltanorMessageContainer taltanorMessageContainer)
        {
            if (smartProduct == null)
                return;

            CanTempSensor cs = smartProduct as CanTempSensor;

            if (cs == null)
            {
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), Ausgabetexte.WrongSmartProductType.Replace("{0}", smartProduct.GetTechnicalDescription()).Replace("{1}", "CanTempSensor"));
                return;
            }

            // A missing CanNode and a CanNode without a circuit board both produce the same
            // missing-node error.
            if (cs.CanNode == null)
            {
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), Ausgabetexte.MissingThing_i.Replace("{0}", Ausgabetexte.CanNode));
            }
            else
            {
                if (GetDataLoader().GetCircuitBoardCtl().GetCircuitBoard(cs.CanNode, true) == null)
                {
                    taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), Ausgabetexte.MissingThing_i.Replace("{0}", Ausgabetexte.CanNode));
                }
            }

            // 0 and Int32.MinValue both count as an absent number, and this check still runs when
            // the CAN node check has already failed.
            if (cs.Number == Int32.MinValue || cs.Number == 0)
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), Ausgabetexte.MissingThing_i.Replace("{0}", Ausgabetexte.Number));


            // The length limit is read from the shared basic settings on each call, and text that
            // is too long adds only an INFO.
            if (cs.Text != null && cs.Text.Length > DataLoaderFactory.Instance.TaltanorBasicSettings.MaxDescriptionTxtLength)
                taltanorMessageContainer.Add(MessageType.INFO, smartProduct.GetTechnicalDescription(), Ausgabetexte.MaxCharLength.Replace("{0}", cs.Text).Replace("{1}", DataLoaderFactory.Instance.TaltanorBasicSettings.MaxDescriptionTxtLength.ToString()));

            // Unlike CanSensor, null or empty text here gives only an INFO and no ERROR.
            if (string.IsNullOrEmpty(cs.Text))
                taltanorMessageContainer.Add(MessageType.INFO, smartProduct.GetTechnicalDescription(), Ausgabetexte.NoXYZ.Replace("{0}", Ausgabetexte.NoDiscription));
        }
    }
}

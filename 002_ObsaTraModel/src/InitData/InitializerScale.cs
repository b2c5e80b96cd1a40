using ObsaTra.Model.Data;
using ObsaTra.Model.Components;
using ObsaTra.DataManager;

namespace ObsaTra.Model.InitData
{
    /// <summary>
    /// Liefert für gefordertes Produkt einen initialisierten Wert: Wird für den neu gebildeten Stamm angewendet.
    /// </summary>
    internal class InitializerScale : RememberingInitializer
    {
        internal override Type TargetType => typeof(Scale);

        private CircuitBoardCtl circuitBoardCtl => DataLoaderFactory.Instance.GetDataLoader().GetCircuitBoardCtl();


        /// <inheritdoc/>
        internal override void FirstInit(SmartProduct smartProduct)
        {
            Scale firstScale = smartProduct as Scale;
            firstScale.Name = "New";
            // Int32.MinValue serves as the marker for a value that has not been adjusted yet.
            firstScale.AdjustedTaraDigits = Int32.MinValue;
            firstScale.AdjustedContentUnits = Int32.MinValue;
            firstScale.AdjustedGrossDigits = Int32.MinValue;
            firstScale.DigitsPerContentUnit = 5000;
            firstScale.Active = 1;
            firstScale.Capacity = 100;
            firstScale.RelevanceTimeoutSeconds = 15;
            firstScale.RelevanceThresholdDigits = 50;
            firstScale.DriftThresholdDigits = 30;
            firstScale.ValidityThresholdDigits = 10;
            firstScale.DriftLimitMl = 20;
        }

        /// <inheritdoc/>
        internal override void NextInit(SmartProduct smartProduct, SmartProduct initData)
        {
            Scale scale = smartProduct as Scale;
            Scale initScale = initData as Scale;
            // The true flag is passed through unchanged; its meaning belongs to Scale.Update.
            scale.Update(initScale, true);
        }


        /// <inheritdoc/>
        internal override void InitUpdate(SmartProduct oldInit, SmartProduct newInit)
        {
            Scale oldScale = oldInit as Scale;
            Scale newScale = newInit as Scale;
            oldScale.Update(newScale, true);
        }


        /// <summary>
        /// Ermittelt die nächste freie CAN-Bus Adresse und die nächste freie Gehäuse-Nr im Modul.
        /// </summary>
        internal void ForecastNextCanNode(Scale scale)
        {
            // An existing CAN node means the scale stays on that board and only advances its
            // number.
            CircuitBoard circuitBoard = circuitBoardCtl.GetCircuitBoard(scale.CanNode, false);

            if (circuitBoard == null)
            {
                // Nimm die erste Buchse im Modul
                circuitBoard = circuitBoardCtl.GetFirstScaleCircuitBoard(scale.ModuleNr);
                if (circuitBoard == null)
                {
                    return; // es wurde keine verfügbare Buchse gefunden
                }

                // Den Wert für die erste Buchse
                scale.SetCanNode(circuitBoard.CanNode);
                // A fresh board starts at number 1, or the next free number above it.
                scale.Number = this.GetNumberAvailable(circuitBoard.GetScaleNumbersAvailable(scale), 1);
                return; // mit erster Buchse wird fortgesetzt
            }
            else
            {
                // Suche eine der nächsten Nummern, bleibe auf der gefundenen Buchse
                scale.Number = this.GetNumberAvailable(circuitBoard.GetScaleNumbersAvailable(scale), scale.Number + 1);
                // GetNumberAvailable returns 0 only when the board has no free number left.
                if (scale.Number == 0)
                {
                    // nimm die nächste Buchse im Modul
                    circuitBoard = circuitBoardCtl.GetFirstScaleCircuitBoard(scale.ModuleNr);
                    scale.SetCanNode(circuitBoard?.CanNode);
                    if (circuitBoard == null)
                    {
                        return; // es wurde keine verfügbare Buchse gefunden
                    }
                    scale.Number = this.GetNumberAvailable(circuitBoard.GetScaleNumbersAvailable(scale), 1);
                    return; // Umschreibung des CanNode, ist an dieser Stelle nicht erforderlich
                }

                // dann erreichen wir hier (gleichbleibende Buchse)
            }

        }

        /// <inheritdoc/>
        internal override SmartProduct Clone(SmartProduct smartProduct)
        {
            return Scale.Clone(smartProduct as Scale);
        }
    }

}

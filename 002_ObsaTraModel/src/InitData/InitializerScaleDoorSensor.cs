using ObsaTra.Model.Components;
using ObsaTra.Model.Data;
using ObsaTra.DataManager;

namespace ObsaTra.Model.InitData
{
    /// <summary>
    /// Liefert für gefordertes Produkt einen initialisierten Wert: Wird für den neu gebildeten Stamm angewendet.
    /// </summary>
    internal class InitializerScaleDoorSensor : RememberingInitializer
    {
        internal override Type TargetType => typeof(ScaleDoorSensor);

        private CircuitBoardCtl circuitBoardCtl => DataLoaderFactory.Instance.GetDataLoader().GetCircuitBoardCtl();


        /// <inheritdoc/>
        internal override void FirstInit(SmartProduct smartProduct)
        {
            ScaleDoorSensor scaleDoorSensor = smartProduct as ScaleDoorSensor;

            // The name stays null until it is set by the user or by a template.
            scaleDoorSensor.Name = null;
        }


        internal override void NextInit(SmartProduct smartProduct, SmartProduct initData)
        {
            ScaleDoorSensor canSensor = smartProduct as ScaleDoorSensor;
            ScaleDoorSensor initCanSensor = initData as ScaleDoorSensor;
            canSensor.Update(initCanSensor, true);
        }

        internal override void InitUpdate(SmartProduct oldInit, SmartProduct newInit)
        {
            ScaleDoorSensor oldScaleDoorSensor = oldInit as ScaleDoorSensor;
            ScaleDoorSensor newScaleDoorSensor = newInit as ScaleDoorSensor;
            oldScaleDoorSensor.Update(newScaleDoorSensor, true);
        }


        /// <summary>
        /// Ermittelt die nächste freie CAN-Bus Adresse und die nächste freie Nr im Modul.
        /// </summary>
        internal void ForecastNextCanNode(ScaleDoorSensor scaleDoorSensor)
        {
            CircuitBoard circuitBoard = circuitBoardCtl.GetCircuitBoard(scaleDoorSensor.CanNode, false);

            if (circuitBoard == null)
            {
                // Nimm die erste Platine im Modul
                circuitBoard = circuitBoardCtl.GetFirstScaleCircuitBoard(scaleDoorSensor.ModuleNr);
                if (circuitBoard == null)
                {
                    return; // es wurde keine verfügbare Platine gefunden
                }

                // Den Wert für die erste Platine
                scaleDoorSensor.SetCanNode(circuitBoard.CanNode);
                // Numbering on a fresh board starts at 1.
                scaleDoorSensor.Number = this.GetNumberAvailable(circuitBoard.GetScaleDoorSensorCanNodeNumbersAvailable(scaleDoorSensor), 1);
                return; // mit erster Buchse wird fortgesetzt
            }
            else
            {
                // Suche eine der nächsten Nummern, bleibe auf der gefundenen Buchse
                scaleDoorSensor.Number = this.GetNumberAvailable(circuitBoard.GetScaleDoorSensorCanNodeNumbersAvailable(scaleDoorSensor), scaleDoorSensor.Number + 1);
                // 0 means no free number remains on the current board.
                if (scaleDoorSensor.Number == 0)
                {
                    // nimm die nächste Platine im Modul
                    circuitBoard = circuitBoardCtl.GetFirstScaleCircuitBoard(scaleDoorSensor.ModuleNr);
                    scaleDoorSensor.SetCanNode(circuitBoard?.CanNode);
                    if (circuitBoard == null)
                    {
                        return; // es wurde keine verfügbare Platine gefunden
                    }
                    // circuitBoard is non-null here after the check above.
                    scaleDoorSensor.Number = this.GetNumberAvailable(circuitBoard.GetScaleDoorSensorCanNodeNumbersAvailable(scaleDoorSensor), 1);
                    return; // Umschreibung des CanNode, ist an dieser Stelle nicht erforderlich
                }

                // dann erreichen wir hier (gleichbleibende Buchse)
            }
        }

        /// <inheritdoc/>
        internal override SmartProduct Clone(SmartProduct smartProduct)
        {
            return ScaleDoorSensor.Clone(smartProduct as ScaleDoorSensor);
        }
    }
}

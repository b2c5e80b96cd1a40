/*
 * Sets up CanTempSensor items through the RememberingInitializer hooks and predicts the next free
 * CAN node and sensor number. The obsolete-member warning is turned off for the whole file and
 * turned back on at its end. The sensor text comes from the CAN node's description when the node
 * is a barrel switcher, and from a default text otherwise. ForecastNextCanNode uses the
 * circuit-board controller to move a sensor to the next free number, or on to another board when
 * its current board has none left.
 */
#pragma warning disable CS0618
using System;
using ObsaTra.Model.Data;
using ObsaTra.Model.Components;
using ObsaTra.DataManager;

namespace ObsaTra.Model.InitData
{
    [Obsolete("Veraltet: CanTempSensor wird nur bis DB-Version 62.0.0 unterstützt und ist ab 63.0.0 durch CanSensor ersetzt. Ab DB 63 liefern GetCanTempSensorCtl() und CrtCanTempSensorFactory() null. Für neue Funktionen CanSensor / CanSensorCtl verwenden.")]
    internal class InitializerTempSensor : RememberingInitializer
    {
        internal override Type TargetType { get { return typeof(CanTempSensor); } }

        /// <summary>
        /// The controller is fetched from the data loader singleton on every access. Nothing is
        /// cached in this class.
        /// </summary>
        private CircuitBoardCtl circuitBoardCtl
        {
            get { return DataLoaderFactory.Instance.GetDataLoader().GetCircuitBoardCtl(); }
        }

        internal override void FirstInit(SmartProduct smartProduct)
        {
            CanTempSensor canTempSensor = smartProduct as CanTempSensor;

            // The null check comes before the Type test, so a sensor without a CAN node gets the
            // default text.
            if (canTempSensor.CanNode != null && canTempSensor.CanNode.Type == CanNodeTypeEnum.BARREL_SWITCHER)
            {
                canTempSensor.Text = canTempSensor.CanNode.Description;
            }
            else
            {
                canTempSensor.Text = Ausgabetexte.TempSenDefaultTxt;
            }
            canTempSensor.DisplayIds = "-1";
            // New sensors repeat every 300 seconds with a factor of 1.0.
            canTempSensor.RepeatIntervalSeconds = 300;
            canTempSensor.Factor = 1.0;
        }

        internal override void NextInit(SmartProduct smartProduct, SmartProduct initData)
        {
            CanTempSensor canTempSensor = smartProduct as CanTempSensor;
            CanTempSensor canTempSensorInit = initData as CanTempSensor;

            // Update is called with true. When Id still holds int.MinValue, the text is then
            // worked out again from the sensor's own node, so a new sensor does not keep the
            // earlier sensor's text.
            canTempSensor.Update(canTempSensorInit, true);

            if (canTempSensor.Id == int.MinValue)
            {
                if (canTempSensor.CanNode != null && canTempSensor.CanNode.Type == CanNodeTypeEnum.BARREL_SWITCHER)
                {
                    canTempSensor.Text = canTempSensor.CanNode.Description;
                }
                else
                {
                    canTempSensor.Text = Ausgabetexte.TempSenDefaultTxt;
                }
            }
        }

        internal override void InitUpdate(SmartProduct oldInit, SmartProduct newInit)
        {
            CanTempSensor canTempSensor = oldInit as CanTempSensor;
            CanTempSensor canTempSensorInit = newInit as CanTempSensor;

            canTempSensor.Update(canTempSensorInit, true);
        }

        /// <summary>
        /// A return value of 0 from GetNumberAvailable is treated as "no free number". For example,
        /// a sensor at number 3 is moved to the next free number from 4 upward on the same board,
        /// or else to the first available board starting from 1.
        /// </summary>
        internal void ForecastNextCanNode(CanTempSensor canTempSensor)
        {
            CircuitBoard circuitBoardNew = circuitBoardCtl.GetCircuitBoard(canTempSensor.CanNode, false);
            // When the sensor's node has no board, the search goes straight to the first available
            // board for the module. If there is none, the sensor is left unchanged.
            if (circuitBoardNew == null) // Keine weiteren CAN-Temperatursensoren
            {
                circuitBoardNew = circuitBoardCtl.GetFirstAvailableCanTempSensorCircuitBoard(canTempSensor.ModuleNr);
                if (circuitBoardNew == null)
                {
                    return;
                }
                canTempSensor.SetCanNode(circuitBoardNew.CanNode);
                canTempSensor.Number = GetNumberAvailable(circuitBoardNew.GetCanTempSensorAvailable(canTempSensor), 1);
                return;
            }
            canTempSensor.Number = GetNumberAvailable(circuitBoardNew.GetCanTempSensorAvailable(canTempSensor), canTempSensor.Number + 1);
            // The current board has run out of numbers. If no other board is available, the CAN
            // node is set to null and Number stays 0.
            if (canTempSensor.Number == 0)
            {
                circuitBoardNew = circuitBoardCtl.GetFirstAvailableCanTempSensorCircuitBoard(canTempSensor.ModuleNr);
                canTempSensor.SetCanNode(circuitBoardNew == null ? null : circuitBoardNew.CanNode);
                if (circuitBoardNew != null)
                {
                    canTempSensor.Number = GetNumberAvailable(circuitBoardNew.GetCanTempSensorAvailable(canTempSensor), 1);
                }
            }
        }

        internal override SmartProduct Clone(SmartProduct smartProduct)
        {
            return CanTempSensor.Clone(smartProduct as CanTempSensor);
        }
    }
}
#pragma warning restore CS0618

/*
 * Sets up pressure controllers. The first controller in a module gets fixed defaults from
 * ForecastSettings. Its two saturation pressures come from a table of CO2 content, temperature and
 * pressure. Later controllers copy a remembered template through NextInit, and InitUpdate carries
 * a changed template over. Build creates the table on first use and stores it in a field.
 * GetPressureBar and TryGetCo2FromPressure both read that one table.
 */
using ObsaTra.Model.Data;

namespace ObsaTra.Model.InitData
{
    /// <summary>
    /// Liefert für gefordertes Produkt einen initialisierten Wert: Wird für den neu gebildeten Stamm angewendet.
    /// </summary>
    internal class InitPressureController : RememberingInitializer
    {
        internal override Type TargetType => typeof(PressureController);

        /// <inheritdoc/>
        internal override void FirstInit(SmartProduct smartProduct)
        {
            // The `as` cast gives null for any other product type, so the next call would then
            // throw a NullReferenceException.
            PressureController clonePressureController = smartProduct as PressureController;

            // FirstInit has no template to copy from, so every value comes from the constants and
            // the table lookup in ForecastSettings.
            ForecastSettings(clonePressureController);
        }

        /// <inheritdoc/>
        internal override void NextInit(SmartProduct smartProduct, SmartProduct initData)
        {
            PressureController pressureController = smartProduct as PressureController;
            PressureController initPressureController = initData as PressureController;
            // Update copies the template's values first. The clearing below then overrides part of
            // them, so the new controller starts with no description and no sensor or
            // empty-indicator references from the template.
            pressureController.Update(initPressureController);

            // einige Daten bleiben bestehen
            pressureController.Description = string.Empty;
            pressureController.PressureSensor = null;
            pressureController.TemperatureSensor = null;
            pressureController.EmptyIndicatorKeg = null;
            pressureController.EmptyIndicatorTap = null;
        }

        /// <summary>
        /// Sets fixed thresholds in mbar and ml, plus a drink temperature of 10 °C. Then it
        /// replaces both saturation pressures with values read from the table for one CO2 row.
        /// </summary>
        private void ForecastSettings(PressureController clonePressureController)
        {
            clonePressureController.SaturationPress1Degrees = 2;
            clonePressureController.SaturationPress1Mbar = -100;
            clonePressureController.SaturationPress2Degrees = 20;
            clonePressureController.SaturationPress2Mbar = -100;

            clonePressureController.OverPressStandbyMbar = 200;
            clonePressureController.OverPressIdleMbar = 300;
            clonePressureController.OverPressLowMbar = 400;
            clonePressureController.OverPressHighMbar = 500;
            clonePressureController.StartFlowMl = 200;
            clonePressureController.HighFlowMl = 2500;
            clonePressureController.RunTimePressIncrMbar = 8;
            clonePressureController.RunTimePressMaxMbar = 1000;

            clonePressureController.DrinkTemperatureDegrees = 10;

            // Index 2 of GetCo2Values is 6.2 g/l, which is a key in the table. If that list's
            // order or contents change, this may pick a different row or one that isn't in the
            // table.
            double co2gl = GetCo2Values()[2];

            // At 2 °C the 6.2 g/l row gives 1.11 bar, so this stores 1110 mbar. An unknown CO2
            // value or temperature makes GetPressureBar return 0, which stores 0 mbar.
            clonePressureController.SaturationPress1Mbar = Convert.ToInt32(GetPressureBar(2, co2gl) * 1000);
            // 20 °C at 6.2 g/l is 2.79 bar, giving 2790 mbar.
            clonePressureController.SaturationPress2Mbar = Convert.ToInt32(GetPressureBar(20, co2gl) * 1000);
        }

        /// <inheritdoc/>
        internal override void InitUpdate(SmartProduct oldInit, SmartProduct newInit)
        {
            PressureController oldControllerInit = oldInit as PressureController;
            PressureController newControllerInit = newInit as PressureController;
            // The old template object takes on the new template's values in place, so anyone
            // holding a reference to it sees the change.
            oldControllerInit.Update(newControllerInit);
        }

        /// <inheritdoc/>
        internal override SmartProduct Clone(SmartProduct smartProduct)
        {
            return PressureController.Clone(smartProduct as PressureController);
        }

        /// <summary>
        /// Each value here is also a key in Build. GetPressureBar only finds a row by exact double
        /// equality, so a value missing from Build gives a pressure of 0.
        /// </summary>
        internal List<double> GetCo2Values()
        {
            return new List<double>()
            {
                5.0,
                5.2,
                6.2,
                5.6,
                6.0,
                5.5,
                4.0,
                7.5
            };
        }

        /// <summary>
        /// Tabelle: Kohlensäure x (g/l), Temp (°C), Absoluter Druck (bar)
        /// Referenzkarbonisierung: 5g/l
        /// </summary>
        private Dictionary<double, List<KeyValuePair<int, double>>> table;

        /// <summary>
        /// Builds eight rows keyed by CO2 in g/l. Each row holds 35 pressures in bar, for 1 °C to
        /// 35 °C.
        /// </summary>
        private Dictionary<double, List<KeyValuePair<int, double>>> Build()
        {
            List<KeyValuePair<int, double>> MakeList(double[] values)
            {
                List<KeyValuePair<int, double>> l = new List<KeyValuePair<int, double>>(values.Length);

                for (int k = 0; k < values.Length; k++)
                {
                    // The key is k + 1, so values[0] belongs to 1 °C and values[34] to 35 °C. This
                    // is why GetPressureBar reads index temperatureC - 1.
                    l.Add(new KeyValuePair<int, double>(k + 1, values[k]));
                }

                return l;
            }


            // 5g/l --> Temp (°C), Absoluter Druck (bar)
            Dictionary<double, List<KeyValuePair<int, double>>> result = new Dictionary<double, List<KeyValuePair<int, double>>>();

            result.Add(5.0, MakeList
            (new double[] {
                0.65, 0.71, 0.76, 0.83, 0.89, 0.95, 1.02, 1.09, 1.16, 1.23, 1.3,
                1.38, 1.46, 1.54, 1.62, 1.7, 1.79, 1.88, 1.96, 2.05, 2.15, 2.25,
                2.34, 2.44, 2.55, 2.65, 2.76, 2.87, 2.99, 3.1, 3.22, 3.34, 3.46,
                3.59, 3.72 }));

            result.Add(5.2, MakeList
            (new double[] {
                0.71, 0.77, 0.84, 0.9, 0.96, 1.03, 1.1, 1.17, 1.25, 1.32, 1.4,
                1.48, 1.56, 1.64, 1.72, 1.81, 1.9, 1.99, 2.08, 2.18, 2.27, 2.38,
                2.48, 2.58, 2.69, 2.8, 2.91, 3.03, 3.14, 3.27, 3.39, 3.51, 3.64,
                3.77, 3.91 }));

            result.Add(6.2, MakeList
            (new double[] {
                1.04, 1.11, 1.19, 1.26, 1.34, 1.42, 1.51, 1.59, 1.68, 1.77, 1.86,
                1.95, 2.05, 2.15, 2.25, 2.35, 2.46, 2.57, 2.67, 2.79, 2.9, 3.02,
                3.15, 3.27, 3.4, 3.53, 3.66, 3.8, 3.94, 4.09, 4.23, 4.38, 4.53,
                4.69, 4.85 }));

            result.Add(5.6, MakeList
            (new double[] {
                0.89, 0.96, 1.02, 1.09, 1.16, 1.24, 1.31, 1.39, 1.47, 1.55, 1.63,
                1.71, 1.8, 1.89, 1.98, 2.07, 2.17, 2.27, 2.37, 2.47, 2.58, 2.68,
                2.8, 2.91, 3.02, 3.14, 3.26, 3.39, 3.51, 3.64, 3.78, 3.91, 4.05,
                4.19, 4.33 }));

            result.Add(6.0, MakeList
            (new double[] {
                1.02, 1.09, 1.17, 1.24, 1.31, 1.39, 1.47, 1.55, 1.64, 1.72, 1.81,
                1.9, 2.0, 2.09, 2.19, 2.29, 2.39, 2.5, 2.61, 2.72, 2.83, 2.94,
                3.06, 3.18, 3.31, 3.43, 3.56, 3.7, 3.83, 3.97, 4.11, 4.26, 4.41,
                4.56, 4.71 }));

            result.Add(5.5, MakeList
            (new double[] {
                0.81, 0.87, 0.94, 1.01, 1.08, 1.15, 1.22, 1.3, 1.37, 1.45, 1.53,
                1.62, 1.7, 1.79, 1.88, 1.97, 2.06, 2.16, 2.26, 2.36, 2.46, 2.57,
                2.68, 2.79, 2.9, 3.02, 3.14, 3.26, 3.38, 3.51, 3.64, 3.77, 3.91,
                4.05, 4.19 }));

            result.Add(4.0, MakeList
            (new double[] {
                0.32, 0.36, 0.41, 0.46, 0.51, 0.56, 0.61, 0.67, 0.73, 0.78, 0.84,
                0.9, 0.96, 1.03, 1.09, 1.16, 1.23, 1.3, 1.37, 1.44, 1.5, 1.6,
                1.68, 1.76, 1.84, 1.92, 2.01, 2.1, 2.19, 2.28, 2.38, 2.47, 2.57,
                2.67, 2.77 }));

            result.Add(7.5, MakeList
            (new double[] {
                1.47, 1.56, 1.64, 1.74, 1.83, 1.93, 2.03, 2.13, 2.24, 2.34, 2.45,
                2.57, 2.68, 2.8, 2.92, 3.05, 3.18, 3.31, 3.34, 3.58, 3.72, 3.87,
                4.02, 4.17, 4.32, 4.48, 4.64, 4.81, 4.98, 5.15, 5.33, 5.51, 5.69,
                5.88, 6.08 }));


            return result;
        }


        /// <summary>
        /// Liefert den benötigten Druck in bar für die gewählte Kohlensäure und gewählte Temperatur.
        /// </summary>
        /// <param name="temperatureC">1 .. 35</param>
        /// <param name="co2gl">z.B. 5g/l, 6g/l</param>
        /// <returns>Druck in bar</returns>
        internal double GetPressureBar(int temperatureC, double co2gl)
        {
            // The table is built once, on the first call to this method or to
            // TryGetCo2FromPressure, and then kept for later calls.
            if (table == null)
            {
                table = Build();
            }

            // The key must match exactly. For example, 6.1 is not a row and returns 0 rather than
            // a value between the 6.0 and 6.2 rows.
            if (!table.TryGetValue(co2gl, out List<KeyValuePair<int, double>> list))
            {
                return 0;
            }

            // Each row has 35 entries, so any temperature below 1 or above 35 returns 0. It does
            // not clamp to the nearest entry.
            if (temperatureC < 1 || temperatureC > list.Count)
            {
                return 0;
            }

            // Example: temperatureC 20 with co2gl 5.0 reads index 19 of the 5.0 row, giving 2.05
            // bar.
            return list[temperatureC - 1].Value;
        }

        /// <summary>
        /// Reverse lookup that searches every row for an entry at exactly this temperature and
        /// exactly this pressure. Pressures that are not in the table, such as computed or rounded
        /// values, never match.
        /// </summary>
        internal bool TryGetCo2FromPressure(int temperatureC, double pressureBar, out double co2gl)
        {
            if (table == null)
            {
                table = Build();
            }

            // On failure, co2gl stays at 1 and the method returns false. Callers must check the
            // return value before they use co2gl.
            co2gl = 1;

            foreach (var pair in table)
            {
                foreach (KeyValuePair<int, double> k in pair.Value)
                {
                    // The method returns the first match in the dictionary's enumeration order. If
                    // two rows held the same pressure at one temperature, only the one found first
                    // would be reported.
                    if (k.Key == temperatureC && k.Value == pressureBar)
                    {
                        co2gl = pair.Key;
                        return true;
                    }
                }
            }

            return false;
        }
    }
}

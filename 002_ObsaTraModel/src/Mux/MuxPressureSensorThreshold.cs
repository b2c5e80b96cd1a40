/*
 * Converts pressure-sensor thresholds between bar and sensor digits; a value of 0 or below on
 * either scale means via poti. A missing sensor or a via-poti value returns 0 in both directions,
 * so the sensor's own conversion runs only for positive input.
 */
using ObsaTra.Model.Data;

namespace ObsaTra.Model.Mux
{
    static class MuxPressureSensorThreshold
    {
        internal const int ViaPotiDigits = 0;

        internal static bool IsViaPoti(int thresholdDigits)
        {
            return thresholdDigits <= ViaPotiDigits;
        }

        internal static bool IsViaPoti(double bar)
        {
            return bar <= ViaPotiDigits;
        }

        internal static int BarToDigits(CanSensor pressureSensor, double bar)
        {
            if (pressureSensor == null || IsViaPoti(bar))
            {
                return ViaPotiDigits;
            }
            return pressureSensor.BarToDigits(bar);
        }

        internal static double DigitsToBar(CanSensor pressureSensor, int thresholdDigits)
        {
            if (pressureSensor == null || IsViaPoti(thresholdDigits))
            {
                // The int constant is returned as 0.0, so -5 digits reads back as 0 bar and not as
                // a negative pressure.
                return ViaPotiDigits;
            }
            return pressureSensor.DigitsToBar(thresholdDigits);
        }
    }
}

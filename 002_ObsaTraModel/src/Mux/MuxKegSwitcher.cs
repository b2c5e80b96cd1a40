using System.Collections.Generic;

namespace ObsaTra.Model.Mux
{
    /// <summary>
    /// Pure prerequisite logic behind the keg-switcher wizard.
    /// A keg switcher needs several parameters (KEG_SWITCHER record, DIP 1, pressure
    /// sensor and the last-barrel-failure sensor input).
    /// </summary>
    internal static class MuxKegSwitcher
    {
        /// <summary>Sensor type expected at the sensor number given on the first wizard step.</summary>
        internal static SensorTypeEnum? GetPressureSensorType(KegSwitcherTypeChoice choice)
        {
            // None asks for no sensor, so callers must handle null.
            switch (choice)
            {
                case KegSwitcherTypeChoice.None:
                    return null;
                case KegSwitcherTypeChoice.GasSwitcher:
                    return SensorTypeEnum.PRESSURE_HU_505_12;
                case KegSwitcherTypeChoice.TankSwitcher:
                    return SensorTypeEnum.PRESSURE_HYGIENE;
                default:
                    throw new System.NotSupportedException(choice.ToString());
            }
        }

        /// <summary>
        /// Collects all missing prerequisites, not just the first one.
        /// </summary>
        internal static List<KegSwitcherSetupIssue> GetSetupIssues(
            bool hasKegSwitcherRecord,
            bool sw2Dip1On,
            bool hasPressureSensorOnRequiredNumber,
            bool hasPressureSensorOnOtherNumber,
            bool hasLastBarrelFailureInput)
        {
            // Every check runs independently so the wizard can list all problems at once; an empty
            // list means setup is complete.
            List<KegSwitcherSetupIssue> issues = new List<KegSwitcherSetupIssue>();

            if (!hasKegSwitcherRecord)
            {
                issues.Add(KegSwitcherSetupIssue.RecordMissing);
            }

            if (!sw2Dip1On)
            {
                issues.Add(KegSwitcherSetupIssue.Sw2Dip1Off);
            }

            // A sensor on a different number is reported as misplaced instead of missing, and only
            // one of the two issues is ever added.
            if (!hasPressureSensorOnRequiredNumber)
            {
                issues.Add(hasPressureSensorOnOtherNumber
                    ? KegSwitcherSetupIssue.PressureSensorWrongNumber
                    : KegSwitcherSetupIssue.PressureSensorMissing);
            }

            if (!hasLastBarrelFailureInput)
            {
                issues.Add(KegSwitcherSetupIssue.LastBarrelFailureInputMissing);
            }

            return issues;
        }

        /// <summary>Derives the wizard choice from an existing pressure sensor (UPDATE mode).</summary>
        internal static KegSwitcherTypeChoice GetTypeFromPressureSensor(SensorTypeEnum sensorType)
        {
            // Both HU sensor types map to the gas switcher, although a new gas switcher always
            // expects HU_505_12; any other sensor yields None.
            if (sensorType == SensorTypeEnum.PRESSURE_HYGIENE)
            {
                return KegSwitcherTypeChoice.TankSwitcher;
            }

            if (sensorType == SensorTypeEnum.PRESSURE_HU_506_16 || sensorType == SensorTypeEnum.PRESSURE_HU_505_12)
            {
                return KegSwitcherTypeChoice.GasSwitcher;
            }

            return KegSwitcherTypeChoice.None;
        }
    }
}

/*
 * Sorts CAN sensors into three main types by the integer value of their sensor type, and for each
 * main type supplies the selectable sub types and sensor types plus a set of factory defaults per
 * sub type. GetMainType is the hub: the Is... checks call it, and its three outcomes are the same
 * three branches that the list methods use. A typical path is to choose a main type, take its sub
 * types, preselect the first with GetDefaultSensorSubType, then call GetSubTypeDefaults to fill in
 * the sensor type, text, limits, delays and repeat interval. SensorSubTypeDefaults carries those
 * values, and its constructor supplies whatever a sub type leaves unset.
 */
using System;
using System.Collections.Generic;

using ObsaTra.Model.Data;
using ObsaTra.Model.Tools;

namespace ObsaTra.Model.Mux
{
    /// <summary>
    /// Value holder filled by GetSubTypeDefaults; each call returns a new instance, so a caller may
    /// change it without affecting later calls.
    /// </summary>
    internal sealed class SensorSubTypeDefaults
    {
        /// <summary>
        /// These values stay in place for every property that a sub type's object initializer does
        /// not set, because the constructor runs before the initializer.
        /// </summary>
        internal SensorSubTypeDefaults()
        {
            SensorTypeEnum = SensorTypeEnum.UNKNOWN;
            Text = string.Empty;
            Info = string.Empty;
            // All four limits start at double.MinValue; temperature sub types override only the
            // higher limits, pressure sub types only the lower ones, and the current and CO2 sub
            // types none.
            LimitWarnLower = double.MinValue;
            LimitWarnHigher = double.MinValue;
            LimitErrorLower = double.MinValue;
            LimitErrorHigher = double.MinValue;
            Hysteresis = 1.0;
            LimitWarnDelaySeconds = 0;
            LimitErrorDelaySeconds = 0;
            // Stays int.MinValue for the two sub types that set no repeat interval and for the
            // default case.
            RepeatIntervalSeconds = int.MinValue;
            // No sub type overrides this, so every result of GetSubTypeDefaults has messages
            // enabled.
            MessageEnabled = true;
        }

        internal SensorTypeEnum SensorTypeEnum { get; set; }
        internal string Text { get; set; }
        internal string Info { get; set; }
        internal double LimitWarnLower { get; set; }
        internal double LimitWarnHigher { get; set; }
        internal double LimitErrorLower { get; set; }
        internal double LimitErrorHigher { get; set; }
        internal double Hysteresis { get; set; }
        internal int LimitWarnDelaySeconds { get; set; }
        internal int LimitErrorDelaySeconds { get; set; }
        internal int RepeatIntervalSeconds { get; set; }
        internal bool MessageEnabled { get; set; }
    }

    /// <summary>
    /// Classification helpers and default tables for sensors; nothing here keeps state between
    /// calls.
    /// </summary>
    internal static class MuxCanSensor
    {
        /// <summary>
        /// sensor must not be null, because its SensorTypeEnum is read directly; this check and the
        /// two below all go through GetMainType.
        /// </summary>
        internal static bool IsTemperature(CanSensor sensor)
        {
            return GetMainType(sensor.SensorTypeEnum) == SensorMainType.TEMPERATURE;
        }

        internal static bool IsPressure(CanSensor sensor)
        {
            return GetMainType(sensor.SensorTypeEnum) == SensorMainType.PRESSURE;
        }

        internal static bool IsLeftOvers(CanSensor sensor)
        {
            return GetMainType(sensor.SensorTypeEnum) == SensorMainType.LEFTOVERS;
        }

        /// <summary>
        /// Uses only the integer behind the enum, not its name, so a new sensor type is sorted by
        /// the number it is given.
        /// </summary>
        internal static SensorMainType GetMainType(SensorTypeEnum sensorTypeEnum)
        {
            int subTypeId = (int)sensorTypeEnum;
            // Both bounds are inclusive. An enum whose value is 10 or 19 is a temperature, 20 to
            // 29 is a pressure, and 0, 9, 30 or any negative value falls through to LEFTOVERS.
            if (subTypeId >= 10 && subTypeId <= 19)
            {
                return SensorMainType.TEMPERATURE;
            }
            else if (subTypeId >= 20 && subTypeId <= 29)
            {
                return SensorMainType.PRESSURE;
            }
            // Everything outside 10 to 29 lands here, UNKNOWN included if its value lies outside
            // that range.
            return SensorMainType.LEFTOVERS;
        }

        /// <summary>
        /// A new list is built on every call, so callers may change it freely. The order of the
        /// entries matters because GetDefaultSensorSubType takes the first one.
        /// </summary>
        internal static List<SensorSubType> GetAvailableSensorSubTypes(SensorMainType mainType)
        {
            if (mainType == SensorMainType.TEMPERATURE)
            {
                return new List<SensorSubType>()
                {
                    SensorSubType.TemperaturPythonBier,
                    SensorSubType.TemperaturPythonPostmix,
                    SensorSubType.TemperaturKühlraum,
                    SensorSubType.TemperaturKühlmöbel,
                    SensorSubType.TemperaturRaum,
                    SensorSubType.TemperaturKühlmaschine,
                    SensorSubType.TemperaturSonstiges
                };
            }
            else if (mainType == SensorMainType.PRESSURE)
            {
                return new List<SensorSubType>()
                {
                    SensorSubType.DruckGasflasche,
                    SensorSubType.DruckGaswechsler,
                    SensorSubType.DruckLuftkompressor,
                    SensorSubType.DruckICM_Kompressoren,
                    SensorSubType.DruckTankwechsler,
                    SensorSubType.DruckFasswechsler,
                    SensorSubType.DruckGetränkefass,
                    SensorSubType.DruckWassereingang,
                    SensorSubType.DruckSonstiges
                };
            }
            // LEFTOVERS covers everything that is neither a temperature nor a
            // pressure sensor.
            return new List<SensorSubType>()
            {
                SensorSubType.Stromaufnahme,
                SensorSubType.C02_Konzentration
            };
        }

        /// <summary>
        /// With a restriction the result holds just that one main type; without it, all main types
        /// are offered.
        /// </summary>
        internal static List<SensorMainType> GetSelectableMainTypes(SensorMainType? restrictedTo)
        {
            if (restrictedTo != null)
            {
                return new List<SensorMainType>() { (SensorMainType)restrictedTo };
            }
            List<SensorMainType> mainTypes = new List<SensorMainType>();
            // Enum.GetValues returns the members ordered by their underlying value, so the list
            // follows that order.
            foreach (SensorMainType mainType in Enum.GetValues(typeof(SensorMainType)))
            {
                mainTypes.Add(mainType);
            }
            return mainTypes;
        }

        // Preselection: the first sub type of the main type.
        internal static SensorSubType GetDefaultSensorSubType(SensorMainType mainType)
        {
            // Cannot go out of range, because every branch of GetAvailableSensorSubTypes returns
            // at least two entries. It yields TemperaturPythonBier for temperature,
            // DruckGasflasche for pressure and Stromaufnahme for every other main type.
            return GetAvailableSensorSubTypes(mainType)[0];
        }

        /// <summary>
        /// Same three-way split as GetAvailableSensorSubTypes, returning hardware sensor types
        /// instead of sub types, again as a fresh list each call.
        /// </summary>
        internal static List<SensorTypeEnum> GetAvailableSensorTypes(SensorMainType mainType)
        {
            if (mainType == SensorMainType.TEMPERATURE)
            {
                return new List<SensorTypeEnum>()
                {
                    SensorTypeEnum.TEMPERATURE_KTY_81,
                    SensorTypeEnum.TEMPERATURE_TF_130,
                    SensorTypeEnum.TEMPERATURE_WALLA
                };
            }
            else if (mainType == SensorMainType.PRESSURE)
            {
                return new List<SensorTypeEnum>()
                {
                    SensorTypeEnum.PRESSURE_HYGIENE,
                    SensorTypeEnum.PRESSURE_HU_505_4,
                    SensorTypeEnum.PRESSURE_HU_505_12,
                    SensorTypeEnum.PRESSURE_HU_520_4
                };
            }
            return new List<SensorTypeEnum>()
            {
                SensorTypeEnum.CURRENT_CONSUMPTION,
                SensorTypeEnum.CO2_CONCENTRATION
            };
        }

        /// <summary>
        /// Each case starts from the constructor defaults and overrides only what it lists; Text
        /// always comes from Util.EnumTranslate of the sub type, and the delays and repeat interval
        /// are given in minutes and converted by UnitConversion.MinutesToSeconds.
        /// </summary>
        internal static SensorSubTypeDefaults GetSubTypeDefaults(SensorSubType subType)
        {
            switch (subType)
            {
                // Example: TemperaturPythonBier gives a TF_130 sensor with a warning at 6.0 and an
                // error at 8.0 on the higher side, hysteresis 0.5, a 5-minute warn delay, a
                // 15-minute error delay and a 60-minute repeat interval, while both lower limits
                // stay double.MinValue.
                case SensorSubType.TemperaturPythonBier:
                    return new SensorSubTypeDefaults()
                    {
                        SensorTypeEnum = SensorTypeEnum.TEMPERATURE_TF_130,
                        Text = Util.EnumTranslate(subType),
                        LimitWarnHigher = 6.0,
                        LimitErrorHigher = 8.0,
                        Hysteresis = 0.5,
                        LimitWarnDelaySeconds = UnitConversion.MinutesToSeconds(5),
                        LimitErrorDelaySeconds = UnitConversion.MinutesToSeconds(15),
                        RepeatIntervalSeconds = UnitConversion.MinutesToSeconds(60)
                    };

                case SensorSubType.TemperaturPythonPostmix:
                    return new SensorSubTypeDefaults()
                    {
                        SensorTypeEnum = SensorTypeEnum.TEMPERATURE_TF_130,
                        Text = Util.EnumTranslate(subType),
                        LimitWarnHigher = 5.0,
                        LimitErrorHigher = 6.0,
                        Hysteresis = 0.5,
                        LimitWarnDelaySeconds = UnitConversion.MinutesToSeconds(5),
                        LimitErrorDelaySeconds = UnitConversion.MinutesToSeconds(15),
                        RepeatIntervalSeconds = UnitConversion.MinutesToSeconds(60)
                    };

                case SensorSubType.TemperaturKühlraum:
                    return new SensorSubTypeDefaults()
                    {
                        SensorTypeEnum = SensorTypeEnum.TEMPERATURE_TF_130,
                        Text = Util.EnumTranslate(subType),
                        LimitWarnHigher = 7.0,
                        LimitErrorHigher = 8.0,
                        Hysteresis = 1.5,
                        LimitWarnDelaySeconds = UnitConversion.MinutesToSeconds(180),
                        LimitErrorDelaySeconds = UnitConversion.MinutesToSeconds(300),
                        RepeatIntervalSeconds = UnitConversion.MinutesToSeconds(180)
                    };

                case SensorSubType.TemperaturKühlmöbel:
                    return new SensorSubTypeDefaults()
                    {
                        SensorTypeEnum = SensorTypeEnum.TEMPERATURE_TF_130,
                        Text = Util.EnumTranslate(subType),
                        LimitWarnHigher = 8.0,
                        LimitErrorHigher = 10.0,
                        Hysteresis = 2.0,
                        LimitWarnDelaySeconds = UnitConversion.MinutesToSeconds(60),
                        LimitErrorDelaySeconds = UnitConversion.MinutesToSeconds(180),
                        RepeatIntervalSeconds = UnitConversion.MinutesToSeconds(180)
                    };

                case SensorSubType.TemperaturRaum:
                    return new SensorSubTypeDefaults()
                    {
                        SensorTypeEnum = SensorTypeEnum.TEMPERATURE_TF_130,
                        Text = Util.EnumTranslate(subType),
                        LimitWarnHigher = 30.0,
                        LimitErrorHigher = 32.0,
                        Hysteresis = 3.0,
                        LimitWarnDelaySeconds = UnitConversion.MinutesToSeconds(30),
                        LimitErrorDelaySeconds = UnitConversion.MinutesToSeconds(120),
                        RepeatIntervalSeconds = UnitConversion.MinutesToSeconds(180)
                    };

                case SensorSubType.TemperaturKühlmaschine:
                    return new SensorSubTypeDefaults()
                    {
                        SensorTypeEnum = SensorTypeEnum.TEMPERATURE_TF_130,
                        Text = Util.EnumTranslate(subType),
                        LimitWarnHigher = 35.0,
                        LimitErrorHigher = 40.0,
                        Hysteresis = 3.0,
                        LimitWarnDelaySeconds = UnitConversion.MinutesToSeconds(30),
                        LimitErrorDelaySeconds = UnitConversion.MinutesToSeconds(120),
                        RepeatIntervalSeconds = UnitConversion.MinutesToSeconds(180)
                    };

                // This case sets no SensorTypeEnum, so it stays UNKNOWN; otherwise its numbers
                // match TemperaturKühlmaschine.
                case SensorSubType.TemperaturSonstiges:
                    return new SensorSubTypeDefaults()
                    {
                        Text = Util.EnumTranslate(subType),
                        LimitWarnHigher = 35.0,
                        LimitErrorHigher = 40.0,
                        Hysteresis = 3.0,
                        LimitWarnDelaySeconds = UnitConversion.MinutesToSeconds(30),
                        LimitErrorDelaySeconds = UnitConversion.MinutesToSeconds(120),
                        RepeatIntervalSeconds = UnitConversion.MinutesToSeconds(180)
                    };

                // The warn delay is converted from 0 minutes. The error limit of 3 lies below the
                // warn limit of 4 because these are lower limits.
                case SensorSubType.DruckGasflasche:
                    return new SensorSubTypeDefaults()
                    {
                        SensorTypeEnum = SensorTypeEnum.PRESSURE_HU_505_12,
                        Text = Util.EnumTranslate(subType),
                        LimitWarnLower = 4,
                        LimitErrorLower = 3,
                        Hysteresis = 1,
                        LimitWarnDelaySeconds = UnitConversion.MinutesToSeconds(0),
                        LimitErrorDelaySeconds = UnitConversion.MinutesToSeconds(1),
                        RepeatIntervalSeconds = UnitConversion.MinutesToSeconds(5)
                    };

                case SensorSubType.DruckGaswechsler:
                    return new SensorSubTypeDefaults()
                    {
                        SensorTypeEnum = SensorTypeEnum.PRESSURE_HU_505_12,
                        Text = Util.EnumTranslate(subType),
                        LimitWarnLower = 4,
                        LimitErrorLower = 3,
                        Hysteresis = 1,
                        LimitWarnDelaySeconds = UnitConversion.MinutesToSeconds(1),
                        LimitErrorDelaySeconds = UnitConversion.MinutesToSeconds(2),
                        RepeatIntervalSeconds = UnitConversion.MinutesToSeconds(15)
                    };

                case SensorSubType.DruckLuftkompressor:
                    return new SensorSubTypeDefaults()
                    {
                        SensorTypeEnum = SensorTypeEnum.PRESSURE_HU_505_12,
                        Text = Util.EnumTranslate(subType),
                        LimitWarnLower = 4,
                        LimitErrorLower = 3,
                        Hysteresis = 1,
                        LimitWarnDelaySeconds = UnitConversion.MinutesToSeconds(1),
                        LimitErrorDelaySeconds = UnitConversion.MinutesToSeconds(2),
                        RepeatIntervalSeconds = UnitConversion.MinutesToSeconds(60)
                    };

                case SensorSubType.DruckICM_Kompressoren:
                    return new SensorSubTypeDefaults()
                    {
                        SensorTypeEnum = SensorTypeEnum.PRESSURE_HU_505_12,
                        Text = Util.EnumTranslate(subType),
                        LimitWarnLower = 4,
                        LimitErrorLower = 3,
                        Hysteresis = 1,
                        LimitWarnDelaySeconds = UnitConversion.MinutesToSeconds(1),
                        LimitErrorDelaySeconds = UnitConversion.MinutesToSeconds(2),
                        RepeatIntervalSeconds = UnitConversion.MinutesToSeconds(15)
                    };

                // The tank and barrel changer cases use the hygiene pressure type and have
                // identical values.
                case SensorSubType.DruckTankwechsler:
                    return new SensorSubTypeDefaults()
                    {
                        SensorTypeEnum = SensorTypeEnum.PRESSURE_HYGIENE,
                        Text = Util.EnumTranslate(subType),
                        LimitWarnLower = 1.8,
                        LimitErrorLower = 1.3,
                        Hysteresis = 0.5,
                        LimitWarnDelaySeconds = UnitConversion.MinutesToSeconds(1),
                        LimitErrorDelaySeconds = UnitConversion.MinutesToSeconds(2),
                        RepeatIntervalSeconds = UnitConversion.MinutesToSeconds(15)
                    };

                case SensorSubType.DruckFasswechsler:
                    return new SensorSubTypeDefaults()
                    {
                        SensorTypeEnum = SensorTypeEnum.PRESSURE_HYGIENE,
                        Text = Util.EnumTranslate(subType),
                        LimitWarnLower = 1.8,
                        LimitErrorLower = 1.3,
                        Hysteresis = 0.5,
                        LimitWarnDelaySeconds = UnitConversion.MinutesToSeconds(1),
                        LimitErrorDelaySeconds = UnitConversion.MinutesToSeconds(2),
                        RepeatIntervalSeconds = UnitConversion.MinutesToSeconds(15)
                    };

                // The beverage barrel and water inlet cases use PRESSURE_HU_520_4 with lower
                // limits of their own.
                case SensorSubType.DruckGetränkefass:
                    return new SensorSubTypeDefaults()
                    {
                        SensorTypeEnum = SensorTypeEnum.PRESSURE_HU_520_4,
                        Text = Util.EnumTranslate(subType),
                        LimitWarnLower = 1.0,
                        LimitErrorLower = 0.8,
                        Hysteresis = 0.3,
                        LimitWarnDelaySeconds = UnitConversion.MinutesToSeconds(1),
                        LimitErrorDelaySeconds = UnitConversion.MinutesToSeconds(2),
                        RepeatIntervalSeconds = UnitConversion.MinutesToSeconds(15)
                    };

                case SensorSubType.DruckWassereingang:
                    return new SensorSubTypeDefaults()
                    {
                        SensorTypeEnum = SensorTypeEnum.PRESSURE_HU_520_4,
                        Text = Util.EnumTranslate(subType),
                        LimitWarnLower = 2.8,
                        LimitErrorLower = 2.2,
                        Hysteresis = 0.5,
                        LimitWarnDelaySeconds = UnitConversion.MinutesToSeconds(1),
                        LimitErrorDelaySeconds = UnitConversion.MinutesToSeconds(2),
                        RepeatIntervalSeconds = UnitConversion.MinutesToSeconds(60)
                    };

                // Like TemperaturSonstiges, this leaves SensorTypeEnum at UNKNOWN.
                case SensorSubType.DruckSonstiges:
                    return new SensorSubTypeDefaults()
                    {
                        Text = Util.EnumTranslate(subType),
                        LimitWarnLower = 1.0,
                        LimitErrorLower = 0.5,
                        Hysteresis = 1,
                        LimitWarnDelaySeconds = UnitConversion.MinutesToSeconds(1),
                        LimitErrorDelaySeconds = UnitConversion.MinutesToSeconds(2),
                        RepeatIntervalSeconds = UnitConversion.MinutesToSeconds(60)
                    };

                // This case and the current case below set no limits and no repeat interval, so
                // those keep the constructor's MinValue defaults.
                case SensorSubType.C02_Konzentration:
                    return new SensorSubTypeDefaults()
                    {
                        SensorTypeEnum = SensorTypeEnum.CO2_CONCENTRATION,
                        Text = Util.EnumTranslate(subType),
                        Hysteresis = 0.5,
                        LimitWarnDelaySeconds = UnitConversion.MinutesToSeconds(1),
                        LimitErrorDelaySeconds = UnitConversion.MinutesToSeconds(5)
                    };

                case SensorSubType.Stromaufnahme:
                    return new SensorSubTypeDefaults()
                    {
                        SensorTypeEnum = SensorTypeEnum.CURRENT_CONSUMPTION,
                        Text = Util.EnumTranslate(subType),
                        Hysteresis = 0.5,
                        LimitWarnDelaySeconds = UnitConversion.MinutesToSeconds(60),
                        LimitErrorDelaySeconds = UnitConversion.MinutesToSeconds(240)
                    };

                // Any sub type without a case, including values added to the enum later, gets the
                // bare constructor defaults with empty Text and Info.
                default:
                    return new SensorSubTypeDefaults();
            }
        }
    }
}

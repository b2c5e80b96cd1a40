/*
 * Holds the configuration of one pressure controller: links to its sensors and empty indicators, a
 * two-point saturation pressure curve, overpressure levels, flow volumes and a run-time pressure
 * increment. Setting Id also writes Key1 of the inherited DB key, so every constructor that sets
 * Id keeps that key in step. Clone and Update copy settings, and Update ends by handing the
 * instance to the data loader's pressure controller control through ManageValve.
 * CopyPairParametersTo and HasSamePairParameters work on one shared field set for two partnered
 * controllers; Id, Type and the pressure sensor stay separate for each controller. Equality and
 * hashing compare linked objects only by their DB keys.
 */
using Newtonsoft.Json;
using ObsaTra.DataManager;
using ObsaTra.Model.Domain;
using System;
using System.Collections.Generic;

namespace ObsaTra.Model.Data
{
    [Serializable]
    public class PressureController : SmartProduct, IEquatable<PressureController>
    {
        int _id;
        public int Id
        {
            get { return _id; }
            // Writing Key1.KeyInt32 here is what ties the database key to the Id; code that
            // assigns _id directly would leave the key stale.
            set { _id = value; _dBKey.Key1.KeyInt32 = value; }
        }
        public string Description { get; set; }
        public CanSensor PressureSensor { get; set; }
        public CanSensor TemperatureSensor { get; set; }
        public EmptyIndicator EmptyIndicatorKeg { get; set; }
        public EmptyIndicator EmptyIndicatorTap { get; set; }
        public PressureControllerTypeEnum Type { get; set; }
        /// <summary>
        /// Two calibration points, (SaturationPress1Degrees, SaturationPress1Mbar) and
        /// (SaturationPress2Degrees, SaturationPress2Mbar), define the straight line used by
        /// CalcSaturationPressureFrom.
        /// </summary>
        public int SaturationPress1Degrees { get; set; }
        public int SaturationPress1Mbar { get; set; }
        public int SaturationPress2Degrees { get; set; }
        public int SaturationPress2Mbar { get; set; }
        public int OverPressStandbyMbar { get; set; }
        public int OverPressIdleMbar { get; set; }
        public int OverPressLowMbar { get; set; }
        public int OverPressHighMbar { get; set; }
        public int StartFlowMl { get; set; }
        public int HighFlowMl { get; set; }
        public int RunTimePressIncrMbar { get; set; }
        public int RunTimePressMaxMbar { get; set; }
        public double DrinkTemperatureDegrees { get; set; }
        /// <summary>
        /// PressureValve is not compared, hashed, copied by Update or passed on to a partner, and
        /// it can only be written from inside this assembly.
        /// </summary>
        public Valve PressureValve { get; internal set; }

        /// <summary>
        /// Both ModuleNr and Id start at their MinValue sentinels here and are filled from the JSON
        /// afterwards.
        /// </summary>
        [Obsolete("Der parameterlose Konstruktor darf nicht verwendet werden. Nur für json")]
        public PressureController()
        {
            ModuleNr = Int16.MinValue;
            Id = int.MinValue;
        }
        public PressureController(short moduleNr)
        {
            base.ModuleNr = moduleNr;
            Id = int.MinValue;
        }


        /// <summary>
        /// Interpolates linearly between the two calibration points, in double arithmetic because
        /// temperature is a double. Example: points (4 °C, 2000 mbar) and (14 °C, 3000 mbar) at 9
        /// °C give 2000 + 5 * 1000 / 10 = 2500 mbar. Temperatures outside the two points
        /// extrapolate along the same line.
        /// </summary>
        internal double CalcSaturationPressureFrom(double temperature)
        {
            double retOut = 0;
            // Equal temperature points would make the divisor zero, so in that case the method
            // returns 0 instead.
            if (SaturationPress1Degrees != SaturationPress2Degrees)
                retOut = SaturationPress1Mbar + ((temperature - SaturationPress1Degrees) * (SaturationPress2Mbar - SaturationPress1Mbar) / (SaturationPress2Degrees - SaturationPress1Degrees));

            return retOut;
        }

        public PressureController(short moduleNr, int id)
        {
            base.ModuleNr = moduleNr;
            Id = id;
        }

        public PressureController(short moduleNr, DBKey dBKey)
        {
            base.ModuleNr = moduleNr;
            // Id comes from Key1 of the given key, and assigning it through the property rewrites
            // Key1 of this instance's own key.
            Id = dBKey.Key1.KeyInt32;
        }

        /// <summary>
        /// Uses the DBKey constructor so the copy keeps the source Id, then lets Update copy the
        /// settings. Sensors and indicators are shared by reference, and Update's ManageValve call
        /// also runs for the copy.
        /// </summary>
        public static PressureController Clone(PressureController item)
        {
            if (item == null)
                return null;

            PressureController retOut = new PressureController(item.ModuleNr, item.DBKey);
            retOut.Update(item);
            return retOut;
        }

        internal void SetEmptyIndicatorKeg(EmptyIndicator emptyIndicator)
        {
            EmptyIndicatorKeg = emptyIndicator;
        }

        internal void SetEmptyIndicatorTap(EmptyIndicator emptyIndicator)
        {
            EmptyIndicatorTap = emptyIndicator;
        }

        internal void SetTempSensor(CanSensor canSensor)
        {
            TemperatureSensor = canSensor;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as PressureController);
        }

        /// <summary>
        /// Hashes exactly the fields that Equals compares, so equal controllers get equal hashes.
        /// All of these fields are settable, so changing an instance held in a hashed collection
        /// moves it to a different bucket.
        /// </summary>
        public override int GetHashCode()
        {
            var hashCode = -1432310071;
            hashCode = hashCode * -1521134295 + Id.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Description);
            hashCode = hashCode * -1521134295 + DBUtilities.GetHashCodeDBKey(PressureSensor);
            hashCode = hashCode * -1521134295 + DBUtilities.GetHashCodeDBKey(TemperatureSensor);
            hashCode = hashCode * -1521134295 + DBUtilities.GetHashCodeDBKey(EmptyIndicatorKeg);
            hashCode = hashCode * -1521134295 + DBUtilities.GetHashCodeDBKey(EmptyIndicatorTap);
            hashCode = hashCode * -1521134295 + Type.GetHashCode();
            hashCode = hashCode * -1521134295 + SaturationPress1Degrees.GetHashCode();
            hashCode = hashCode * -1521134295 + SaturationPress1Mbar.GetHashCode();
            hashCode = hashCode * -1521134295 + SaturationPress2Degrees.GetHashCode();
            hashCode = hashCode * -1521134295 + SaturationPress2Mbar.GetHashCode();
            hashCode = hashCode * -1521134295 + OverPressStandbyMbar.GetHashCode();
            hashCode = hashCode * -1521134295 + OverPressIdleMbar.GetHashCode();
            hashCode = hashCode * -1521134295 + OverPressLowMbar.GetHashCode();
            hashCode = hashCode * -1521134295 + OverPressHighMbar.GetHashCode();
            hashCode = hashCode * -1521134295 + StartFlowMl.GetHashCode();
            hashCode = hashCode * -1521134295 + HighFlowMl.GetHashCode();
            hashCode = hashCode * -1521134295 + RunTimePressIncrMbar.GetHashCode();
            hashCode = hashCode * -1521134295 + RunTimePressMaxMbar.GetHashCode();
            hashCode = hashCode * -1521134295 + DrinkTemperatureDegrees.GetHashCode();
            return hashCode;
        }

        /// <summary>
        /// Linked sensors and indicators count as equal when their DB keys match, even if they are
        /// different instances. ModuleNr and PressureValve take no part in the comparison.
        /// </summary>
        public bool Equals(PressureController other)
        {
            return other != null &&
    Id == other.Id &&
    Description == other.Description &&
    DBUtilities.DBKeyEquals(PressureSensor, other.PressureSensor) &&
    DBUtilities.DBKeyEquals(TemperatureSensor, other.TemperatureSensor) &&
    DBUtilities.DBKeyEquals(EmptyIndicatorKeg, other.EmptyIndicatorKeg) &&
    DBUtilities.DBKeyEquals(EmptyIndicatorTap, other.EmptyIndicatorTap) &&
    Type == other.Type &&
    SaturationPress1Degrees == other.SaturationPress1Degrees &&
    SaturationPress1Mbar == other.SaturationPress1Mbar &&
    SaturationPress2Degrees == other.SaturationPress2Degrees &&
    SaturationPress2Mbar == other.SaturationPress2Mbar &&
    OverPressStandbyMbar == other.OverPressStandbyMbar &&
    OverPressIdleMbar == other.OverPressIdleMbar &&
    OverPressLowMbar == other.OverPressLowMbar &&
    OverPressHighMbar == other.OverPressHighMbar &&
    StartFlowMl == other.StartFlowMl &&
    HighFlowMl == other.HighFlowMl &&
    RunTimePressIncrMbar == other.RunTimePressIncrMbar &&
    RunTimePressMaxMbar == other.RunTimePressMaxMbar &&
    DrinkTemperatureDegrees == other.DrinkTemperatureDegrees;
        }
        /// <summary>
        /// Copies every setting except Id, ModuleNr and PressureValve. DataLoaderFactory.Instance
        /// must supply a data loader, because the last step calls it.
        /// </summary>
        internal void Update(PressureController pressureController)
        {
            Description = pressureController.Description;
            PressureSensor = pressureController.PressureSensor;
            TemperatureSensor = pressureController.TemperatureSensor;
            EmptyIndicatorKeg = pressureController.EmptyIndicatorKeg;
            EmptyIndicatorTap = pressureController.EmptyIndicatorTap;
            Type = pressureController.Type;
            SaturationPress1Degrees = pressureController.SaturationPress1Degrees;
            SaturationPress1Mbar = pressureController.SaturationPress1Mbar;
            SaturationPress2Degrees = pressureController.SaturationPress2Degrees;
            SaturationPress2Mbar = pressureController.SaturationPress2Mbar;
            OverPressStandbyMbar = pressureController.OverPressStandbyMbar;
            OverPressIdleMbar = pressureController.OverPressIdleMbar;
            OverPressLowMbar = pressureController.OverPressLowMbar;
            OverPressHighMbar = pressureController.OverPressHighMbar;
            StartFlowMl = pressureController.StartFlowMl;
            HighFlowMl = pressureController.HighFlowMl;
            RunTimePressIncrMbar = pressureController.RunTimePressIncrMbar;
            RunTimePressMaxMbar = pressureController.RunTimePressMaxMbar;
            DrinkTemperatureDegrees = pressureController.DrinkTemperatureDegrees;
            // Runs after all fields are assigned, so ManageValve receives the controller with its
            // new Type and sensors.
            DataLoaderFactory.Instance.GetDataLoader().GetPressureControllerCtl().ManageValve(this);
        }

        internal void SetPressureSensor(CanSensor pressureSensor)
        {
            PressureSensor = pressureSensor;
        }

        /// <summary>
        /// Zeroes the values that Mux.MuxPressureController reports as fixed for the current Type.
        /// Two controllers of such a type then compare equal in Equals and HasSamePairParameters,
        /// whatever was entered in those fields.
        /// </summary>
        internal void NormalizeFixedFields()
        {
            if (Mux.MuxPressureController.IsOverPressStandbyMbarFixed(Type))
                OverPressStandbyMbar = 0;
            if (Mux.MuxPressureController.IsRunTimePressFixed(Type))
            {
                RunTimePressIncrMbar = 0;
                RunTimePressMaxMbar = 0;
            }
        }

        /// <summary>
        /// Writes the shared settings onto the partner. Id, Type, PressureSensor and PressureValve
        /// stay as each controller has them, and a null partner is ignored. Unlike Update, no
        /// ManageValve call follows.
        /// </summary>
        internal void CopyPairParametersTo(PressureController partner)
        {
            if (partner == null)
                return;

            partner.Description = Description;
            partner.TemperatureSensor = TemperatureSensor;
            partner.EmptyIndicatorKeg = EmptyIndicatorKeg;
            partner.EmptyIndicatorTap = EmptyIndicatorTap;
            partner.SaturationPress1Degrees = SaturationPress1Degrees;
            partner.SaturationPress1Mbar = SaturationPress1Mbar;
            partner.SaturationPress2Degrees = SaturationPress2Degrees;
            partner.SaturationPress2Mbar = SaturationPress2Mbar;
            partner.OverPressStandbyMbar = OverPressStandbyMbar;
            partner.OverPressIdleMbar = OverPressIdleMbar;
            partner.OverPressLowMbar = OverPressLowMbar;
            partner.OverPressHighMbar = OverPressHighMbar;
            partner.StartFlowMl = StartFlowMl;
            partner.HighFlowMl = HighFlowMl;
            partner.RunTimePressIncrMbar = RunTimePressIncrMbar;
            partner.RunTimePressMaxMbar = RunTimePressMaxMbar;
            partner.DrinkTemperatureDegrees = DrinkTemperatureDegrees;
        }

        /// <summary>
        /// Checks exactly the fields that CopyPairParametersTo writes. A field added to one of the
        /// two methods must be added to the other, or a freshly copied partner would no longer
        /// match.
        /// </summary>
        internal bool HasSamePairParameters(PressureController partner)
        {
            return partner != null &&
    Description == partner.Description &&
    DBUtilities.DBKeyEquals(TemperatureSensor, partner.TemperatureSensor) &&
    DBUtilities.DBKeyEquals(EmptyIndicatorKeg, partner.EmptyIndicatorKeg) &&
    DBUtilities.DBKeyEquals(EmptyIndicatorTap, partner.EmptyIndicatorTap) &&
    SaturationPress1Degrees == partner.SaturationPress1Degrees &&
    SaturationPress1Mbar == partner.SaturationPress1Mbar &&
    SaturationPress2Degrees == partner.SaturationPress2Degrees &&
    SaturationPress2Mbar == partner.SaturationPress2Mbar &&
    OverPressStandbyMbar == partner.OverPressStandbyMbar &&
    OverPressIdleMbar == partner.OverPressIdleMbar &&
    OverPressLowMbar == partner.OverPressLowMbar &&
    OverPressHighMbar == partner.OverPressHighMbar &&
    StartFlowMl == partner.StartFlowMl &&
    HighFlowMl == partner.HighFlowMl &&
    RunTimePressIncrMbar == partner.RunTimePressIncrMbar &&
    RunTimePressMaxMbar == partner.RunTimePressMaxMbar &&
    DrinkTemperatureDegrees == partner.DrinkTemperatureDegrees;
        }

        /// <summary>
        /// RunTimePressIncrMbar holds the increment in mbar per 1/24 of a day, so multiplying by 24
        /// gives milli units per day before the conversion. Example: 100 becomes 2400.
        /// </summary>
        internal double GetRunTimePressIncrBarPerDay()
        {
            return Util.MilliToBaseUnit(RunTimePressIncrMbar * 24);
        }

        internal void SetRunTimePressIncrFromBarPerDay(double barPerDay)
        {
            // Inverse of GetRunTimePressIncrBarPerDay. Example: 2.4 bar per day gives 2400 / 24 =
            // 100. Math.Round rounds midpoints to even and drops the fraction. So 2.5 gives 104.17
            // and rounds to 104, which reads back as 2496 milli units per day, and 0.012 gives
            // 0.5, which rounds to 0.
            RunTimePressIncrMbar = (int)Math.Round((barPerDay * 1000.0) / 24);
        }

        internal override string GetTechnicalDescription()
        {
            return "PressureController " + Id + " " + Description;
        }

        internal override string GetTopInfo()
        {
            return Description;
        }

        internal override string GetMiddleInfo()
        {
            return "";
        }

        /// <summary>
        /// The translated Type appears on the button only for types that Mux.MuxPressureController
        /// treats as paired; other controllers show nothing there.
        /// </summary>
        internal override string GetButtonInfo()
        {
            if (Mux.MuxPressureController.IsPaired(Type))
                return Util.EnumTranslate(Type);

            return "";
        }
    }
}

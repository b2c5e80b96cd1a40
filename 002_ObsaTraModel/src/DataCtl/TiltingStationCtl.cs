/*
 * Manages tilting stations per module. It checks whether a module has any stations, finds the
 * stations whose main or descent valve matches a given valve, and lists the valves a station may
 * take. It deletes a station's tilting keys along with the station, and after loading it swaps
 * each station's valve references for the instances held in the valve reservoir.
 * GetValvesAvailableToUse relies on GetTiltingStations and UsesValve, and both setters walk every
 * station in every module.
 */
using ObsaTra.Model.Data;
using ObsaTra.Model.DataFactory;
using ObsaTra.Model.Mux;
using ObsaTra.Model.Reservoir;

namespace ObsaTra.Model.DataCtl
{
    public class TiltingStationCtl : SmartProductCtl
    {
        public TiltingStationCtl(TiltingStationFactory smartFactory, TiltingStationReservoir smartReservoir)
        {
            SetReservoir(smartReservoir);
            SetFactory(smartFactory);
        }

        internal TiltingStationReservoir GetReservoir() => smartReservoir as TiltingStationReservoir;

        internal bool IsAvailableForModule(short moduleNr) => Count(moduleNr) > 0;

        /// <summary>
        /// Clears the key's tilting-station flag when the key's module has no tilting station, then
        /// reports whether one exists. This keeps the key from claiming a station its module cannot
        /// offer.
        /// </summary>
        internal bool EnsureKeyConsistency(Key key)
        {
            bool available = IsAvailableForModule(key.ModuleNr);
            if (!available)
            {
                key.UseTilitiongStation = false;
            }
            return available;
        }

        /// <summary>
        /// A null valve or one with an empty key matches nothing. The main valve is compared with
        /// DBUtilities.DBKeyEquals, and the descent valve is compared only when it is set and has a
        /// key.
        /// </summary>
        internal static bool UsesValve(TiltingStation tiltingStation, Valve valve)
        {
            if (tiltingStation == null || valve == null || valve.DBKeyIsEmpty())
            {
                return false;
            }
            return DBUtilities.DBKeyEquals(tiltingStation.Valve, valve)
                || (tiltingStation.DescentValve != null
                && !tiltingStation.DescentValve.DBKeyIsEmpty()
                && tiltingStation.DescentValve.DBKey.Equals(valve.DBKey));
        }

        /// <summary>
        /// Only stations in the valve's own module are searched. A missing or unkeyed valve yields
        /// an empty list rather than null.
        /// </summary>
        internal System.Collections.Generic.List<TiltingStation> GetTiltingStations(Valve valve)
        {
            if (valve == null || valve.DBKeyIsEmpty())
            {
                return new System.Collections.Generic.List<TiltingStation>();
            }
            return GetReservoir().GetSmartProducts(valve.ModuleNr).FindAll(x => UsesValve(x, valve));
        }

        /// <summary>
        /// Returns the first station other than the given one that uses the valve, or null if there
        /// is none. For example, if stations A and B both use valve V, asking for A returns B.
        /// </summary>
        internal TiltingStation GetOtherTiltingStation(Valve valve, TiltingStation tiltingStation) =>
            GetTiltingStations(valve).Find(x => !x.DBKey.Equals(tiltingStation.DBKey));

        /// <summary>
        /// An actuator valve is offered when no other station uses it or this station already uses
        /// it. So the station's current valves stay selectable, and valves taken by another station
        /// drop out.
        /// </summary>
        internal System.Collections.Generic.List<Valve> GetValvesAvailableToUse(TiltingStation tiltingStation)
        {
            System.Collections.Generic.List<Valve> valves = new();
            foreach (Valve valve in GetDataLoader().GetValveCtl().GetReservoir().GetSmartProducts(tiltingStation.ModuleNr))
            {
                if (MuxValve.IsActuator(valve))
                {
                    if (GetOtherTiltingStation(valve, tiltingStation) == null || UsesValve(tiltingStation, valve))
                    {
                        valves.Add(valve);
                    }
                }
            }
            return valves;
        }

        /// <summary>
        /// With no preReporting queue the tilting keys are really deleted. Otherwise only "DELETE"
        /// lines are queued, and the queue is passed on to the base delete of the station itself.
        /// </summary>
        internal override bool Delete(SmartProduct smartProduct, ReportQueue preReporting = null)
        {
            LogWriter.Instance.Log(MessageType.BASIC, "Start löschen TiltingStationCtl ", smartProduct);
            TiltingStation tiltingStation = (TiltingStation)smartProduct;
            foreach (TiltingKey tiltingKey in GetDataLoader().GetTiltingKeyCtl().GetTiltingKeys(tiltingStation))
            {
                if (preReporting == null)
                {
                    GetDataLoader().GetTiltingKeyCtl().Delete(tiltingKey, preReporting);
                }
                else
                {
                    preReporting.Add("DELETE " + tiltingKey.GetTechnicalDescription());
                }
            }
            return base.Delete(tiltingStation, preReporting);
        }

        internal void SetValve(ValveReservoir valveReservoir)
        {
            foreach (short moduleNr in GetReservoir().GetModuleNumbers())
            {
                foreach (TiltingStation tiltingStation in GetReservoir().GetSmartProducts(moduleNr))
                {
                    // Looks up the reservoir's instance by the loaded valve's key. If none is
                    // found, the station keeps its old reference.
                    Valve valve = valveReservoir.GetSmartProduct(tiltingStation.Valve.DBKey, true);
                    if (valve == null)
                    {
                        LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "TiltingStationCtl.SetValve() konnte das Valve nicht setzen! ", tiltingStation);
                        continue;
                    }
                    tiltingStation.Valve = valve;
                }
            }
        }

        internal void SetDecentValve(ValveReservoir valveReservoir)
        {
            foreach (short moduleNr in GetReservoir().GetModuleNumbers())
            {
                foreach (TiltingStation tiltingStation in GetReservoir().GetSmartProducts(moduleNr))
                {
                    // The descent valve is optional, so stations without one or with an empty key
                    // are skipped without logging.
                    if (tiltingStation.DescentValve != null && !tiltingStation.DescentValve.DBKeyIsEmpty())
                    {
                        Valve valve = valveReservoir.GetSmartProduct(tiltingStation.DescentValve.DBKey, true);
                        if (valve == null)
                        {
                            LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "TiltingStationCtl.SetDecentValve() konnte das Valve nicht setzen! ", tiltingStation);
                            continue;
                        }
                        tiltingStation.DescentValve = valve;
                    }
                }
            }
        }
    }
}

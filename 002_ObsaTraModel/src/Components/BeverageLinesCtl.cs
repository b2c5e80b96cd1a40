/*
 * Manages beverage lines, each joining a tap layout with a valve, flow counter, empty indicator
 * and optional tap pool, by handing reads and writes to the controllers obtained from the data
 * loader. Selection helpers offer valves that still lack a tap layout and flow counters that fit a
 * given layout, filtered by usage, valve connection and circuit board type. SaveBeverageLines
 * breaks valve mix pairs, saves each line part by part through SaveBeverageLine, then restores and
 * saves the pairs. Delete removes the valve, and the flow counter only when no other layout in the
 * active domain shares its address, or else the tap layout when there is no valve. In domain
 * setups a valve belonging to another module gets a can node copied into the line's module.
 */
using ObsaTra.DataManager;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataCtl;
using ObsaTra.Model.Domain;
using ObsaTra.Model.Mux;
using System.Collections.Generic;
using System.Linq;

namespace ObsaTra.Model.Components
{
	public class BeverageLinesCtl : SmartProductCtl
	{
		/// <summary>
		/// Controllers taken from the data loader once at construction; GetAvailableFlowCounters
		/// works through these three.
		/// </summary>
		private readonly FlowCounterCtl flowCounterCtl;
		private readonly TapLayoutCtl tapLayoutCtl;
		private readonly ValveCtl valveCtl;
		/// <summary>
		/// Flow counter with number, id and can node 0, named by Ausgabetexte.Zeitsteuerung;
		/// SaveBeverageLine drops a line's counter that equals it, so this counter is never passed
		/// to FlowCounterCtl.Alter.
		/// </summary>
		public FlowCounter FcZeitsteuerung { get; private set; }

		public BeverageLinesCtl() : base()
		{
			// Reservoir and factory of the base class are set to null; the methods below reach
			// data only through other controllers.
			SetReservoir(null);
			SetFactory(null);
			flowCounterCtl = DataLoaderFactory.Instance.GetDataLoader().GetFlowCounterCtl();
			tapLayoutCtl = DataLoaderFactory.Instance.GetDataLoader().GetTapLayoutCtl();
			valveCtl = DataLoaderFactory.Instance.GetDataLoader().GetValveCtl();

			FcZeitsteuerung = new FlowCounter(0);
			FcZeitsteuerung.Number = 0;
			FcZeitsteuerung.Id = 0;
			FcZeitsteuerung.Name = Ausgabetexte.Zeitsteuerung;
			// Template and can node are filled in as well, both with id 0, so those members of the
			// counter are not null.
			FcZeitsteuerung.FlowCounterTemplate = new FlowCounterTemplate(0);
			FcZeitsteuerung.FlowCounterTemplate.Name = Ausgabetexte.Zeitsteuerung;
			FcZeitsteuerung.SetCanNode(new CanNode(0));
		}

		/// <summary>
		/// Returns the module's valves that need a tap layout (MuxValve.HasNoTapLayout is false)
		/// but have none yet; the list is empty when no such valve exists.
		/// </summary>
		public List<Valve> GetAvailableValves(short moduleNr)
		{
			List<Valve> available = new ();
			foreach (Valve valve in DataLoaderFactory.Instance.GetDataLoader().GetValveCtl().GetReservoir().GetSmartProducts(moduleNr))
			{
				if (!MuxValve.HasNoTapLayout(valve))
				{
					if (DataLoaderFactory.Instance.GetDataLoader().GetTapLayoutCtl().GetTapLayout(valve) == null)
					{
						available.Add(valve);
					}
				}
			}
			return available;
		}

		public List<FlowCounter> GetAvailableFlowCounters(TapLayout tapLayout)
		{
			List<FlowCounter> available = new();
			// Sorts the flow counter reservoir in place before it is iterated below.
			DataLoaderFactory.Instance.GetDataLoader().GetFlowCounterCtl().GetReservoir().Sort();
			if (tapLayout.Type == TapLayoutTypeEnum.TAP_POOL)
			{
				// Counters already bound to layouts of this module; isCurrent lets the layout keep
				// its own counter even if it appears here.
				List<FlowCounter> used = tapLayoutCtl.GetFlowCounters(tapLayout.ModuleNr, false);
				foreach (FlowCounter flowCounter in flowCounterCtl.GetReservoir().GetSmartProducts(tapLayout.ModuleNr))
				{
					bool isCurrent = flowCounter.Equals(tapLayout.FlowCounter);
					bool isNotUsed = !used.Exists(x => x != null && x.Equals(flowCounter));
					// neuer Zähler am aktuellen Ventil möglich
					bool valvePositionOk = true;
					// Without a valve on the layout, every unused counter passes the position
					// check.
					if (tapLayout.Valve != null)
					{
						valvePositionOk = valveCtl.ValidConnection(tapLayout.Valve, tapLayoutCtl.GetFlowCounterMode(flowCounter));
					}

					// A candidate must be the current counter or an unused one the valve accepts,
					// and must then map to a known circuit board that is not HOLZFASS; a counter
					// whose can node maps to no board is dropped even when it is current.
					if (isCurrent || (isNotUsed && valvePositionOk))
					{
						// Spezialfall Holzfass - CanAdress von BBK für FC-Service verwendet
						if (GetDataLoader().GetCircuitBoardCtl().GetCircuitBoard(flowCounter.CanNode, true) is CircuitBoard cb and not null && cb.CircuitBoardEnum != CircuitBoardEnum.HOLZFASS)
						{
							available.Add(flowCounter);
						}
					}
				}
			}
			else
			{
				// Non-TAP_POOL layouts skip the usage check, so a counter already used by another
				// line may be offered again; only the valve connection and the board type filter
				// apply.
				foreach (FlowCounter flowCounter in flowCounterCtl.GetReservoir().GetSmartProducts(tapLayout.ModuleNr))
				{
					// neuer Zähler am aktuellen Ventil möglich
					if (valveCtl.ValidConnection(tapLayout.Valve, tapLayoutCtl.GetFlowCounterMode(flowCounter)))
					{
						// Spezialfall Holzfass - CanAdress von BBK für FC-Service verwendet
						if (GetDataLoader().GetCircuitBoardCtl().GetCircuitBoard(flowCounter.CanNode, true) is CircuitBoard cb and not null && cb.CircuitBoardEnum != CircuitBoardEnum.HOLZFASS)
						{
							available.Add(flowCounter);
						}
					}
				}
			}
			return available;
		}

		/// <summary>
		/// Deletes and unlinks only the valve, ignoring the delete result; returns whether a tap
		/// layout with the line's DB key is still in the reservoir.
		/// </summary>
		internal bool DeleteValve(BeverageLine beverageLine, ReportQueue preReporting = null)
		{
			_ = GetDataLoader().GetValveCtl().Delete(beverageLine.Valve, preReporting);
			beverageLine.Valve = null;
			return GetDataLoader().GetTapLayoutCtl().GetReservoir().GetSmartProduct(beverageLine.GetDbKey(), false) != null;
		}

		internal override bool Delete(SmartProduct smartProduct, ReportQueue preReporting = null)
		{
			LogWriter.Instance.Log(MessageType.BASIC, "Start löschen BeverageLine aka TapLayout ", smartProduct);

			// The cast throws InvalidCastException for any SmartProduct that is not a
			// BeverageLine.
			BeverageLine beverageLine = (BeverageLine)smartProduct;
			bool ok = true;
			// With a valve, the valve (and possibly the counter) is deleted and the tap layout is
			// left alone; only without a valve is the tap layout deleted.
			if (beverageLine.Valve != null)
			{
				ok = ok && GetDataLoader().GetValveCtl().Delete(beverageLine.Valve, preReporting);
				if (beverageLine.FlowCounter != null)
				{
					// Checks every module of the active domain and counts layouts whose counter
					// has this line's counter address. The line's own layout is one of them, so a
					// count above 1 in any module means the counter is shared and kept. Example:
					// two layouts in module 3 use the address, count 2, no delete.
					bool flowCounterUsedOnlyInActualLayout = true;
					foreach (short moduleNr in GetDataLoader().GetDomainManager().GetActDomainModuleNumbers(smartProduct.ModuleNr))
					{
						List<TapLayout> tapLayouts = GetDataLoader().GetDomainManager().GetDomainTapLayouts(moduleNr, true).Where(x => x.ModuleNr.Equals(moduleNr) && x.FlowCounter != null && beverageLine.FlowCounter.GetAdresse().Equals(x.FlowCounter.GetAdresse())).ToList();
						if (tapLayouts == null || tapLayouts.Count > 1)
						{
							flowCounterUsedOnlyInActualLayout = false;
						}
					}

					if (flowCounterUsedOnlyInActualLayout)
					{
						// The result is discarded, so a failed counter delete does not change the
						// returned value.
						_ = GetDataLoader().GetFlowCounterCtl().Delete(beverageLine.FlowCounter, preReporting);
					}
				}
			}
			else
			{
				ok = ok && GetDataLoader().GetTapLayoutCtl().Delete(beverageLine.TapLayout, preReporting);
			}
			return ok;
		}

		/// <summary>
		/// Speichert ein(e) Liste Zapfstellen. Wenn zuvor Ventil-Paarungen bestanden, diese aber aufgelöst wurden, so wird statt der Ventilpaarung ein einsames Ventil gespeichert. Die Paarung wird aber temporär
		/// hergestellt und wieder aufgelöst
		/// </summary>
		/// <param name="beverageLines"></param>
		/// <returns></returns>
		internal bool SaveBeverageLines(List<BeverageLine> beverageLines)
		{
			if (beverageLines == null)
			{
				return false;
			}

			bool ok = true;
			// Parallel lists: index i holds a valve and the mix partner it had, so each pairing
			// can be put back after the lines are saved.
			List<Valve> alteValven = new ();
			List<Valve> alteValvenMixPartners = new ();
			foreach (BeverageLine beverageLine in beverageLines)
			{
				if (beverageLine?.Valve?.MixPartner is Valve mixPartnerCurrent)
				{
					alteValven.Add(beverageLine.Valve);
					alteValvenMixPartners.Add(mixPartnerCurrent);
					// Cleared before saving so each valve is written without its pairing.
					beverageLine.Valve.SetMixPartner(null);
				}
			}
			foreach (BeverageLine beverageLine in beverageLines)
			{
				// SaveBeverageLine stands before && so every line is saved even after an earlier
				// one failed.
				ok = SaveBeverageLine(beverageLine) && ok;
			}

			for (int i = 0; i < alteValven.Count; i++)
			{
				alteValven[i].SetMixPartner(alteValvenMixPartners[i]);
				// The restored pairing is written by a second Alter of the valve once all lines
				// are saved.
				ok = GetDataLoader().GetValveCtl().Alter(alteValven[i]) && ok;
			}
			return ok;
		}

		internal bool SaveBeverageLine(BeverageLine beverageLine)
		{
			if (beverageLine == null)
			{
				return false;
			}

			// Parts are written in fixed order: tap pool, valve, flow counter, empty indicator,
			// tap layout, then domain state and duplicates. Once ok is false, the later Alter
			// calls and the duplicate update are skipped by short circuiting, but the domain state
			// is still set.
			bool ok = true;

			if (beverageLine.TapPool != null)
			{
				// A tap pool id of int.MinValue takes the insert path, any other id an update.
				if (beverageLine.TapPool.Id == int.MinValue)
				{
					ok = GetDataLoader().GetTapPoolCtl(null).Insert(beverageLine.TapPool, beverageLine.TapPool.DrinkArticle);
				}
				else
				{
					ok = GetDataLoader().GetTapPoolCtl(null).Alter(beverageLine.TapPool);
				}
			}

			if (beverageLine.Valve != null)
			{
				// The valve's can node is resolved for the line's module before the valve is
				// written.
				beverageLine.Valve.SetCanNode(CheckAndSetCanNode(beverageLine.TapLayout, beverageLine.Valve));
				ok = ok && GetDataLoader().GetValveCtl().Alter(beverageLine.Valve);
			}

			if (FcZeitsteuerung.Equals(beverageLine.FlowCounter))
			{
				beverageLine.FlowCounter = null;
			}

			if (beverageLine.FlowCounter != null)
			{
				ok = ok && GetDataLoader().GetFlowCounterCtl().Alter(beverageLine.FlowCounter);
			}

			if (beverageLine.EmptyIndicator != null)
			{
				ok = ok && GetDataLoader().GetEmptyIndicatorCtl().Alter(beverageLine.EmptyIndicator);
			}

			ok = ok && GetDataLoader().GetTapLayoutCtl().Alter(beverageLine.TapLayout);

			// Runs after a FcZeitsteuerung counter has been cleared, so it may receive null.
			GetDataLoader().GetDomainManager().SetModuleDomainStateFlowCounter(beverageLine.FlowCounter);
			ok = ok && DuplicateManager.Instance.UpdateDuplicate(beverageLine.TapLayout, beverageLine.TaltanorMessageContainer);
			return ok;
		}

		/// <summary>
		/// Bei Domainschanks gehört die Valve einer anderen SchankAnlage.<br/>
		/// Die Valve wird aber manchmal von der BeverageLine verwendet, bestimmt die aber die CanNode der Valve
		/// </summary>
		private CanNode CheckAndSetCanNode(TapLayout tapLayout, Valve valve)
		{
			// Outside domain mode, or when the valve's can node already lies in the line's module,
			// the valve's own can node is used unchanged.
			short moduleNrBeverageLine = tapLayout.ModuleNr;
			if (GetDataLoader().GetDomainManager().UseDomain(moduleNrBeverageLine))
			{
				if (moduleNrBeverageLine == valve.CanNode.ModuleNr)
				{
					return valve.CanNode;
				}
				else
				{
					// Finds the board behind the valve in its own module and a board with the same
					// bus id in the line's module. Example: line in module 2, valve on module 1
					// bus 5; module 2 is searched for bus 5.
					CircuitBoard parentCanNode = GetDataLoader().GetCircuitBoardCtl().GetCircuitBoardByBusID(valve.CanNode.ModuleNr, valve.CanNode.BusId);
					CircuitBoard exists = GetDataLoader().GetCircuitBoardCtl().GetCircuitBoardByBusID(moduleNrBeverageLine, valve.CanNode.BusId);
					if (exists == null)
					{
						// No copy yet: the parent can node is cloned into the line's module with
						// id int.MinValue and DoNotTouch set, saved, and a circuit board of the
						// parent's type is created and listed, so a later call finds it instead of
						// creating another.
						CanNode circuitBoardCanNode = CanNode.Clone(parentCanNode.CanNode);
						circuitBoardCanNode.ModuleNr = moduleNrBeverageLine;
						circuitBoardCanNode.Id = int.MinValue;
						circuitBoardCanNode.DoNotTouch = true;
						GetDataLoader().GetCanNodeCtl().Alter(circuitBoardCanNode, circuitBoardCanNode.DBKey);
						exists = GetDataLoader().GetCircuitBoardCtl().NewCircuitBoard(parentCanNode.CircuitBoardEnum, circuitBoardCanNode);
						GetDataLoader().GetCircuitBoardCtl().AddSmartProductToListe(exists);
						return circuitBoardCanNode;
					}
					else
					{
						return exists.CanNode;
					}
				}
			}
			else
			{
				return valve.CanNode;
			}
		}
	}
}

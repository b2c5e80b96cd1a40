using ObsaTra.Model.Data;
using ObsaTra.Model.DataFactory;
using ObsaTra.Model.Reservoir;

namespace ObsaTra.Model.DataCtl;

public class MaxCleanerCtl : SmartProductCtl
{
    /// <summary>
    /// Number of the fill pulse counter on a cleaner's CAN node.
    /// </summary>
    internal const int FillFlowCounterNumber = 2;

    public MaxCleanerCtl(MaxCleanerFactory smartFactory, MaxCleanerReservoir smartReservoir)
    {
        SetReservoir(smartReservoir);
        SetFactory(smartFactory);
    }

    internal MaxCleanerReservoir GetReservoir()
    {
        return smartReservoir as MaxCleanerReservoir;
    }

    /// <summary>
    /// Replaces each cleaner's CAN node with the reservoir instance of the same key; a cleaner
    /// without a node is only logged.
    /// </summary>
    internal void SetCanNodes(CanNodeReservoir canNodeReservoir)
    {
        foreach (short modNr in GetReservoir().GetModuleNumbers())
        {
            foreach (MaxCleaner mxc in GetReservoir().GetSmartProducts(modNr))
            {
                if (mxc.CanNode != null)
                {
                    mxc.SetCanNode(canNodeReservoir.GetSmartProduct(mxc.CanNode.DBKey, mxc.CanNode));
                }
                else
                {
                    LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "MaxCleanerCtl.SetCanNodes: CanNode konnte nicht geladen werden", mxc);
                }
            }
        }
    }

    /// <summary>
    /// Reservoir-MaxCleaner zu einer CanNode; null wenn nicht vorhanden.
    /// </summary>
    internal MaxCleaner GetMaxCleaner(CanNode canNode)
    {
        // Matched by node Id within the node's module; canNode must not be null.
        return GetReservoir().GetSmartProducts(canNode.ModuleNr).FirstOrDefault(x => x.CanNode != null && x.CanNode.Id == canNode.Id);
    }

    /// <summary>
    /// MaxCleaner (mit CanNode) aus dem Reservoir; legt diesen bei Bedarf an (inkl. FillFlowCounter).
    /// </summary>
    internal MaxCleaner GetOrCreate(CanNode canNode)
    {
        MaxCleaner result = GetMaxCleaner(canNode);
        if (result == null)
        {
            result = new MaxCleaner(canNode);
            // The insert result is not checked, and the counter is only created for a newly
            // created cleaner.
            Insert(result);
            EnsureFillFlowCounter(canNode);
        }
        return result;
    }

    /// <summary>
    /// Legt den zugeordneten Füllpulszähler (Nummer 2) an, falls er noch nicht existiert.
    /// </summary>
    private void EnsureFillFlowCounter(CanNode canNode)
    {
        FlowCounterCtl ctl = GetDataLoader().GetFlowCounterCtl();
        if (ctl.GetFlowCounterByBus(canNode.ModuleNr, canNode.BusId, FillFlowCounterNumber) != null)
        {
            return;
        }
        ctl.Insert(ctl.CrtMaxCleaner(canNode));
    }

    /// <summary>
    /// Der Füllpulszähler; null, wenn nicht vorhanden oder ohne gültige Pulsauflösung.
    /// </summary>
    internal FlowCounter GetFillFlowCounter(CanNode canNode)
    {
        if (canNode == null)
        {
            return null;
        }
        FlowCounter flowCounter = GetDataLoader().GetFlowCounterCtl().GetFlowCounterByBus(canNode.ModuleNr, canNode.BusId, FillFlowCounterNumber);
        // A counter with zero or negative pulses per liter is treated as missing, so no volume is
        // derived from it.
        if (flowCounter != null && flowCounter.ImpulsesPerLiter > 0)
        {
            return flowCounter;
        }
        return null;
    }

    /// <summary>
    /// Schreibt den Sollwert des Behälters in einen Klon des Reservoir-MaxCleaners und aktualisiert diesen.
    /// </summary>
    internal bool SetFillContainerImpulses(CanNode canNode, int fillContainerImpulses)
    {
        // The clone is checked for null, so a missing cleaner gives false; the reservoir object is
        // changed only through Update.
        MaxCleaner maxCleaner = MaxCleaner.Clone(GetMaxCleaner(canNode));
        if (maxCleaner == null)
        {
            return false;
        }
        maxCleaner.FillContainerImpulses = fillContainerImpulses;
        return Update(maxCleaner, maxCleaner.DBKey);
    }
}

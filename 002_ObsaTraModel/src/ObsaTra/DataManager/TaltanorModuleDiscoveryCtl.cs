using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading.Tasks;
using ObsaTra.Model;
using ObsaTra.Model.Components;
using ObsaTra.Model.Mux;

namespace ObsaTra.DataManager;

/// <summary>
/// Controller fuer die Netzwerksuche nach erreichbaren Modulen (SSA).
/// </summary>
public class TaltanorModuleDiscoveryCtl
{
    private static TaltanorNetworkModule NetworkSSAs => DataLoaderFactory.Instance.NetworkSSAs;

    public bool IsSearching => NetworkSSAs.StillSearching;

    /// <summary>
    /// With forgetKnownModules the remembered salutation modules are cleared before the scan, so
    /// the merged list afterwards holds only modules found now.
    /// </summary>
    public async Task<bool> SearchAsync(bool forgetKnownModules = false)
    {
        if (forgetKnownModules)
        {
            ObsaTraConfig.Instance.SalutationModules.Clear();
        }

        // Returns false instead of throwing when the search fails; the cause goes only to the log.
        try
        {
            await DataLoaderFactory.Instance.SearchSSAAsync();
            return true;
        }
        catch (Exception ex)
        {
            LogWriter.Instance.Log(MessageType.ERROR,
                "TaltanorModuleDiscoveryCtl: Netzwerksuche abgebrochen: " + ex.Message);
            return false;
        }
    }

    /// <summary>
    /// Liefert die zuletzt entdeckten Module plus alle gekannten Grussmodule-Eintraege,
    /// die im aktuellen Scankreis nicht bestaetigt sind. Der Vergleich erfolgt ueber die logische Identitaet
    /// (HasSameIdentity). Das Ergebnis ist nach IP-Adresse sortiert.
    /// </summary>
    public List<TaltanorModule> GetModulesForSalutation()
    {
        // Discovered modules come first; known entries are added only when no discovered module
        // has the same identity, so a rediscovered module appears once, in its fresh form.
        List<TaltanorModule> newlyDiscovered = GetFoundModules();

        List<TaltanorModule> merged = new(newlyDiscovered);
        foreach (TaltanorModule known in ObsaTraConfig.Instance.SalutationModules)
        {
            if (!newlyDiscovered.Any(x => x.HasSameIdentity(known)))
            {
                merged.Add(known);
            }
        }

        // Registration happens after the merge, so the known list used in the loop is the state
        // before this scan.
        ObsaTraConfig.Instance.RegisterDiscoveredModules(newlyDiscovered);
        merged.Sort(TaltanorNetworkModule.CompareByIpAddress);
        return merged;
    }

    /// <summary>
    /// Liefert die zuletzt entdeckten Module.
    /// </summary>
    public List<TaltanorModule> GetFoundModules()
    {
        // A failed read yields an empty list rather than an exception, so callers cannot tell
        // "nothing found" from "read failed".
        try
        {
            return NetworkSSAs.GetModules();
        }
        catch (Exception ex)
        {
            LogWriter.Instance.Log(MessageType.WARNING,
                "TaltanorModuleDiscoveryCtl: Gefundene Module konnten nicht gelesen werden: " + ex.Message);
            return new List<TaltanorModule>();
        }
    }

    /// <summary>
    /// Liefert nur die entdeckten Module, die fuer den BIN-Datentransfer tauglich sind.
    /// (Komfortmethode fuer den Transfer-Pfad; die allgemeine UI-Liste ist <see cref="GetFoundModules"/>.)
    /// </summary>
    public List<TaltanorModule> GetTransferableModules()
    {
        return GetFoundModules().Where(MuxTaltanorModule.IsSelectableForTransfer).ToList();
    }
}

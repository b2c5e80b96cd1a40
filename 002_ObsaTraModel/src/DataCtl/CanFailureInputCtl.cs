/*
 * Manages the CAN failure inputs that the reservoir holds per module. After loading, SetCanNodes
 * and SetSignalingValve replace the stored CAN node and valve references with objects from other
 * reservoirs and log any reference that cannot be resolved. Lookup helpers find inputs by CAN node
 * or by bus address and number. The last-barrel input can be created on a node, or borrowed from
 * the domain's lead module when the node is marked DoNotTouch. Updates go through DuplicateManager
 * for modules that use a domain and through UpdateBase otherwise, and RemoveDisplay persists each
 * edited input through that same Update.
 */
using ObsaTra.Model.Data;
using ObsaTra.Model.DataFactory;
using ObsaTra.Model.Domain;
using ObsaTra.Model.Reservoir;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObsaTra.Model.DataCtl
{
    public class CanFailureInputCtl : SmartProductCtl
    {
        /// <summary>
        /// Input number 2 is the last-barrel shutdown input. EnsureLastBarrelFailureInput and
        /// FindLastBarrelShareSource both search and create inputs by this number.
        /// </summary>
        internal const int LastBarrelInputNumber = 2;

        /// <summary>
        /// Standard-Konstruktor 
        /// </summary>
        public CanFailureInputCtl(CanFailureInputFactory smartFactory, CanFailureInputReservoir smartReservoir)
        {
            // The reservoir and factory are stored in the base class. GetReservoir and the
            // smartFactory field read them back from there.
            this.SetReservoir(smartReservoir);
            this.SetFactory(smartFactory);
        }

        /// <summary>
        /// Liefert die Instanz des Reservoirs
        /// </summary>
        /// <returns>>CanFailureInputReservoir-Reservoir</returns>
        internal CanFailureInputReservoir GetReservoir()
        {
            // The "as" cast yields null if the base holds a reservoir of another type.
            return smartReservoir as CanFailureInputReservoir;
        }

        /// <summary>
        /// Visits every input of every module. Inputs without their own CAN node take their address
        /// from the failure inputs and count as resolved. Inputs with their own node count as
        /// resolved only if SetCanNode accepts the reservoir object. A null CanNode or a rejected
        /// node is logged as a serious error, and the loop continues with the next input.
        /// </summary>
        internal void SetCanNodes(CanNodeReservoir canNodeReservoir)
        {
            foreach (short moduleNr in this.GetReservoir().GetModuleNumbers())
            {
                foreach (ObsaTra.Model.Data.CanFailureInputs item in GetReservoir().GetSmartProducts(moduleNr))  // Loop through List with foreach.
                {
                    bool ok = false;

                    if (!item.HasOwnCanNode)
                    {
                        // CAN-Adresse wird von den FailureInputs vererbt
                        ok = true;
                    }
                    else
                    {
                        if (item.CanNode != null)
                        {
                            // Looks up the node by its DBKey and the current object, and lets
                            // SetCanNode's boolean decide the result.
                            ok = item.SetCanNode(canNodeReservoir.GetSmartProduct(item.CanNode.DBKey, item.CanNode));
                        }
                    }

                    if (!ok)
                    {
                        LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "EmptyIndicatorCtl.SetCanNodes: CanNode konnte nicht geladen werden", item);
                    }
                }
            }
        }

        internal void SetSignalingValve(ValveReservoir valveReservoir)
        {
            foreach (short moduleNr in this.GetReservoir().GetModuleNumbers())
            {
                foreach (ObsaTra.Model.Data.CanFailureInputs item in GetReservoir().GetSmartProducts(moduleNr))  // Loop through List with foreach.
                {
                    // Inputs that already point to the NoSignalOutput placeholder are left
                    // unchanged.
                    if (item.SignalingValve != SysPlaceholder.NoSignalOutput)
                    {
                        // A valve reference with an empty key is treated as "no valve" and is
                        // reset to the placeholder without a lookup.
                        if (item.SignalingValve.DBKey.IsEmpty)
                        {
                            item.SetSignalingValve(SysPlaceholder.NoSignalOutput);
                        }
                        else
                        {
                            var signalingValve = valveReservoir.GetSmartProduct(item.SignalingValve.DBKey, true);
                            if (signalingValve == null)
                            {
                                // The log entry includes a suggested SQL statement that clears
                                // signalingValveId for this key, together with the connection
                                // string of the module's config database.
                                LogWriter.Instance.LogErrorAndSolution(MessageType.ERROR_SERIOUS, "CanFailureInputCtl.SetSignalingValve: Valve " + item.SignalingValve.DBKey.Description + " konnte nicht geladen werden"
                                    , "UPDATE CanFailureInputs SET signalingValveId  = NULL WHERE signalingValveId =" 
                                     + item.SignalingValve.DBKey.Key1.KeyInt32.ToString(), smartFactory.GetConnectionString(item.ModuleNr, DbId.CONFIG_MODULE));
                            }
                            // An unresolved valve falls back to the placeholder, so SignalingValve
                            // is not left null after this pass.
                            item.SetSignalingValve(signalingValve??SysPlaceholder.NoSignalOutput);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Liefert die an den CanNode gebundenen <see cref="CanFailureInputs"/>s 
        /// </summary>
        /// <param name="canNode"></param>
        internal List<ObsaTra.Model.Data.CanFailureInputs> GetCanFailureInputs(CanNode canNode)
        {
            // A null node returns an empty list rather than null, so callers such as
            // CanNodeCtl.Delete can iterate the result directly.
            if (canNode == null) { return new List<CanFailureInputs>(); }
            // Searches only the node's own module and matches by DBKey. Inputs without a CanNode
            // are skipped.
            return GetReservoir().GetSmartProducts(canNode.ModuleNr).FindAll(x => x.CanNode != null && x.CanNode.DBKey.Equals(canNode.DBKey));
        }

        /// <summary>
        /// Stellt sicher, dass der letzte Fass-Abschalteingang existiert.
        /// </summary>
        internal void EnsureLastBarrelFailureInput(CanNode canNode)
        {
            // Calling this again does nothing once the node has an input numbered 2.
            if (GetCanFailureInputs(canNode).Exists(x => x.Number == LastBarrelInputNumber)) { return; }

            var canFailureInput = new CanFailureInputs(canNode, LastBarrelInputNumber);
            canFailureInput.Text = "Letztes Fass";
            // The new input, with its text preset, is handed to Alter.
            Alter(canFailureInput);
        }

        /// <summary>
        /// Liefert den Master-Eingang, der dazu verwendet werden kann, GV ohne eigenen
        /// Letztes-Fass-Abschalteingang aufzuschalten.
        /// </summary>
        /// <param name="canNode">CAN-Modulknoten des Abschaltglieds.</param>
        /// <returns>Quelle fuer "letztes Fass" oder <c>null</c>.</returns>
        internal CanFailureInputs FindLastBarrelShareSource(CanNode canNode)
        {
            // Returns the first share source found, or null when FindLeadModuleShareSources
            // returns an empty list.
            var sources = FindLeadModuleShareSources(canNode, LastBarrelInputNumber);
            return sources.Count > 0 ? sources[0] : null;
        }

        /// <summary>
        /// Liefert die Master-Eingaenge, die an einem DoNotTouch-GV fehlende Eingaenge uebernehmen
        /// koennen. Nur die explizit angefragten Eingaenge werden aufgeschaltet.
        /// </summary>
        internal List<CanFailureInputs> FindLeadModuleShareSources(CanNode canNode, params int[] numbers)
        {
            var sources = new List<CanFailureInputs>();
            // Only nodes marked DoNotTouch borrow inputs. A null node or a node the module owns
            // gets an empty list.
            if (canNode == null || !canNode.DoNotTouch) { return sources; }
            var leadModuleNr = GetDataLoader().GetDomainManager().WhoHasTheTouch(canNode.ModuleNr, canNode.BusId);
            // A negative lead module number, or a lead module that is the node's own module,
            // leaves nothing to borrow from.
            if (leadModuleNr < 0 || leadModuleNr == canNode.ModuleNr) { return sources; }

            foreach (var number in numbers)
            {
                // Numbers that the node's own module already has at this bus are skipped, so only
                // missing inputs are taken over.
                if (GetCanFailureInputByBus(canNode.ModuleNr, canNode.BusId, number) != null) { continue; }

                // Example: a node in module 3 on bus 5, with lead module 1 and number 2. If module
                // 3 has no input bus 5/#2, module 1's bus 5/#2 is used. If that input is itself a
                // subscriber, GetShareSource follows it to its source module.
                var source = GetShareSource(GetCanFailureInputByBus((short)leadModuleNr, canNode.BusId, number));
                if (source != null) { sources.Add(source); }
            }
            return sources;
        }

        /// <summary>
        /// Liefert den realen Master-Eingang eines ggf. bereits geteilten Abschalteinganges.
        /// </summary>
        internal CanFailureInputs GetShareSource(CanFailureInputs canFailureInput)
        {
            if (canFailureInput == null) { return null; }
            // An input that is not a subscriber is its own source.
            if (!canFailureInput.IsSubscriber) { return canFailureInput; }

            // Follows a single hop. It returns the non-subscriber in SourceModuleNr that has a
            // CanNode and the same BusId and Number, or null if there is none.
            return GetReservoir().GetSmartProducts(canFailureInput.SourceModuleNr)
                .Find(x => !x.IsSubscriber
                    && x.CanNode != null
                    && x.BusId == canFailureInput.BusId
                    && x.Number == canFailureInput.Number);
        }

        /// <summary>
        /// Wenn das Outputmodule gelöscht wird, dann kommt es zu einem Aufruf in diese Klasse. Alle anrgenzenden Objekte
        /// müssen dabei ebenfalls gelöscht werden.
        /// </summary>
        /// <param name="smartProduct">CanFailureInput</param>
        /// <returns>der Lösch-Erfolg</returns>
        internal override bool Delete(SmartProduct smartProduct, ReportQueue preReporting = null)
        {
            LogWriter.Instance.Log(MessageType.BASIC, "Start löschen CanFailureInput ", smartProduct);
            // The cast throws InvalidCastException if anything other than CanFailureInputs is
            // passed in.
            ObsaTra.Model.Data.CanFailureInputs dataObject = (ObsaTra.Model.Data.CanFailureInputs)smartProduct;
            return base.Delete(dataObject, preReporting);
        }

        internal override bool Update(SmartProduct smartProduct, DBKey dbKey)
        {
        // Modules that belong to a domain update through DuplicateManager. All other modules write
        // through UpdateBase.
        if (GetDataLoader().GetDomainManager().UseDomain(smartProduct.ModuleNr))
        {
        return DuplicateManager.Instance.Update(smartProduct as ObsaTra.Model.Data.CanFailureInputs, dbKey);
        }
        return UpdateBase(smartProduct, dbKey);
        }

        /// <summary>
        /// Liefert den FailureInput zur angegebenen Bus-Adresse.
        /// </summary>
        internal CanFailureInputs GetCanFailureInputByBus(short moduleNr, int busId, int number)
        {
            // Only inputs with a bus address are considered, and the first match is returned.
            return GetReservoir().GetSmartProducts(moduleNr)
                .Find(x => x.HasBusAddress && x.BusId == busId && x.Number == number);
        }

        /// <summary>
        /// Entfernt ein Display aus allen SourceDisplays der lokalen FailureInputs eines Moduls
        /// (fuer den Subscriber-Sync wenn ein Display-Knoten abgeschaltet wird).
        /// </summary>
        internal void RemoveDisplay(short moduleNr, CanDisplay canDisplay)
        {
            // Without a display or its CAN node there is no id to remove, so the method returns
            // immediately.
            if (canDisplay == null || canDisplay.CanNode == null) { return; }
            foreach (var input in GetReservoir().GetSmartProducts(moduleNr))
            {
                var set = input.GetDisplayIdSet();
                // Sets marked All and sets that do not contain this display's id are left as they
                // are.
                if (set.IsAll || !set.Contains(canDisplay.CanNode.Id)) { continue; }
                var newSet = set.Without(canDisplay.CanNode.Id);
                // A set that becomes empty turns into All. For example, removing id 7 from {7}
                // leaves an empty set, which is stored as All.
                input.SetDisplayIdSet(newSet.IsEmpty ? DisplayIdSet.All : newSet);
                // Each changed input is persisted through this.Update, so the domain routing
                // applies here as well.
                this.Update(input, input.DBKey);
            }
        }
    }
}

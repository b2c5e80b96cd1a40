/*
 * Keeps the beverage line layouts of each module consistent: each layout ties a valve, a flow
 * counter, an empty indicator, a tap pool and, where needed, a mix article together.
 * ManageTapLayout is the main entry. It resolves the empty indicator, matches an incoming layout
 * against stored ones by valve or flow counter, then inserts, updates or deletes it, and finally
 * CleanUp keeps each valve on one layout and removes empty layouts. After loading, the Set* passes
 * (SetValves, SetFlowCounter, SetEmptyIndicator, SetTapPool, SetMixArticles) swap key-only
 * references for the reservoir instances, so lookups that compare by Id or DBKey see loaded
 * objects. The lookups all read the reservoir list of one module, taken from the module number of
 * the object passed in.
 */
using ObsaTra.Model.Components;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataFactory;
using ObsaTra.Model.Mux;
using ObsaTra.Model.Reservoir;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObsaTra.Model.DataCtl
{
    /// <summary>
    /// Controller for TapLayout records; Delete, Update and Insert are overridden so that dependent
    /// mix sequences, mix articles and cleaning program entries follow the layout.
    /// </summary>
    public class TapLayoutCtl : SmartProductCtl
    {
        public TapLayoutCtl(TapLayoutFactory smartFactory, TapLayoutReservoir smartReservoir)
        {
            // The reservoir and factory are handed to the base controller; GetReservoir below
            // casts the stored reservoir back to TapLayoutReservoir.
            SetReservoir(smartReservoir);
            SetFactory(smartFactory);
        }

        internal TapLayoutReservoir GetReservoir()
        {
            return smartReservoir as TapLayoutReservoir;
        }

        /// <summary>
        /// Returns detached copies, so callers can edit them and pass them back to ManageTapLayout
        /// without touching the stored layouts.
        /// </summary>
        internal List<TapLayout> CloneTapLayouts(FlowCounter argFlowCounter, Valve argValve)
        {
            List<TapLayout> retTapLayouts = new List<TapLayout>();
            // A valve belongs to one layout, so a given valve yields one clone; without a valve
            // every layout that uses the flow counter is cloned.
            if (argValve != null)
            {
                retTapLayouts.Add(TapLayout.Clone(GetTapLayout(argValve)));
            }
            else//Der Durchflusszähler ist nicht einem Ventil zugeordnet 
            {
                foreach (TapLayout tapLayout in GetTapLayouts(argFlowCounter))
                {
                    retTapLayouts.Add(TapLayout.Clone(tapLayout));
                }
            }
            return retTapLayouts;
        }

        /// <summary>
        /// Stores one edited layout and returns the stored layout, or null when it is neither
        /// created nor updated. An Id of int.MinValue marks a layout not yet stored. The empty
        /// indicator is resolved first, because the later checks and CountEmptyIndicator compare
        /// indicators by DBKey.
        /// </summary>
        internal TapLayout ManageTapLayout(TapLayout tapLayout, FlowCounterModeEnum calledFrom)
        {
            TapLayout result = null;
            EmptyIndicatorCtl emptyIndicatorCtl = GetDataLoader().GetEmptyIndicatorCtl();
            if (tapLayout.EmptyIndicator != null)
            {
                // An indicator without a CAN node can't be addressed, so the reference is dropped
                // and the layout is handled without an indicator.
                if (tapLayout.EmptyIndicator.CanNode == null)
                {
                    tapLayout.SetEmptyIndicator(null);
                }
                else
                {
                    // An indicator with its own CAN node is looked up by node and number;
                    // otherwise by module number, bus id and number.
                    EmptyIndicator emptyIndicator = tapLayout.EmptyIndicator.HasOwnCanNode ? emptyIndicatorCtl.GetEmptyIndicator(tapLayout.EmptyIndicator.CanNode, tapLayout.EmptyIndicator.Number) : emptyIndicatorCtl.GetEmptyIndicatorByAddress(tapLayout.EmptyIndicator.ModuleNr, tapLayout.EmptyIndicator.BusId, tapLayout.EmptyIndicator.Number);
                    if (emptyIndicator != null)
                    {
                        tapLayout.SetEmptyIndicator(emptyIndicator);
                    }
                    else
                    {
                        // No stored indicator at that address, so it is marked new and inserted.
                        // When it has no name it takes the flow counter's name for a tap pool
                        // edit, or the valve's name for a valve edit.
                        tapLayout.EmptyIndicator.Id = int.MinValue;
                        if (calledFrom == FlowCounterModeEnum.TAPPOOL
                            && tapLayout.EmptyIndicator != null
                            && string.IsNullOrEmpty(tapLayout.EmptyIndicator.Name)
                            )
                        {
                            tapLayout.EmptyIndicator.Name = tapLayout.FlowCounter.Name;
                        }
                        if (calledFrom == FlowCounterModeEnum.VALVE
                            && tapLayout.Valve != null
                            && string.IsNullOrEmpty(tapLayout.EmptyIndicator.Name)
                            )
                        {
                            tapLayout.EmptyIndicator.Name = tapLayout.Valve.Name;
                        }
                        emptyIndicatorCtl.Insert(tapLayout.EmptyIndicator);
                    }
                }
            }
            // A flow counter with neither valve nor tap pool is not kept. A new one is simply
            // refused; for a stored one CleanUp still runs, which deletes other layouts of the
            // module that IgnoreTapLayout flags. This layout itself isn't flagged, because it
            // holds a flow counter.
            if (tapLayout.FlowCounter != null && tapLayout.Valve == null && tapLayout.TapPool == null)
            {
                if (tapLayout.Id == int.MinValue)
                {
                    LogWriter.Instance.Log(MessageType.INFO, "Taplayout mit FlowCounter aber ohne Ventil wird nicht erstellt.", tapLayout);
                    return null;
                }
                LogWriter.Instance.Log(MessageType.WARNING, "Taplayout mit FlowCounter aber ohne Ventil wird nicht gelöscht.", tapLayout);
                CleanUp(tapLayout);
                return null;
            }

            // A new layout whose valve already has a stored layout takes over that layout: missing
            // parts are filled from it and its Id is copied, so the code below updates instead of
            // inserting a second layout for the same valve.
            if (tapLayout.Id == int.MinValue
                && tapLayout.Valve != null
                )
            {
                result = GetTapLayout(tapLayout.Valve);
                if (result != null)
                {
                    if (tapLayout.FlowCounter == null)
                    {
                        tapLayout.SetFlowCounter(result.FlowCounter);
                    }
                    if (tapLayout.EmptyIndicator == null)
                    {
                        tapLayout.SetEmptyIndicator(result.EmptyIndicator);
                    }
                    if (tapLayout.TapPool == null)
                    {
                        tapLayout.SetTapPool(result.TapPool);
                    }
                    tapLayout.Id = result.Id;
                }
            }
            // Second match, by flow counter. GetTapLayout with a valve and no tap pool returns a
            // layout of that flow counter that has no valve but has a tap pool, so a valve that is
            // set on a counter already in a tap pool reuses that layout and its Id.
            if (tapLayout.Id == int.MinValue
                && tapLayout.FlowCounter != null
                )
            {
                result = GetTapLayout(tapLayout.FlowCounter, tapLayout.Valve, null);
                if (result != null)
                {
                    if (tapLayout.FlowCounter == null)
                    {
                        tapLayout.SetFlowCounter(result.FlowCounter);
                    }
                    if (tapLayout.EmptyIndicator == null)
                    {
                        tapLayout.SetEmptyIndicator(result.EmptyIndicator);
                    }
                    if (tapLayout.TapPool == null)
                    {
                        tapLayout.SetTapPool(result.TapPool);
                    }
                    tapLayout.Id = result.Id;
                }
            }
            // A flow counter is served by one layout. When its tap pool layout is bound to another
            // valve, that layout loses the flow counter and tap pool and is saved before this
            // layout is stored.
            if (tapLayout.FlowCounter != null
                && tapLayout.Valve != null
                )
            {
                TapLayout oldTapPoolLayout = GetTapLayout(TapLayoutTypeEnum.TAP_POOL, tapLayout.FlowCounter, null);
                if (oldTapPoolLayout != null && oldTapPoolLayout.Valve != null && oldTapPoolLayout.Valve.Id != tapLayout.Valve.Id)
                {
                    oldTapPoolLayout.SetFlowCounter(null);
                    oldTapPoolLayout.SetTapPool(null);
                    Update(oldTapPoolLayout, oldTapPoolLayout.DBKey);
                }
            }
            // Insert path: only new layouts that IgnoreTapLayout does not flag are created.
            // CleanUp then takes the valve off any other layout of the module and deletes layouts
            // left empty.
            if (tapLayout.Id == int.MinValue
                && !IgnoreTapLayout(tapLayout)
                )
            {
                if (Insert(tapLayout))
                {
                    CleanUp(tapLayout);
                    return tapLayout;
                }
                else
                {
                    LogWriter.Instance.Log(MessageType.ERROR, "TapLayoutCtl.SetTapLayout() konnte tapLayout nicht erstellen lassen.", tapLayout);
                    return null;
                }
            }

            // Update path. The stored state is cloned before Update, because after it the old
            // valve and old empty indicator could no longer be read.
            if (!IgnoreTapLayout(tapLayout))
            {
                TapLayout oldTapLayout = TapLayout.Clone(GetReservoir().GetSmartProduct(tapLayout.DBKey, true));
                if (Update(tapLayout, tapLayout.DBKey))
                {
                    CleanUp(tapLayout);
                    // When the update removed or changed the valve, the old valve gets a new
                    // layout holding only that valve, so every valve that had a layout keeps one.
                    if (oldTapLayout.Valve != null)
                    {
                        if (tapLayout.Valve == null || !oldTapLayout.Valve.DBKey.Equals(tapLayout.Valve.DBKey))
                        {
                            TapLayout valveLayout = new TapLayout(tapLayout.ModuleNr);
                            valveLayout.SetValve(oldTapLayout.Valve);
                            Insert(valveLayout);
                            LogWriter.Instance.Log(MessageType.ERROR, "TapLayoutCtl.SetTapLayout() hat neues Layout erstellt.", valveLayout);
                        }
                    }
                    // The old indicator is deleted only if it was stored and CountEmptyIndicator
                    // finds no layout still using it.
                    if (oldTapLayout.EmptyIndicator != null && oldTapLayout.EmptyIndicator.Id != int.MinValue && CountEmptyIndicator(oldTapLayout.EmptyIndicator) == 0)
                    {
                        LogWriter.Instance.Log(MessageType.INFO, "EmtyIndicator soll gelöscht werden.");
                        LogWriter.Instance.Log(MessageType.INFO, "EmtyIndicator:", oldTapLayout.EmptyIndicator);
                        emptyIndicatorCtl.Delete(emptyIndicatorCtl.GetReservoir().GetSmartProduct(oldTapLayout.EmptyIndicator.DBKey, true), null);
                    }
                    return tapLayout;
                }
                else
                {
                    LogWriter.Instance.Log(MessageType.ERROR, "TapLayoutCtl.SetTapLayout() konnte tapLayout nicht aktualisieren.", tapLayout);
                    return null;
                }
            }

            // A flagged layout is not saved; it is deleted only if it is in the reservoir, as
            // GetIndex returns -1 otherwise. The return value is then the layout matched above, or
            // null.
            if (IgnoreTapLayout(tapLayout) && GetReservoir().GetIndex(tapLayout) != -1)
            {
                Delete(tapLayout);
            }

            return result;
        }

        /// <summary>
        /// Writes moduleNr onto each layout listed under that module and onto its valve, flow
        /// counter and empty indicator, so parts and layout carry the same number.
        /// </summary>
        internal void SetModulNr(short moduleNr)
        {
            foreach (TapLayout tapLayout in GetReservoir().GetSmartProducts(moduleNr))
            {
                tapLayout.ModuleNr = moduleNr;
                if (tapLayout.Valve != null)
                {
                    tapLayout.Valve.ModuleNr = moduleNr;
                }
                if (tapLayout.FlowCounter != null)
                {
                    tapLayout.FlowCounter.ModuleNr = moduleNr;
                }
                if (tapLayout.EmptyIndicator != null)
                {
                    tapLayout.EmptyIndicator.ModuleNr = moduleNr;
                }
            }
        }

        /// <summary>
        /// Adds layouts to the controller's list through AddSmartProductToListe, one by one.
        /// </summary>
        internal void AddDomainTapLayouts(List<TapLayout> externeTapLayouts)
        {
            foreach (TapLayout tapLayout in externeTapLayouts)
            {
                AddSmartProductToListe(tapLayout);
            }
        }

        /// <summary>
        /// Keeps the rule that a valve sits on one layout: every other layout of the module with
        /// the same valve DBKey loses it. Layouts that IgnoreTapLayout then flags, and the given
        /// one if flagged, are deleted. Deletion waits until the scan is done, so the list is not
        /// changed while it is being read.
        /// </summary>
        private void CleanUp(TapLayout tapLayout)
        {
            List<TapLayout> tapLayoutsToDelete = new List<TapLayout>();
            foreach (TapLayout loopTapLayout in GetReservoir().GetSmartProducts(tapLayout.ModuleNr).Where(x => !x.DBKey.Equals(tapLayout.DBKey)))
            {
                if (tapLayout.Valve != null
                    && loopTapLayout.Valve != null
                    && tapLayout.Valve.DBKey.Equals(loopTapLayout.Valve.DBKey)
                    )
                {
                   loopTapLayout.SetValve(null);
                }
                if (IgnoreTapLayout(loopTapLayout))
                {
                    tapLayoutsToDelete.Add(loopTapLayout);
                }
            }
            if(IgnoreTapLayout(tapLayout))
            {
                tapLayoutsToDelete.Add(tapLayout);
            }
            foreach (TapLayout deleteTapLayout in tapLayoutsToDelete)
            {
                LogWriter.Instance.Log(MessageType.INFO, "TapLayoutCtl.CleanUp() löst  Löschen von " + deleteTapLayout.ToJson() + " aus.");
                Delete(deleteTapLayout);
            }
        }

        /// <summary>
        /// A layout is empty when it has neither flow counter nor valve. It is also empty when it
        /// holds only a valve, with no indicator and no flow counter, and MuxValve.HasNoTapLayout
        /// says that valve needs no layout. Any flow counter makes a layout count as used.
        /// </summary>
        internal bool IgnoreTapLayout(TapLayout tapLayout)
        {
            if (tapLayout.FlowCounter == null
                && tapLayout.Valve == null
                )
            {
                return true;
            }
            if (tapLayout.EmptyIndicator == null
                && tapLayout.FlowCounter == null
                && tapLayout.Valve != null
                && MuxValve.HasNoTapLayout(tapLayout.Valve)
                )
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Counts the layouts of the indicator's module that reference it by DBKey; ManageTapLayout
        /// deletes an old indicator when this is 0.
        /// </summary>
        internal int CountEmptyIndicator(EmptyIndicator emptyIndicator)
        {
            return GetReservoir().GetSmartProducts(emptyIndicator.ModuleNr).Count(x => x.EmptyIndicator != null && x.EmptyIndicator.DBKey.Equals(emptyIndicator.DBKey));
        }

        /// <summary>
        /// Short-circuit: a layout that IgnoreTapLayout doesn't flag is never deleted, and false is
        /// returned.
        /// </summary>
        internal bool DeleteIfEmpty(TapLayout tapLayout, ReportQueue preReporting = null)
        {
            return IgnoreTapLayout(tapLayout) && Delete(tapLayout, preReporting);
        }

        /// <summary>
        /// Deletes dependents before the layout itself: its mix sequences, its mix article and any
        /// automatic cleaning entries of its module that point to it, each with the same
        /// preReporting queue. The base delete runs last.
        /// </summary>
        internal override bool Delete(SmartProduct smartProduct, ReportQueue preReporting = null)
        {
            LogWriter.Instance.Log(MessageType.BASIC, "Start löschen TapLayout ", smartProduct);
            TapLayout tapLayout = smartProduct as TapLayout;
            foreach (MixSequence mixSequence in GetDataLoader().GetMixSequenceCtl().GetMixSequence(tapLayout))
            {
                GetDataLoader().GetMixSequenceCtl().Delete(mixSequence, preReporting);
            }
            if (tapLayout.MixArticle != null)
            {
                GetDataLoader().GetDrinkArticleCtl().Delete(tapLayout.MixArticle, preReporting);
            }
            // The cleaning program controller can be null; then that step is skipped.
            if (GetDataLoader().GetAutoCleaningProgramTaplinesCtl() != null)
            {
                foreach (AutoCleaningProgramTaplines autoCleaningProgramTaplines in GetDataLoader().GetAutoCleaningProgramTaplinesCtl().GetReservoir().GetSmartProducts(tapLayout.ModuleNr))
                {
                    if (autoCleaningProgramTaplines.TapLayout.Equals(tapLayout))
                    {
                        GetDataLoader().GetAutoCleaningProgramTaplinesCtl().Delete(autoCleaningProgramTaplines, preReporting);
                    }
                }
            }
            return base.Delete(tapLayout, preReporting);
        }

        /// <summary>
        /// Before saving, the layout's MixValveGroupId is copied to the valve, so the valve and
        /// layout agree on the group.
        /// </summary>
        internal override bool Update(SmartProduct smartProduct, DBKey dbKey)
        {
            TapLayout tapLayout = smartProduct as TapLayout;
            if (tapLayout.Valve != null)
            {
                tapLayout.Valve._TapLayoutValveGroup = tapLayout.MixValveGroupId;
            }
            // When MuxTaplayout decides, for the loaded major version, that the layout needs a mix
            // article, a stored MIXDRINK article is reused, or a new one is made in a POOL group.
            // On update it is always renamed to the layout's DisplayMember and stored through
            // Alter before being attached.
            if (MuxTaplayout.NeedMixArticle(tapLayout, GetDataLoader().GetMajorVersion()))
            {
                DrinkArticle drinkArticle = tapLayout.MixArticle;
                if (drinkArticle == null || drinkArticle.Type != DrinkArticleTypeEnum.MIXDRINK)
                {
                    drinkArticle = new DrinkArticle();
                    drinkArticle.SetType(DrinkArticleTypeEnum.MIXDRINK);
                    drinkArticle.DrinkArticleGroup = GetDataLoader().GetDrinkArticleGroupsCtl().GetDrinkArticleGroup(DrinkArticleGroupTypeEnum.POOL, 100001);
                }
                drinkArticle.Name = tapLayout.DisplayMember;
                GetDataLoader().GetDrinkArticleCtl().Alter(drinkArticle);
                tapLayout.SetMixArticle(drinkArticle);
            }
            // The layout itself is saved through UpdateBase once its mix article is stored.
            return UpdateBase(smartProduct, dbKey);
        }
        
        /// <summary>
        /// Works like Update, except that a stored mix article keeps its name; a new one, also the
        /// one a new beverage line brings before it has its valve, is named after DisplayMember.
        /// </summary>
        internal override bool Insert(SmartProduct smartProduct)
        {
            // Unlike Update, Insert doesn't copy MixValveGroupId onto the valve.
            TapLayout tapLayout = smartProduct as TapLayout;
            if (MuxTaplayout.NeedMixArticle(tapLayout, GetDataLoader().GetMajorVersion()))
            {
                DrinkArticle drinkArticle = tapLayout.MixArticle;
                if (drinkArticle == null || drinkArticle.Type != DrinkArticleTypeEnum.MIXDRINK)
                {
                    drinkArticle = new DrinkArticle();
                    drinkArticle.SetType(DrinkArticleTypeEnum.MIXDRINK);
                    drinkArticle.DrinkArticleGroup = GetDataLoader().GetDrinkArticleGroupsCtl().GetDrinkArticleGroup(DrinkArticleGroupTypeEnum.POOL, 100001);
                }
                // Only an article not yet stored (Id int.MinValue) gets DisplayMember as its name;
                // a reused stored article keeps its name.
                if (drinkArticle.Id == int.MinValue)
                    drinkArticle.Name = tapLayout.DisplayMember;
                GetDataLoader().GetDrinkArticleCtl().Alter(drinkArticle);
                tapLayout.SetMixArticle(drinkArticle);
            }
            // The mix article is stored before the layout, so the layout is inserted with a stored
            // article.
            return base.Insert(smartProduct);
        }

        /// <summary>
        /// Load pass for tap pools: a reference with an empty DBKey is dropped, any other is
        /// replaced by the reservoir's instance. A tap pool that can't be found is logged, and the
        /// reference is set to null.
        /// </summary>
        internal void SetTapPool(TapPoolReservoir tapPoolReservoir)
        {
            foreach (short moduleNr in GetReservoir().GetModuleNumbers())
            {
                foreach (TapLayout tapLayout in GetReservoir().GetSmartProducts(moduleNr))
                {
                    if (tapLayout.TapPool != null)
                    {
                        if (tapLayout.TapPool.DBKey.IsEmpty)
                        {
                            tapLayout.SetTapPool(null);
                            continue;
                        }
                        TapPool tapPool = tapPoolReservoir.GetSmartProduct(tapLayout.TapPool.DBKey, true);
                        if (tapPool == null)
                        {
                            LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "TapPool konnte nicht geladen werden für ", tapLayout);
                        }
                        tapLayout.SetTapPool(tapPool);
                    }
                }
            }
        }

        /// <summary>
        /// Lists the layouts of one module that share a mix valve group id.
        /// </summary>
        internal List<TapLayout> GetTapLayoutsForValveGroup(short moduleNr, int mixValveGroupId)
        {
            return GetReservoir().GetSmartProducts(moduleNr).Where(x => x.MixValveGroupId == mixValveGroupId).ToList();
        }

        /// <summary>
        /// Matches tap pools by DBKey within the tap pool's module.
        /// </summary>
        internal List<TapLayout> GetTapLayouts(TapPool tapPool)
        {
            return GetReservoir().GetSmartProducts(tapPool.ModuleNr).Where(x => x.TapPool != null && x.TapPool.DBKey.Equals(tapPool.DBKey)).ToList();
        }

        /// <summary>
        /// Matches valves by Id, not by DBKey; only layouts with a tap pool add an entry.
        /// </summary>
        internal List<TapPool> GetTapPools(Valve valve)
        {
            List<TapPool> tapPools = new List<TapPool>();
            IEnumerable<TapLayout> taplayout = GetReservoir().GetSmartProducts(valve.ModuleNr).Where(x => x.Valve != null && x.Valve.Id == valve.Id);
            if (tapPools != null)
            {
                foreach (TapLayout tapLayout in taplayout)
                {
                    if (tapLayout.TapPool != null)
                    {
                        tapPools.Add(tapLayout.TapPool);
                    }
                }
            }
            return tapPools;
        }

        /// <summary>
        /// Gathers the layouts of the counter's module that hold this counter and a tap pool;
        /// TheOneLayout takes the first and logs when there are several.
        /// </summary>
        internal TapPool GetTapPool(FlowCounter flowCounter)
        {
            List<TapLayout> tapLayouts = new List<TapLayout>();
            foreach (TapLayout tapLayout in GetReservoir().GetSmartProducts(flowCounter.ModuleNr))
            {
                if (flowCounter != null && tapLayout.FlowCounter != null
                    && tapLayout.TapPool != null && tapLayout.FlowCounter.DBKey.Equals(flowCounter.DBKey))
                {
                    tapLayouts.Add(tapLayout);
                }
            }
            TapLayout results = TheOneLayout(tapLayouts);
            if (results == null)
            {
                return null;
            }
            return results.TapPool;
        }

        /// <summary>
        /// Load pass for valves: an empty DBKey drops the reference. A found valve gets the
        /// layout's MixValveGroupId and replaces the reference; a missing one is logged and the
        /// key-only reference stays.
        /// </summary>
        internal void SetValves(ValveReservoir valveReservoir)
        {
            foreach (short moduleNr in GetReservoir().GetModuleNumbers())
            {
                foreach (TapLayout tapLayout in GetReservoir().GetSmartProducts(moduleNr))
                {
                    if (tapLayout.Valve != null)
                    {
                        if (tapLayout.Valve.DBKey.IsEmpty)
                        {
                            tapLayout.SetValve(null);
                            continue;
                        }
                        Valve valve = valveReservoir.GetSmartProduct(tapLayout.Valve.DBKey, true);
                        if (valve == null)
                        {
                            LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "Valve konnte nicht geladen werden für ", tapLayout);
                        }
                        else
                        {
                            valve._TapLayoutValveGroup = tapLayout.MixValveGroupId;
                            tapLayout.SetValve(valve);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// First layout of the module whose valve DBKey matches, or null; CleanUp keeps a valve on
        /// at most one layout.
        /// </summary>
        internal TapLayout GetTapLayout(Valve valve)
        {
            List<TapLayout> tapLayout = GetReservoir().GetSmartProducts(valve.ModuleNr).FindAll(x => x.Valve != null && x.Valve.DBKey.Equals(valve.DBKey));
            if (tapLayout.Count == 0)
            {
                return null;
            }
            return tapLayout[0];
        }

        /// <summary>
        /// A valve without a layout gets a new one with Id int.MinValue, the valve's group and the
        /// default type for its valve type. It is not added to the reservoir, and no valve is set
        /// on it here.
        /// </summary>
        internal TapLayout GetOrCreateTapLayout(Valve valve)
        {
            TapLayout result = GetTapLayout(valve);
            if (result != null)
            {
                return result;
            }
            return new TapLayout(valve.ModuleNr)
            {
                Id = int.MinValue,
                MixValveGroupId = valve._TapLayoutValveGroup,
                Type = MuxValve.GetDefaultTapLayoutType(valve.Type)
            };
        }

        /// <summary>
        /// Valves of all layouts in the module whose flow counter has the same Id.
        /// </summary>
        internal List<Valve> GetValves(FlowCounter flowCounter)
        {
            List<Valve> valves = new List<Valve>();
            IEnumerable<TapLayout> taplayout = GetReservoir().GetSmartProducts(flowCounter.ModuleNr).Where(x => x.FlowCounter != null && x.FlowCounter.Id == flowCounter.Id);
            if (valves != null)
            {
                foreach (TapLayout tapLayout in taplayout)
                {
                    if (tapLayout.Valve != null)
                    {
                        valves.Add(tapLayout.Valve);
                    }
                }
            }
            return valves;
        }

        /// <summary>
        /// Valves of all layouts in the module whose tap pool has the same Id.
        /// </summary>
        internal List<Valve> GetValves(TapPool tapPool)
        {
            List<Valve> valves = new List<Valve>();
            IEnumerable<TapLayout> taplayout = GetReservoir().GetSmartProducts(tapPool.ModuleNr).Where(x => x.TapPool != null && x.TapPool.Id == tapPool.Id);
            if (valves != null)
            {
                foreach (TapLayout tapLayout in taplayout)
                {
                    if (tapLayout.Valve != null)
                    {
                        valves.Add(tapLayout.Valve);
                    }
                }
            }
            return valves;
        }

        /// <summary>
        /// Counts layouts referencing the indicator by DBKey whose indicator sits on a CAN node of
        /// type DLST_MODULE_6; layouts with no node are skipped.
        /// </summary>
        internal int CountEmptyindicatorUsedinDLST(EmptyIndicator emptyIndicator)
        {
            int nUsed = 0;
            foreach (var item in GetReservoir().GetSmartProducts(emptyIndicator.ModuleNr))
            {
                if (item.EmptyIndicator != null && item.EmptyIndicator.CanNode != null && item.EmptyIndicator.CanNode.Type == CanNodeTypeEnum.DLST_MODULE_6 && item.EmptyIndicator.DBKey.Equals(emptyIndicator.DBKey))
                {
                    nUsed++;
                }
            }
            return nUsed;
        }

        /// <summary>
        /// Load pass for empty indicators. An indicator Id of int.MinValue, not an empty key, drops
        /// the reference, since such an indicator was never stored. A found one replaces the
        /// reference; a missing one is logged and left as is.
        /// </summary>
        internal void SetEmptyIndicator(EmptyIndicatorReservoir emptyIndicatorReservoir)
        {
            foreach (short moduleNr in GetReservoir().GetModuleNumbers())
            {
                foreach (TapLayout tapLayout in GetReservoir().GetSmartProducts(moduleNr))
                {
                    if (tapLayout.EmptyIndicator != null)
                    {
                        if (tapLayout.EmptyIndicator.Id == int.MinValue)
                        {
                            tapLayout.SetEmptyIndicator(null);
                            continue;
                        }
                        EmptyIndicator emptyIndicator = emptyIndicatorReservoir.GetSmartProduct(tapLayout.EmptyIndicator.DBKey, true);
                        if (emptyIndicator == null)
                        {
                            LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "EmptyIndicator konnte nicht geladen werden für ", tapLayout);
                        }
                        else
                        {
                            tapLayout.SetEmptyIndicator(emptyIndicator);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the indicator of the first layout whose valve has the same Id; null for a null
        /// valve or no match.
        /// </summary>
        internal EmptyIndicator GetEmptyIndicator(Valve valve)
        {
            if (valve == null)
            {
                return null;
            }
            TapLayout tapLayout = GetReservoir().GetSmartProducts(valve.ModuleNr).Find(x => x.Valve != null && x.Valve.Id == valve.Id);
            if (tapLayout != null)
            {
                return tapLayout.EmptyIndicator;
            }
            return null;
        }

        /// <summary>
        /// Same as the valve overload, matching the flow counter by Id.
        /// </summary>
        internal EmptyIndicator GetEmptyIndicator(FlowCounter flowCounter)
        {
            if (flowCounter == null)
            {
                return null;
            }

            TapLayout tapLayout = GetReservoir().GetSmartProducts(flowCounter.ModuleNr).Find(x => x.FlowCounter != null && x.FlowCounter.Id == flowCounter.Id);
            if (tapLayout != null)
            {
                return tapLayout.EmptyIndicator;
            }
            return null;
        }

        /// <summary>
        /// All layouts of the indicator's module that reference it by DBKey.
        /// </summary>
        internal List<TapLayout> GetTapLayouts(EmptyIndicator emptyIndicator)
        {
            return GetReservoir().GetSmartProducts(emptyIndicator.ModuleNr).Where(x => x.EmptyIndicator != null && x.EmptyIndicator.DBKey.Equals(emptyIndicator.DBKey)).ToList();
        }

        /// <summary>
        /// All layouts of the counter's module that reference it by DBKey; the other flow counter
        /// lookups build on this list.
        /// </summary>
        internal List<TapLayout> GetTapLayouts(FlowCounter flowCounter)
        {
            return GetReservoir().GetSmartProducts(flowCounter.ModuleNr).Where(x => x.FlowCounter != null && x.FlowCounter.DBKey.Equals(flowCounter.DBKey)).ToList();
        }

        /// <summary>
        /// Returns the first layout of the flow counter. Later layouts are not used; a serious
        /// error is logged when one of them gives a different flow counter mode than the first.
        /// </summary>
        internal TapLayout GetTapLayoutFirst(FlowCounter flowCounter)
        {
            TapLayout foundFirstTapLayout = null;
            foreach (TapLayout tapLayout in GetTapLayouts(flowCounter))
            {
                if (foundFirstTapLayout == null)
                {
                    foundFirstTapLayout = tapLayout;
                }
                else
                {
                    // Wenn sich der FlowCounterMode unterscheidet darf der DFZ offensichtlich
                    // nicht genutzt werden. Dann eine Meldung ausgeben
                    if (MuxTaplayout.GetFlowCounterMode(foundFirstTapLayout.Type) != MuxTaplayout.GetFlowCounterMode(tapLayout.Type))
                    {
                        // Mehrfach benutzung des DFZ FlowCounter ist nicht mehr zulässig
                        // wird wird das erste gefunden Layout reportet wird der restliche ignoriert
                        LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "Der DFZ wird mehrfach genutz, der FlowCounterMode ist aber veschieden? Das kann nicht sein! " + foundFirstTapLayout.GetTechnicalDescription());
                    }
                }
            }
            return foundFirstTapLayout;
        }

        /// <summary>
        /// A valve, when given, decides alone. Without one the layouts of the flow counter are
        /// used: none gives null, one gives it, and with several the first is returned with a
        /// warning.
        /// </summary>
        internal TapLayout GetTapLayout(FlowCounter flowCounter, Valve valve)
        {
            if (valve != null)
            {
                return GetTapLayout(valve);
            }
            List<TapLayout> results = GetTapLayouts(flowCounter);
            if (results.Count == 0)
            {
                return null;
            }
            if (results.Count == 1)
            {
                return results[0];
            }
            LogWriter.Instance.Log(MessageType.WARNING, "es wurde nur ein Layout erwartet, aber mehrere gefunden für:", flowCounter);
            return results[0];
        }

        /// <summary>
        /// Load pass for flow counters: an empty DBKey drops the reference, a found counter
        /// replaces it, and a missing one is logged and left as is.
        /// </summary>
        internal void SetFlowCounter(FlowCounterReservoir flowCounterReservoir)
        {
            foreach (short moduleNr in GetReservoir().GetModuleNumbers())
            {
                foreach (TapLayout tapLayout in GetReservoir().GetSmartProducts(moduleNr))
                {
                    if (tapLayout.FlowCounter != null)
                    {
                        if (tapLayout.FlowCounter.DBKey.IsEmpty)
                        {
                            tapLayout.SetFlowCounter(null);
                            continue;
                        }
                        FlowCounter flowCounter = flowCounterReservoir.GetSmartProduct(tapLayout.FlowCounter.DBKey, true);
                        if (flowCounter == null)
                        {
                            LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "FlowCounter konnte nicht geladen werden für ", tapLayout);
                        }
                        else
                        {
                            tapLayout.SetFlowCounter(flowCounter);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The mode comes from the type of the first layout holding this counter by Id; a counter
        /// with no layout stays NOT_ASSIGNED.
        /// </summary>
        internal FlowCounterModeEnum GetFlowCounterMode(FlowCounter flowCounter)
        {
            //Take the default as the last result so we have to check only in the case of failure
            FlowCounterModeEnum result = FlowCounterModeEnum.NOT_ASSIGNED;
            TapLayout tapLayout = GetReservoir().GetSmartProducts(flowCounter.ModuleNr).Find(x => x.FlowCounter != null && x.FlowCounter.Id == flowCounter.Id);
            if (tapLayout != null)
            {
                result = MuxTaplayout.GetFlowCounterMode(tapLayout.Type);
            }
            return result;
        }

        /// <summary>
        /// Flow counters of all layouts whose tap pool has the same Id; layouts without a counter
        /// add nothing.
        /// </summary>
        internal List<FlowCounter> GetFlowCounters(TapPool tapPool)
        {
            List<FlowCounter> flowCounters = new List<FlowCounter>();
            IEnumerable<TapLayout> taplayout = GetReservoir().GetSmartProducts(tapPool.ModuleNr).Where(x => x.TapPool != null && x.TapPool.Id == tapPool.Id);
            if (flowCounters != null)
            {
                foreach (TapLayout tapLayout in taplayout)
                {
                    if (tapLayout.FlowCounter != null)
                    {
                        flowCounters.Add(tapLayout.FlowCounter);
                    }
                }
            }
            return flowCounters;
        }

        /// <summary>
        /// With checkValve false every layout of the module adds its flow counter, so the list can
        /// hold null entries for layouts without one; with checkValve true only layouts with a
        /// valve add theirs.
        /// </summary>
        internal List<FlowCounter> GetFlowCounters(short moduleNr, bool checkValve)
        {
            List<FlowCounter> flowCounters = new List<FlowCounter>();
            foreach (TapLayout tapLayout in GetReservoir().GetSmartProducts(moduleNr))
            {
                if (!checkValve || (tapLayout.Valve != null))
                {
                    flowCounters.Add(tapLayout.FlowCounter);
                }
            }
            return flowCounters;
        }

        /// <summary>
        /// Load pass for mix articles: an empty DBKey drops the reference, a found article replaces
        /// it, and a missing one is logged and left as is.
        /// </summary>
        internal void SetMixArticles(DrinkArticleReservoir drinkarticleReservoir)
        {
            foreach (short moduleNr in GetReservoir().GetModuleNumbers())
            {
                foreach (TapLayout tapLayout in GetReservoir().GetSmartProducts(moduleNr))
                {
                    if (tapLayout.MixArticle != null)
                    {
                        if (tapLayout.MixArticle.DBKey.IsEmpty)
                        {
                            tapLayout.SetMixArticle(null);
                            continue;
                        }
                        DrinkArticle drinkArticle = drinkarticleReservoir.GetSmartProduct(tapLayout.MixArticle.DBKey, true);
                        if (drinkArticle == null)
                        {
                            LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "DrinkArticle konnte nicht geladen werden für ", tapLayout);
                        }
                        else
                        {
                            tapLayout.SetMixArticle(drinkArticle);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// With neither valve nor tap pool nothing is searched and null is returned.
        /// </summary>
        internal TapLayout GetTapLayout(FlowCounter flowCounter, Valve valve, TapPool tapPool)
        {
            //AIR-302: Mehrfach benutzung des DFZ FlowCounter ist nicht mehr zulässig
            if (valve == null && tapPool == null)
            {
                return null;
            }
            List<TapLayout> results = GetTapLayouts(flowCounter);
            if (results.Count == 0)
            {
                return null;
            }
            TapLayout result = null;
            // Three rules, each for one combination of arguments: valve and tap pool must both
            // match; a tap pool alone must match; a valve alone matches a layout that has no valve
            // but has a tap pool. The last match wins, and ChkErrorMessage logs each match after
            // the first.
            foreach (TapLayout tapLayout in results)
            {
                if (valve != null && tapPool != null && tapLayout.Valve != null
                    && tapLayout.TapPool != null && valve.DBKey.Equals(tapLayout.Valve.DBKey) && tapPool.DBKey.Equals(tapLayout.TapPool.DBKey))
                {
                    ChkErrorMessage(flowCounter, result, valve, tapPool);
                    result = tapLayout;
                }
                if (valve == null && tapPool != null && tapLayout.TapPool != null && tapPool.DBKey.Equals(tapLayout.TapPool.DBKey))
                {
                    ChkErrorMessage(flowCounter, result, valve, tapPool);
                    result = tapLayout;
                }
                if (valve != null && tapPool == null && tapLayout.Valve == null && tapLayout.TapPool != null)
                {
                    ChkErrorMessage(flowCounter, result, valve, tapPool);
                    result = tapLayout;
                }
            }
            return result;
        }

        /// <summary>
        /// Module number comes from the valve when given, else from the flow counter. Only layouts
        /// of the given type count; the given counter and valve must match by DBKey, and a null
        /// argument is not compared.
        /// </summary>
        internal TapLayout GetTapLayout(TapLayoutTypeEnum tapLayoutTypeEnum, FlowCounter flowCounter, Valve valve)
        {
            if (flowCounter == null && valve == null)
            {
                return null;
            }
            List<TapLayout> results = new List<TapLayout>();
            short moduleNr = 0;
            if (flowCounter != null)
            {
                moduleNr = flowCounter.ModuleNr;
            }
            if (valve != null)
            {
                moduleNr = valve.ModuleNr;
            }
            foreach (TapLayout tapLayout in GetReservoir().GetSmartProducts(moduleNr))
            {
                if (tapLayout.Type == tapLayoutTypeEnum)
                {
                    if (flowCounter != null && valve != null
                        && tapLayout.Valve != null && tapLayout.FlowCounter != null && flowCounter.DBKey.Equals(tapLayout.FlowCounter.DBKey) && valve.DBKey.Equals(tapLayout.Valve.DBKey)
                        )
                    {
                        results.Add(tapLayout);
                    }
                    if (flowCounter != null && valve == null
                        && tapLayout.FlowCounter != null && flowCounter.DBKey.Equals(tapLayout.FlowCounter.DBKey)
                        )
                    {
                        results.Add(tapLayout);
                    }
                    if (flowCounter == null && valve != null
                        && tapLayout.Valve != null && valve.DBKey.Equals(tapLayout.Valve.DBKey)
                        )
                    {
                        results.Add(tapLayout);
                    }
                }
            }
            return TheOneLayout(results);
        }

        /// <summary>
        /// Picks one layout from a list: none gives null, one gives it, more gives the first with a
        /// serious error logged.
        /// </summary>
        private TapLayout TheOneLayout(List<TapLayout> results)
        {
            if (results.Count == 0)
            {
                return null;
            }
            if (results.Count == 1)
            {
                return results[0];
            }
            LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "Internes Problem: Es wurde mehr als ein TapLayout ermittelt obwohl nur eins erwartet war.");
            return results[0];
        }

        /// <summary>
        /// Logs only when result is already set, that is, when a second matching layout turns up;
        /// the first match logs nothing.
        /// </summary>
        private void ChkErrorMessage(FlowCounter flowCounter, TapLayout result, Valve valve, TapPool tapPool)
        {
            string valveText = "";
            if (valve != null)
            {
                valveText = valve.GetTechnicalDescription();
            }
            string tapPoolText = "";
            if (tapPool != null)
            {
                tapPoolText = tapPool.GetTechnicalDescription();
            }

            // AIR-302: Mehrfach benutzung des DFZ FlowCounter ist nicht mehr zulässig
            // bereits das erste gefunde Layout sollte gemeldet werden, wenn sich ein 
            // Ventil oder TapPool gefunden wurde und das erste Layout bereits vorhanden ist
            if (result != null)
            {
                string message = "Im Taplayout gibt es für den FlowCounter " + flowCounter.GetTechnicalDescription() + valveText + " " + tapPoolText + " mehr als ein Layout!";
                LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, message);
                LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, MessageType.ERROR_SERIOUS.ToString() + " " + message);
            }
        }
        
        /// <summary>
        /// Module number comes from the indicator when given, else from the flow counter. A match
        /// must hold both an indicator and a counter whose DBKeys equal the ones given.
        /// </summary>
        internal List<TapLayout> GetTapLayouts(EmptyIndicator emptyIndicator, FlowCounter flowCounter)
        {
            DBKey dBKeyFC = new DBKey();
            short moduleNr = 0;
            if (flowCounter != null)
            {
                dBKeyFC = flowCounter.DBKey;
                moduleNr = flowCounter.ModuleNr;
            }
            DBKey dBKeyEI = new DBKey();
            if (emptyIndicator != null)
            {
                dBKeyEI = emptyIndicator.DBKey;
                moduleNr = emptyIndicator.ModuleNr;
            }
            return GetReservoir().GetSmartProducts(moduleNr).Where(x => x.EmptyIndicator != null && x.EmptyIndicator.DBKey.Equals(dBKeyEI) && x.FlowCounter != null && x.FlowCounter.DBKey.Equals(dBKeyFC)).ToList();
        }

        /// <summary>
        /// A CAN node of this kind may carry at most one flow counter; with more, a warning is
        /// logged and null returned. An existing counter is looked up with its layout; without one,
        /// CrtHolzfass creates the counter.
        /// </summary>
        internal TapLayout GetOrCreateHolzfassTapLayout(CanNode canNode)
        {
            List<FlowCounter> flowCounters = GetDataLoader().GetFlowCounterCtl().GetFlowCounters(canNode);
            if (flowCounters.Count > 1)
            {
                LogWriter.Instance.Log(MessageType.WARNING, "Holzfass hat " + flowCounters.Count + " Durchflusszähler, erlaubt ist einer:", canNode);
                return null;
            }

            TapLayout tapLayout = null;
            FlowCounter flowCounter;
            if(flowCounters.Count == 1)
            {
                flowCounter = flowCounters[0];
                tapLayout = GetTapLayout(flowCounter, null);
            }
            else 
            {
                flowCounter = GetDataLoader().GetFlowCounterCtl().CrtHolzfass(canNode);
            }

            // Without a layout, a new TAP_POOL layout is built holding the counter and no tap
            // pool; it is not stored here, and its Id is not set here.
            if (tapLayout == null)
            {
                tapLayout = new TapLayout(canNode.ModuleNr);
                tapLayout.Type = TapLayoutTypeEnum.TAP_POOL;
                tapLayout.SetTapPool(null);
                tapLayout.SetFlowCounter(flowCounter);
            }
            return tapLayout;
        }

        internal TapLayout GetOrCreateHolzfassTapLayout(CanNode canNode, TapPool tapPool)
        {
            // Null from the single-argument overload, when the node has several counters, passes
            // through without setting the tap pool.
            TapLayout retTapLayout = GetOrCreateHolzfassTapLayout(canNode);
            retTapLayout?.SetTapPool(tapPool);
            return retTapLayout;
        }

        /// <summary>
        /// With no tap pool and no counter on the node there is nothing to save, which counts as
        /// success; false only when the node has too many counters.
        /// </summary>
        internal bool SaveHolzfassData(CircuitBoard circuitBoard, TapPool tapPool)
        {
            if (tapPool == null && GetDataLoader().GetFlowCounterCtl().GetFlowCounters(circuitBoard.CanNode).Count == 0)
            {
                return true;
            }

            TapLayout tapLayout = GetOrCreateHolzfassTapLayout(circuitBoard.CanNode, tapPool);
            if(tapLayout == null)
            {
                return false;
            }

            // With a tap pool, the tap pool and the flow counter are stored before the layout that
            // references them.
            if(tapLayout.TapPool != null)
            {
                GetDataLoader().GetTapPoolCtl(null).Alter(tapLayout.TapPool);
                GetDataLoader().GetFlowCounterCtl().Alter(tapLayout.FlowCounter);
                Alter(tapLayout);
            }
            else
            {
                // Without a tap pool the node's counter is deleted, and the layout is deleted only
                // if it has a key and is found in the reservoir.
                GetDataLoader().GetFlowCounterCtl().Delete(tapLayout.FlowCounter);
                if (!tapLayout.DBKeyIsEmpty() && GetReservoir().GetSmartProduct(tapLayout.DBKey, false) != null)
                {
                    Delete(tapLayout);
                }
            }
            return true;
        }

        /// <summary>
        /// Maps each layout type to its display text from Ausgabetexte; types without a case return
        /// "?".
        /// </summary>
        internal string GetTypeText(TapLayoutTypeEnum tapLayoutTypeEnum)
        {
            switch (tapLayoutTypeEnum)
            {
                case TapLayoutTypeEnum.TAP_POOL:
                    return Ausgabetexte.TapPool;
                case TapLayoutTypeEnum.MIX_MAIN_INGEDIENT:
                    return Ausgabetexte.TapLayoutTypeEnum_MIX_MAIN_INGEDIENT;
                case TapLayoutTypeEnum.MIX_ADDITION_DOSED:
                    return Ausgabetexte.TapLayoutTypeEnum_MIX_ADDITION_DOSED;
                case TapLayoutTypeEnum.MIX_ADDITION_MANUAL:
                    return Ausgabetexte.TapLayoutTypeEnum_MIX_ADDITION_MANUAL;
                case TapLayoutTypeEnum.MIX_MAIN_TAP_INGREDIENT:
                    return Ausgabetexte.TapLayoutTypeEnum_MIX_MAIN_TAP_INGREDIENT;
            }
            return "?";
        }
    }
}

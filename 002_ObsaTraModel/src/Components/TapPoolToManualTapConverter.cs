/*
 * Checks whether a tap-pool beverage line can become a manual tap, on its home module and on every
 * other module its valve is wired to, and then carries out the conversion. Analyze builds a
 * TapPoolConversionPlan with one TapPoolConversionModule per module, one TapPoolConversionKey per
 * key with its quantity, and text reasons that block the conversion. Execute takes that plan and
 * refuses a blocked or empty one. It builds converted copies of lines and keys in memory and
 * validates them. Only then does it save the valve, lines and keys, and finally deletes the
 * emptied tap pools.
 */
using System.Collections.Generic;
using System.Linq;
using ObsaTra.DataManager;
using ObsaTra.Model.Domain;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataCtl;
using ObsaTra.Model.Mux;

namespace ObsaTra.Model.Components
{
    /// <summary>
    /// Wandelt eine Zapfpool-Leitung in einen manuellen Zapfhahn (Modultyp zapfanlage) um.
    /// Alle an dem Zapfpool haengenden Tasten (auf jedem Modul) werden mit Anzahl/Menge der
    /// Zapfpool-Tasten in manuelle Zapfhaehne mit Mengenbegrenzung umgewandelt.
    /// </summary>
    class TapPoolToManualTapConverter
    {
        readonly TapLayoutCtl tapLayoutCtl;
        readonly ValveCtl valveCtl;
        readonly KeyCtl keyCtl;
        readonly DedicatedArticleCtl dedicatedArticleCtl;
        readonly TapPoolCtl tapPoolCtl;
        readonly DomainManager domainManager;

        /// <summary>
        /// All data controllers and the domain manager are fetched once here from the shared data
        /// loader and reused by Analyze and Execute.
        /// </summary>
        internal TapPoolToManualTapConverter()
        {
            DataLoader dataLoader = DataLoaderFactory.Instance.GetDataLoader();
            tapLayoutCtl = dataLoader.GetTapLayoutCtl();
            valveCtl = dataLoader.GetValveCtl();
            keyCtl = dataLoader.GetKeyCtl();
            dedicatedArticleCtl = dataLoader.GetDedicatedArticleCtl();
            tapPoolCtl = dataLoader.GetTapPoolCtl();
            domainManager = dataLoader.GetDomainManager();
        }

        /// <summary>
        /// Prueft die Umwandlung auf einem Modul (Stammmodul). Falls der Zapfpool laut Datenbank
        /// Leitungen auf weiteren Modulen hat, werden diese ebenfalls geprueft und bei der
        /// Umwandlung mit behandelt.
        /// </summary>
        internal TapPoolConversionPlan Analyze(TapLayout lineFromGrid)
        {
            TapPoolConversionPlan plan = new TapPoolConversionPlan();
            // The grid row is used only for its DBKey, and the checks run on the in-memory line
            // from the reservoir. A null argument is treated like a line that is not found.
            TapLayout lineInMem = lineFromGrid == null ? null : tapLayoutCtl.GetReservoir().GetSmartProduct(lineFromGrid.DBKey, true);
            if (lineInMem == null)
            {
                plan.BlockingReasons.Add(Ausgabetexte.MissingThing_i.Replace("{0}", Ausgabetexte.BeverageLine));
                return plan;
            }
            plan.MasterTapLayout = lineInMem;
            // Stamm-Leitung auf MUX-Tauglichkeit pruefen (Daueraktivierung, Alternativtyp, Ventil, Zaehler)
            if (!AddLineReasons(plan, lineInMem)) return plan;

            // Modulnummern: Default-Verdrahtungsmodul zuerst (dort sind Tasten und Zaehler)
            List<short> moduleNumbers = domainManager.GetModulesOf(lineInMem.Valve);
            // Remove drops the home module and Insert puts it at index 0, so modules 3, 1, 2 with
            // home module 2 become 2, 3, 1. In any unblocked plan, Modules[0] is therefore the
            // home module, which Execute relies on.
            moduleNumbers.Remove(lineInMem.ModuleNr);
            moduleNumbers.Insert(0, lineInMem.ModuleNr);

            foreach (short moduleNr in moduleNumbers)
            {
                // On other modules, the matching valve is looked up by the home valve's bus id and
                // number. A missing valve or line adds a reason naming the module and the loop
                // goes on, so all problems are collected in one pass.
                Valve valve = moduleNr == lineInMem.ModuleNr ? lineInMem.Valve : valveCtl.GetValveByBus(moduleNr, lineInMem.Valve.BusId, lineInMem.Valve.Number);
                TapLayout line = valve == null ? null : tapLayoutCtl.GetTapLayout(valve);
                if (line == null)
                {
                    plan.BlockingReasons.Add(Ausgabetexte.ConvertNotPossibleMissingInModule.Replace("{0}", lineInMem.DisplayMember).Replace("{1}", moduleNr.ToString()));
                    continue;
                }
                if (!AddLineReasons(plan, line)) continue;
                TapPoolConversionModule convModule = new TapPoolConversionModule(moduleNr, valve, line, line.TapPool);
                plan.Modules.Add(convModule);
                // A module whose line has no tap pool stays in the plan without keys, and Execute
                // skips it when deleting pools.
                if (convModule.TapPool != null) AddKeys(plan, convModule);
            }
            return plan;
        }

        /// <summary>
        /// Returns true when the line can be converted; otherwise it adds one reason and returns
        /// false. The second check pretends a flow counter exists: if the line passes then, the
        /// flow counter is the only obstacle and the no-flow-counter text is used, else the
        /// wrong-type text. {0} is the line name and {1} its module number.
        /// </summary>
        bool AddLineReasons(TapPoolConversionPlan plan, TapLayout tapLayout)
        {
            if (MuxTaplayout.CanConvertPoolToManualTap(tapLayout.Type, tapLayout.Valve?.Type, tapLayout.FlowCounter != null)) return true;
            string reason = MuxTaplayout.CanConvertPoolToManualTap(tapLayout.Type, tapLayout.Valve?.Type, true)
                          ? Ausgabetexte.ConvertNotPossibleNoFlowCounter
                          : Ausgabetexte.ConvertNotPossibleWrongType;
            plan.BlockingReasons.Add(reason.Replace("{0}", tapLayout.DisplayMember).Replace("{1}", tapLayout.ModuleNr.ToString()));
            return false;
        }

        void AddKeys(TapPoolConversionPlan plan, TapPoolConversionModule module)
        {
            // A tap pool feeding more than one line blocks the plan, and its keys are not examined
            // at all.
            int lineCount = tapLayoutCtl.GetTapLayouts(module.TapPool).Count;
            if (lineCount > 1)
            {
                plan.BlockingReasons.Add(Ausgabetexte.ConvertNotPossibleTapPoolMultipleLines.Replace("{0}", module.TapPool.DisplayMember).Replace("{1}", lineCount.ToString()));
                return;
            }
            // Keys returned more than once with the same DBKey are reduced to their first
            // occurrence, so each key yields at most one entry or one reason.
            List<Key> keys = keyCtl.GetKeys(module.TapPool, dedicatedArticleCtl.GetReservoir()).GroupBy(x => x.DBKey).Select(x => x.First()).ToList();
            foreach (Key key in keys)
            {
                if (key.Type != KeyTypeEnum.TAPPOOL)
                {
                    plan.BlockingReasons.Add(Ausgabetexte.InvalidThing.Replace("{0}", GetKeyLabel(key) + " (" + Util.EnumTranslate(key.Type) + ")"));
                    continue;
                }
                // The key must be linked to this pool alone; a key with more than one pool blocks
                // the plan.
                if (dedicatedArticleCtl.GetTapPools(key).Count > 1)
                {
                    plan.BlockingReasons.Add(Ausgabetexte.ConvertNotPossibleKeyMultiplePools.Replace("{0}", GetKeyLabel(key)));
                    continue;
                }
                // The quantity limit comes from the key's dedicated article for the pool's drink
                // article. A missing article counts as 0 ml, and any value up to 0 blocks the key.
                DedicatedArticle dedicatedArticle = dedicatedArticleCtl.GetDedicatedArticle(key, module.TapPool.DrinkArticle);
                int amountMl = dedicatedArticle == null ? 0 : dedicatedArticle.Amount;
                if (amountMl <= 0)
                {
                    plan.BlockingReasons.Add(GetKeyLabel(key) + ": " + Ausgabetexte.NoAmount);
                    continue;
                }
                module.Keys.Add(new TapPoolConversionKey(key, amountMl));
            }
        }

        /// <summary>
        /// Fuehrt die geprueften Umwandlungen durch. Liefert true, wenn alle Module umgewandelt wurden.
        /// </summary>
        internal bool Execute(TapPoolConversionPlan plan, TaltanorMessageContainer messages)
        {
            // This also catches a plan whose line could not be found, since it has a reason and no
            // modules.
            if (plan == null || plan.IsBlocked || plan.Modules.Count == 0)
            {
                messages.Add(MessageType.ERROR, Ausgabetexte.ConvertToManualTapNotPossible);
                return false;
            }
            TapLayoutTypeEnum targetLineType = TapLayoutTypeEnum.MIX_MAIN_TAP_INGREDIENT;
            TapPoolConversionModule firstModule = plan.Modules[0];
            // One target valve and one mix valve group, both derived from the home module, are
            // shared by the lines of all modules. int.MinValue marks that no group was found.
            Valve targetValve = CreateTargetValve(firstModule.Valve);
            int groupId = valveCtl.GetDefaultMixValveGroup(targetValve, targetLineType, firstModule.TapLayout, null);
            if (groupId == int.MinValue)
            {
                messages.Add(MessageType.ERROR, firstModule.TapLayout.DisplayMember, Ausgabetexte.InvalidThing.Replace("{0}", Ausgabetexte.ValveGroup), "");
                return false;
            }

            Dictionary<short, TapLayout> targetLineByModule = new Dictionary<short, TapLayout>();
            List<KeyComponentsAssembly> keyAssemblies = new List<KeyComponentsAssembly>();
            foreach (TapPoolConversionModule module in plan.Modules)
            {
                // Each target line is a clone, so nothing in memory changes before saving. It gets
                // the manual-tap type, no tap pool, the shared group and a retyped valve copy, so
                // that key conversion and validation see the final state.
                TapLayout targetLine = TapLayout.Clone(module.TapLayout);
                targetLine.Type = targetLineType;
                targetLine.SetTapPool(null);
                targetLine.MixValveGroupId = groupId;
                targetLine.SetValve(CreateTargetValve(module.Valve));
                targetLineByModule.Add(module.ModuleNr, targetLine);

                foreach (TapPoolConversionKey convKey in module.Keys)
                {
                    KeyComponentsAssembly assy = new KeyComponentsAssembly(Key.Clone(convKey.Key));
                    // A key that cannot be converted is reported and left out. A key that converts
                    // but fails validation is reported and still kept in the list, because the
                    // error check after the loop stops saving anyway.
                    if (!assy.ConvertPoolKeyToTapKey(targetLine, convKey.AmountMl))
                    {
                        messages.Add(MessageType.ERROR, convKey.Key.GetTechnicalDescription(), Ausgabetexte.InvalidThing.Replace("{0}", GetKeyLabel(convKey.Key)), "");
                        continue;
                    }
                    TaltanorMessageContainer keyMessages = assy.Validate(false);
                    if (keyMessages.HasError())
                        messages.Add(MessageType.ERROR, GetKeyLabel(convKey.Key) + ": " + keyMessages.GetMessageErrorWarning(false, 5));
                    keyAssemblies.Add(assy);
                }
            }
            // HasError looks at the whole container, so an error the caller put in before this
            // call also prevents saving. Saving runs in a fixed order (valve, lines, keys, tap
            // pools) and stops at the first failed write without undoing earlier writes.
            if (messages.HasError()) return false;

            // ---- Speichern: Ventil, Leitungen, Tasten, dann Zapfpools loeschen ----
            if (!valveCtl.Update(targetValve, targetValve.DBKey))
                return Fail(messages, "Ventil", targetValve);
            foreach (TapPoolConversionModule module in plan.Modules)
            {
                TapLayout targetLine = targetLineByModule[module.ModuleNr];
                // Only the home module's retyped valve is written above; before saving, each line
                // is pointed back to its module's own valve object.
                targetLine.SetValve(module.Valve);
                if (!tapLayoutCtl.Update(targetLine, targetLine.DBKey))
                    return Fail(messages, "Getränkeleitung", targetLine);
            }
            foreach (KeyComponentsAssembly assy in keyAssemblies)
            {
                if (!assy.SaveData()) return Fail(messages, "Taste", assy.Key);
            }
            // Deletion runs last, after lines and keys have been saved without the pool. A pool
            // that still has lines or keys attached is logged, kept and reported as a warning, and
            // Execute still returns true.
            foreach (TapPoolConversionModule module in plan.Modules.Where(x => x.TapPool != null))
            {
                // Sicherheitsnetz: der Zapfpool darf erst geloescht werden, wenn nichts mehr daran haengt
                if (tapLayoutCtl.GetTapLayouts(module.TapPool).Count > 0 || keyCtl.GetKeys(module.TapPool, dedicatedArticleCtl.GetReservoir()).Count > 0)
                {
                    LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "#5663: Zapfpool wird nicht gelöscht, es hängen noch Leitungen oder Tasten daran: ", module.TapPool);
                    messages.Add(MessageType.WARNING, module.TapPool.DisplayMember, Ausgabetexte.ConvertTapPoolNotDeleted, "");
                    continue;
                }
                if (!tapPoolCtl.Delete(module.TapPool)) return Fail(messages, "Zapfpool", module.TapPool);
            }
            LogWriter.Instance.Log(MessageType.INFO, "#5663: Zapfpool-Leitung " + plan.MasterTapLayout.DisplayMember + " in Manuellen Zapfhahn umgewandelt, " +
                plan.GetKeyCount() + " Tasten, Module " + string.Join(", ", plan.GetModuleNumbers()));
            return true;
        }

        /// <summary>
        /// Ziel-Ventil: Kopie des Ventils mit dem Standard-Ventiltyp fuer den manuellen Zapfhahn.
        /// Die Ventilnummer bleibt erhalten (im Modul eindeutig).
        /// </summary>
        static Valve CreateTargetValve(Valve valve)
        {
            // The clone keeps the valve's identity. Only the type is replaced, by the default
            // valve type for a manual-tap ingredient line, and the CAN node is set again from the
            // source valve.
            Valve target = Valve.Clone(valve);
            target.Type = MuxBeverageLine.GetDefaultValveType(TapLayoutTypeEnum.MIX_MAIN_TAP_INGREDIENT, true);
            target.SetCanNode(valve.CanNode);
            return target;
        }

        /// <summary>
        /// Logs the failed saving phase with the object, adds a user error with its technical
        /// description and returns false, so callers can end with return Fail(...).
        /// </summary>
        static bool Fail(TaltanorMessageContainer messages, string phase, SmartProduct smartProduct)
        {
            LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "#5663: Umwandlung abgebrochen beim Speichern (" + phase + "): ", smartProduct);
            messages.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), Ausgabetexte.ConvertToManualTapFailed, "");
            return false;
        }

        internal static string GetKeyLabel(Key key)
        {
            // An empty description falls back to the drink article name, which may be null. The
            // label is the module word and number, a comma, the key number string, then that text.
            string keyDesc = string.IsNullOrEmpty(key.Description) ? key.DrinkArticle?.Name : key.Description;
            return Ausgabetexte.Modul + " " + key.ModuleNr + ", " + key.GetDisplayKeyNumberString() + " " + keyDesc;
        }
    }

    /// <summary>Ergebnis der Pruefung: umwandelbare Module + Gruende, falls nicht moeglich.</summary>
    class TapPoolConversionPlan
    {
        /// <summary>
        /// The line checked first, used by Execute only for the final log entry.
        /// </summary>
        internal TapLayout MasterTapLayout { get; set; }
        internal List<TapPoolConversionModule> Modules { get; } = new List<TapPoolConversionModule>();
        internal List<string> BlockingReasons { get; } = new List<string>();
        /// <summary>
        /// Any single reason blocks the whole plan, and Execute converts nothing then.
        /// </summary>
        internal bool IsBlocked => BlockingReasons.Count != 0;

        internal List<short> GetModuleNumbers() => Modules.Select(x => x.ModuleNr).ToList();
        internal int GetKeyCount() => Modules.Sum(x => x.Keys.Count);
    }

    /// <summary>
    /// Per-module data from Analyze: the module's valve, line and tap pool (which may be null),
    /// plus the keys AddKeys accepted.
    /// </summary>
    class TapPoolConversionModule
    {
        internal short ModuleNr { get; }
        internal Valve Valve { get; }
        internal TapLayout TapLayout { get; }
        internal TapPool TapPool { get; }
        internal List<TapPoolConversionKey> Keys { get; } = new List<TapPoolConversionKey>();

        internal TapPoolConversionModule(short moduleNr, Valve valve, TapLayout tapLayout, TapPool tapPool)
        {
            ModuleNr = moduleNr;
            Valve = valve;
            TapLayout = tapLayout;
            TapPool = tapPool;
        }
    }

    class TapPoolConversionKey
    {
        internal Key Key { get; }
        /// <summary>
        /// Quantity limit in millilitres, always above 0 because AddKeys skips any other key.
        /// </summary>
        internal int AmountMl { get; }
        internal TapPoolConversionKey(Key key, int amountMl)
        {
            Key = key;
            AmountMl = amountMl;
        }
    }
}

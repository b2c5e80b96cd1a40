/*
 * Builds a mixing recipe out of a flat list of MixSequence records by grouping them into
 * MixRecipeStep objects, where each step holds a main product or a pause plus the admixtures and
 * coupled sequences attached to it. Both constructors and ResetData feed the sequences, sorted by
 * SequenceNumber, through Add. Add either opens a new step numbered one above the current maximum
 * or attaches the sequence to the last non-empty step. Remove, ChangeType, CleanUp and
 * SetStepNumbers edit that step list and keep it consistent. GetFlatMixSequence and
 * GetSequencesInStepOrder flatten the steps back into a list, and the amount methods sum or
 * rescale the millilitre values. Problems found while building the steps are collected in
 * TaltanorMsgContainer.
 */
using ObsaTra.DataManager;
using ObsaTra.Model.Data;
using ObsaTra.Model.Mux;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObsaTra.Model.Components
{
    /// <summary>
    /// Two recipes are equal when their step lists match. The hash is built from the same mutable
    /// list, so a recipe changed after being put into a hashed collection will no longer be found
    /// there.
    /// </summary>
    public class MixRecipe : IEquatable<MixRecipe>
    {
        //Gesammelte Mix.-Datensätze und Fehlermeldungen raus packen
        private readonly List<MixRecipeStep> mixRecipeSteps;

        #region Properties  .............................................
        /// <summary>
        /// enthält die für diesen Zapfungsauftrag gesammelten Meldungen
        /// </summary>
        public TaltanorMessageContainer TaltanorMsgContainer { get; set; }
        #endregion Properties  ...........................................
        #region Konstruktor  .............................................................

        /// <summary>
        /// zum Sammeln der MixData während einer Mischung/Zapfung
        /// wird die Prio aller MixSequenzen aktualisiert!
        /// Fehlermeldungen gehen ins Log!!
        /// </summary>
        /// <param name="mixSequences"></param>
        public MixRecipe(List<MixSequence> mixSequences)
        {
            // The step list must exist before the loop below, because Add reads it through
            // GetMaxRecipeStep and GetLastSequenceStep.
            mixRecipeSteps = new List<MixRecipeStep>();
            TaltanorMsgContainer = new TaltanorMessageContainer("MixRecipe");

            // Sorting by SequenceNumber matters because Add attaches admixtures and coupled
            // sequences to whatever step was built last, so each main product must arrive before
            // the sequences that belong to it.
            foreach (MixSequence mixSequence in mixSequences.OrderBy(x => x.SequenceNumber))
            {
                // newSequence is false while loading, so a sequence that fails validation is still
                // attached to the last step by AddIfNotNewSequence instead of being dropped. Only
                // the warning or error message is recorded.
                Add(mixSequence, int.MinValue, false, TaltanorMsgContainer);
            }

            // Only this constructor logs the collected problems. The other constructor leaves them
            // in TaltanorMsgContainer for the caller to read.
            if (TaltanorMsgContainer.HasErrorOrWarning())
            {
                LogWriter.Instance.Log(MessageType.ERROR_SERIOUS,
                  TaltanorMsgContainer.GetMessageErrorWarning(false, int.MaxValue));

            }
        }

        /// <summary>
        /// zum Sammeln der MixData während einer Mischung/Zapfung
        /// wird die Prio aller MixSequenzen aktualisiert!
        /// </summary>
        /// <param name="mixSequences"></param>
        public MixRecipe(List<MixSequence> mixSequences, TaltanorMessageContainer taltanorMessage)
        {
            // The messages passed in are merged into a fresh container named "MixRecipe", so
            // messages from building the steps are added next to the caller's earlier ones.
            TaltanorMsgContainer = new TaltanorMessageContainer("MixRecipe");
            TaltanorMsgContainer.Add(taltanorMessage, true);

            mixRecipeSteps = new List<MixRecipeStep>();

            foreach (MixSequence mixSequence in mixSequences.OrderBy(x => x.SequenceNumber))
            {
                Add(mixSequence, int.MinValue, false, TaltanorMsgContainer);
            }
        }
        #endregion Konstruktor  ...........................................
        #region Interface: IEquatable<MixRecipe> .............
        public bool Equals(MixRecipe other)
        {
            if (other == null) return false;

            // A reference match short-circuits the element-wise list comparison.
            if (this == other)
            {
                return true;
            }
            else
            {
                return Util.ListEquals(mixRecipeSteps, other.mixRecipeSteps);
            }
        }
        #endregion Interface: IEquatable<MixRecipe> .............

        public override int GetHashCode()
        {
            // The hash is combined from the current step list, so it changes whenever steps are
            // added, removed or modified.
            return HashCodeHelper.CombineList(mixRecipeSteps);
        }
        public override bool Equals(object obj)
        {
            return Equals(obj as MixRecipe);
        }

        internal static void RenumberSequences(List<MixSequence> mixSequences)
        {
            // An empty or null list is left as it is, so the Min call below never runs on nothing.
            if (mixSequences == null || mixSequences.Count == 0) return;


            //kleinster SequenceNumber finden
            int minNrSquence = mixSequences.Where(x => x.SequenceNumber >= 0).Select(x => x.SequenceNumber).DefaultIfEmpty().Min(); ;
            // Numbers are assigned in list order, starting at the smallest non-negative number
            // found; if no number is non-negative, DefaultIfEmpty makes the start 0. Example:
            // numbers 5, -1, 3 give a start of 3, so the three sequences become 3, 4, 5 in list
            // order, regardless of their old values.
            foreach (MixSequence mixSequence in mixSequences)
            {
                mixSequence.SetSequenceNumber(minNrSquence);
                minNrSquence++;
            }

        }
        /// <summary>
        /// The order inside each step is main product, admixtures, coupled sequences, then the
        /// pause, and empty steps are still visited. GetFlatMixSequence uses a different order
        /// (pause first) and skips empty steps.
        /// </summary>
        internal List<MixSequence> GetSequencesInStepOrder()
        {
            List<MixSequence> mixSequences = new List<MixSequence>();

            foreach (MixRecipeStep recipeStep in GetSteps())
            {
                // Admixtures and the pause may be null and are checked, but GetMainProductAdons is
                // passed to AddRange unchecked here.
                if (recipeStep.GetMainProduct() != null) mixSequences.Add(recipeStep.GetMainProduct());
                if (recipeStep.GetAdmixture() != null) mixSequences.AddRange(recipeStep.GetAdmixture());
                mixSequences.AddRange(recipeStep.GetMainProductAdons());
                if (recipeStep.GetPause() != null) mixSequences.Add(recipeStep.GetPause());
            }

            return mixSequences;
        }
        internal void ClearPulsingAmountsForPumpAdmixtures()
        {
            foreach (var item in GetSteps())
            {
                item.ClearPulsingAmountForPumpAdmixture();
            }
        }

        /// <summary>
        /// This rebuilds the steps from scratch with newSequence false, like the constructors.
        /// Messages are added to the existing TaltanorMsgContainer, which is not cleared first.
        /// </summary>
        public void ResetData(List<MixSequence> mixSequences)
        {
            mixRecipeSteps.Clear();
            foreach (MixSequence mixSequence in mixSequences.OrderBy(x => x.SequenceNumber))
            {
                Add(mixSequence, int.MinValue, false, TaltanorMsgContainer);
            }
        }

        //Main, Sande, Charge
        public MixSequence CrtNewMixSequence(Key key, TapLayout tapLayout, int defaultAmount, bool addMixtureAsMain)
        {
            // The new sequence is not yet stored (Id int.MinValue). PumpPowerPercent int.MinValue
            // is the same value CleanUp writes back when the effective pump power equals the
            // default.
            MixSequence mixSequence = new MixSequence(key.ModuleNr);
            mixSequence.Id = int.MinValue;
            mixSequence.SetKey(key);
            mixSequence.SetTapLayout(tapLayout);
            mixSequence.PumpPowerPercent = int.MinValue;
            mixSequence.FoamIntervalMs = 0;

            TapLayoutTypeEnum mixSequenceType = tapLayout.Type;
            // When addMixtureAsMain is true, a dosed or manual admixture layout is promoted to
            // MIX_MAIN_INGEDIENT. It then gets the main-product values below instead of a mix
            // ratio.
            if (mixSequenceType == TapLayoutTypeEnum.MIX_ADDITION_DOSED || mixSequenceType == TapLayoutTypeEnum.MIX_ADDITION_MANUAL)
            {//wenn bei einer Beimischung, die Beimischung von Hand ausgewählt wurde, dann als Hauptprodut hinzufügen
                if (addMixtureAsMain)
                {
                    mixSequenceType = TapLayoutTypeEnum.MIX_MAIN_INGEDIENT;
                }
            }
            mixSequence.SetMixSequenceType(mixSequenceType);

            // Only the main-ingredient branches take defaultAmount as the step amount. Admixtures
            // get step amount 0 with the valve's MixRatio and a fixed pulsing amount of 150. The
            // dosed and manual branches differ only in RinseAmountMl (int.MinValue versus 0). Any
            // other layout type gets StepAmountMl -1 and uses defaultAmount as PauseMs.
            switch (mixSequenceType)
            {
                case TapLayoutTypeEnum.MIX_MAIN_INGEDIENT:
                case TapLayoutTypeEnum.MIX_MAIN_TAP_INGREDIENT:
                    mixSequence.StepAmountMl = defaultAmount;
                    mixSequence.AdditionRatio = double.MinValue;
                    mixSequence.RinseAmountMl = 0;
                    mixSequence.ValvePulsingAmountMl = 0;
                    mixSequence.PauseMs = int.MinValue;
                    break;
                case TapLayoutTypeEnum.MIX_ADDITION_DOSED:
                    mixSequence.StepAmountMl = 0;
                    mixSequence.AdditionRatio = tapLayout.Valve.MixRatio;
                    mixSequence.RinseAmountMl = int.MinValue;
                    mixSequence.ValvePulsingAmountMl = 150;
                    mixSequence.PauseMs = int.MinValue;
                    break;

                case TapLayoutTypeEnum.MIX_ADDITION_MANUAL:
                    mixSequence.StepAmountMl = 0;
                    mixSequence.AdditionRatio = tapLayout.Valve.MixRatio;
                    mixSequence.RinseAmountMl = 0;
                    mixSequence.ValvePulsingAmountMl = 150;
                    mixSequence.PauseMs = int.MinValue;
                    break;

                default:
                    mixSequence.StepAmountMl = -1;
                    mixSequence.AdditionRatio = double.MinValue;
                    mixSequence.RinseAmountMl = 0;
                    mixSequence.ValvePulsingAmountMl = 0;
                    mixSequence.PauseMs = defaultAmount;
                    break;
            }
            return mixSequence;
        }

        /// <summary> Fügt ein neuen MixRecipeStep in die Liste oder hängt eine MixSequence an
        /// einen vorher angelegten MixRecipeStep dran</summary>
        /// <returns>wurde erfolgreich hinzugefügt</returns>
        public bool Add(MixSequence mixSequence, int mixSequenceAmount, bool newSequence, TaltanorMessageContainer taltanorMessage)
        {

            // A main product or pause always opens its own step numbered one above the highest
            // StepNr. With an empty list GetMaxRecipeStep returns 0, so the first step gets 1, and
            // only SetStepNumbers later renumbers from 0.
            if (MuxMixSequence.IsMainProductOrPause(mixSequence.Type))
            {
                MixRecipeStep mixRecipeStep = new MixRecipeStep(mixSequence, GetMaxRecipeStep() + 1);
                mixRecipeSteps.Add(mixRecipeStep);
                return true;
            }

            // When a user adds an admixture whose valve has a mix partner, a main product is
            // created from the partner's tap layout using mixSequenceAmount as its amount. The
            // admixture is attached to that new step. If the partner layout cannot be loaded, the
            // later branches are tried instead.
            if (newSequence && MuxMixSequence.IsAdmixture(mixSequence.Type) && mixSequence.GetValve().MixPartner != null)
            {
                TapLayout partnerTapLayout = DataLoaderFactory.Instance.GetDataLoader().GetTapLayoutCtl().GetTapLayout(mixSequence.GetValve().MixPartner);
                if (partnerTapLayout != null)
                {
                    MixRecipeStep mixRecipeStep = new MixRecipeStep(CrtNewMixSequence(mixSequence.Key, partnerTapLayout, mixSequenceAmount, false), GetMaxRecipeStep() + 1);
                    mixRecipeStep.Add(mixSequence, true);
                    mixRecipeSteps.Add(mixRecipeStep);
                    return true;
                }
            }

            // An admixture with no earlier non-empty step skips this branch and ends in the
            // unsupported case at the bottom, where it gets a step of its own.
            if (GetLastSequenceStep() != null && MuxMixSequence.IsAdmixture(mixSequence.Type))
            {
                MixRecipeStep lastMixRecipeStep = GetLastSequenceStep();

                if (lastMixRecipeStep.GetMainProduct() == null)
                {
                    // On each rejection below, the sequence is still attached when newSequence is
                    // false (loading). When newSequence is true (user edit) it is left out, and
                    // false is returned in both cases.
                    taltanorMessage.Add(MessageType.WARNING, "Beimischung konnte nicht angefügt werden, da eis kein Hauptprodukt gibt.");
                    AddIfNotNewSequence(lastMixRecipeStep, newSequence, mixSequence);
                    return false;
                }

                if (lastMixRecipeStep.GetMainProduct().TapLayout.Type == TapLayoutTypeEnum.MIX_ADDITION_DOSED
                  || lastMixRecipeStep.GetMainProduct().TapLayout.Type == TapLayoutTypeEnum.MIX_ADDITION_MANUAL)
                {
                    taltanorMessage.Add(MessageType.WARNING, "Beimischung konnte nicht angefügt werden, da das Produkt davor bereits eine Beimischung ist.");
                    AddIfNotNewSequence(lastMixRecipeStep, newSequence, mixSequence);
                    return false;
                }
                if (lastMixRecipeStep.GetMainProduct() != null)
                {
                    //ableitende Stufen dürfen nicht an eine Hauptstufe im gleichen Step angehängt werden
                    if (lastMixRecipeStep.HasValve(mixSequence.GetValve()))
                    {
                        taltanorMessage.Add(MessageType.ERROR, mixSequence.GetValve().DisplayMember + " " + Ausgabetexte.IsAlreadyUsed);
                        AddIfNotNewSequence(lastMixRecipeStep, newSequence, mixSequence);
                        return false;
                    }

                    //AdmixTap wird hier mit gesetzt und kann überschrieben werden!
                    lastMixRecipeStep.Add(mixSequence, newSequence);
                    return true;
                }
            }
            // A coupled sequence can only join the last non-empty step, and only if that step has
            // a main product. Otherwise it is rejected, and lastMixRecipeStep may be null, which
            // AddIfNotNewSequence tolerates.
            if (mixSequence.Type == MixSequenceTypeEnum.WITH_MAIN_PRODUCT)
            {
                MixRecipeStep lastMixRecipeStep = GetLastSequenceStep();
                if (lastMixRecipeStep != null && lastMixRecipeStep.GetMainProduct() != null)
                {
                    //ableitende Stufen dürfen nicht an eine Hauptstufe im gleichen Step angehängt werden
                    if (lastMixRecipeStep.HasValve(mixSequence.GetValve()))
                    {
                        taltanorMessage.Add(MessageType.ERROR, mixSequence.Key.GetTechnicalDescription() + " " + mixSequence.GetValve().DisplayMember + " " + Ausgabetexte.IsAlreadyUsed);
                        AddIfNotNewSequence(lastMixRecipeStep, newSequence, mixSequence);
                        return false;
                    }

                    lastMixRecipeStep.Add(mixSequence, newSequence);
                    return true;
                }
                else
                {
                    taltanorMessage.Add(MessageType.ERROR, "Sequence konnte nicht angefügt werden.");
                    AddIfNotNewSequence(lastMixRecipeStep, newSequence, mixSequence);
                    return false;
                }
            }

            // Any type not handled above is logged and reported, yet still placed in a new step so
            // it is not lost. The false result tells the caller it was not accepted as valid.
            LogWriter.Instance.Log(MessageType.ERROR, "Die mixSequence wird nicht unterstützt!", mixSequence);
            taltanorMessage.Add(MessageType.ERROR, "Die MixSequence ist so nicht gültig! " + mixSequence.DisplayMember);

            MixRecipeStep newMixRecipeStep = new MixRecipeStep(mixSequence, GetMaxRecipeStep() + 1);
            mixRecipeSteps.Add(newMixRecipeStep);

            return false;
        }

        private void AddIfNotNewSequence(MixRecipeStep lastMixRecipeStep, bool newSequence, MixSequence mixSequence)
        {
            // Rejected sequences are kept only during loading (newSequence false). For user edits
            // they are discarded.
            if (lastMixRecipeStep == null || mixSequence == null) return;
            if (!newSequence)
            {
                lastMixRecipeStep.Add(mixSequence, newSequence);
            }
        }

        /// <summary>
        /// This is the last non-empty step in list order, not by StepNr. GetLastStep uses StepNr
        /// instead, so the two can differ until SetStepNumbers has sorted the list.
        /// </summary>
        private MixRecipeStep GetLastSequenceStep()
        {
            MixRecipeStep lastSequenceStep = null;
            foreach (var item in mixRecipeSteps)
            {
                if (item.IsEmpty() == false) lastSequenceStep = item;
            }
            return lastSequenceStep;
        }

        internal void Remove(MixSequence argMixSequence)
        {
            MixRecipeStep mixRecipeStep = GetStep(argMixSequence);
            if (mixRecipeStep == null) return;
            // Removing a main product or a pause deletes the whole step, including every admixture
            // and coupled sequence attached to it.
            if (argMixSequence.Type == MixSequenceTypeEnum.MAIN_PRODUCT)
            { // MainProdukt: Step löschen
                mixRecipeSteps.Remove(mixRecipeStep);
            }
            else if (argMixSequence.Type == MixSequenceTypeEnum.PAUSE)
            {
                mixRecipeSteps.Remove(mixRecipeStep);
            }
            else
            {
                // The step's summed main-product amount is read before removing an admixture or
                // coupled sequence and written back afterwards. This keeps the step total
                // constant, so the main product absorbs the removed share. Example: a total of 500
                // stays 500 after the admixture is gone.
                int argStepAmount = mixRecipeStep.GetMainProductSumAmount();
                if (MuxMixSequence.IsAdmixture(argMixSequence.Type))
                {
                    mixRecipeStep.Remove(argMixSequence);
                    mixRecipeStep.SetMainProductStepAmount(argStepAmount);
                }
                if (argMixSequence.Type == MixSequenceTypeEnum.WITH_MAIN_PRODUCT)
                {
                    mixRecipeStep.Remove(argMixSequence);
                    mixRecipeStep.SetMainProductStepAmount(argStepAmount);
                }

                // A step left with no mixtures is removed. CleanUp then deletes any other empty
                // steps and resets default pump powers.
                if (mixRecipeStep.CountMixturen(false) == 0)
                {
                    mixRecipeSteps.Remove(mixRecipeStep);
                }
            }
            CleanUp();
        }

        /// <summary>
        /// ändert den MixSequenceType 
      /// fügt Mehrkomponentenmischung wieder zusammen, wenn gefordert
      /// </summary>
        public MixSequence ChangeType(MixSequence mixSequence, MixSequenceTypeEnum newType, ref TaltanorMessageContainer taltanorMessage)
        {
            // Only three transitions are handled: admixture to main product, main product to
            // coupled, and coupled to main product. Any other request returns the sequence
            // unchanged.
            if (mixSequence.Type == newType)
            {
                return mixSequence;
            }
            if (MuxMixSequence.IsAdmixture(mixSequence.Type) && newType == MixSequenceTypeEnum.MAIN_PRODUCT)
            {
                // The admixture leaves its step first, then is re-added with newSequence true,
                // which opens a new step numbered above all others. SetStepNumbers then sorts and
                // renumbers every step.
                Remove(mixSequence);
                mixSequence.SetMixSequenceType(MixSequenceTypeEnum.MAIN_PRODUCT);
                mixSequence.AdditionRatio = double.MinValue;
                Add(mixSequence, int.MinValue, true, taltanorMessage);
                SetStepNumbers();
                return mixSequence;
            }

            if ((mixSequence.Type == MixSequenceTypeEnum.MAIN_PRODUCT) && (newType == MixSequenceTypeEnum.WITH_MAIN_PRODUCT))
            {
                // The clone is used only to ask earlier steps whether a coupled sequence would fit
                // there. The original object is what actually moves.
                MixSequence mixSequenceNew = MixSequence.Clone(mixSequence);
                mixSequenceNew.SetMixSequenceType(MixSequenceTypeEnum.WITH_MAIN_PRODUCT);
                MixRecipeStep mixStepFalse = GetStep(mixSequence);

                // The search walks back from the sequence's current step to the first earlier step
                // that accepts it. If none is found, nothing changes and the unchanged sequence is
                // returned.
                MixRecipeStep mixRecipeStep = GetPrevStepForSequence(mixStepFalse, mixSequenceNew);
                if (mixRecipeStep != null)
                {
                    //ableitende Stufen dürfen nicht an eine Hauptstufe im gleichen Step angehängt werden
                    if (mixRecipeStep.HasValve(mixSequence.GetValve()))
                    {
                        taltanorMessage.Add(MessageType.ERROR, mixSequence.GetValve().DisplayMember + " " + Ausgabetexte.IsAlreadyUsed);
                        return mixSequence;
                    }

                    ///alte Daten löschen
                    mixRecipeSteps.Remove(mixStepFalse);

                    ///neue Sequences anhängen
                    mixSequence.SetMixSequenceType(MixSequenceTypeEnum.WITH_MAIN_PRODUCT);
                    // The old step is deleted, and its main product and coupled sequences move
                    // into the earlier step. Rinse and foam interval are cleared after the move.
                    mixRecipeStep.Add(mixSequence, false);
                    foreach (MixSequence ms in mixStepFalse.GetMainProductAdons())
                    {
                        mixRecipeStep.Add(ms, false);
                    }
                    /// Schritte neu sortieren
                    SetStepNumbers();
                    mixSequence.RinseAmountMl = 0;
                    mixSequence.FoamIntervalMs = 0;
                    return mixSequence;
                }

            }
            if (mixSequence.Type == MixSequenceTypeEnum.WITH_MAIN_PRODUCT && newType == MixSequenceTypeEnum.MAIN_PRODUCT)
            {
                MixRecipeStep mixStepFalse = GetStep(mixSequence);
                if (mixStepFalse != null && mixStepFalse.GetMainProductAdons() != null)
                {
                    // The clone, not the original, becomes the new main product in a step of its
                    // own. The original is removed from its step only if Add succeeded. Callers
                    // must continue with the returned object.
                    MixSequence mixSequenceNew = MixSequence.Clone(mixSequence);
                    mixSequenceNew.SetMixSequenceType(MixSequenceTypeEnum.MAIN_PRODUCT);

                    if (Add(mixSequenceNew, int.MinValue, true, taltanorMessage) == false)
                    {
                        LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, mixSequence.GetTechnicalDescription() + " konnte nicht geändert werden");
                    }
                    else
                    {
                        mixStepFalse.Remove(mixSequence);
                    }

                    // The pulsing amount is cleared on the returned clone even when Add failed.
                    mixSequenceNew.ValvePulsingAmountMl = 0;
                    SetStepNumbers();
                    return mixSequenceNew;
                }
            }
            return mixSequence;
        }

        /// <summary>
        /// löscht Reste
        /// </summary>
        internal void CleanUp()
        {
            // Empty steps are first collected and then removed in a second loop, because removing
            // from mixRecipeSteps while enumerating it would throw.
            List<MixRecipeStep> mixToDelete = new List<MixRecipeStep>();
            foreach (MixRecipeStep recipeStep in mixRecipeSteps)
            {
                if (recipeStep.IsEmpty())
                {
                    LogWriter.Instance.Log(MessageType.WARNING, "CleanUp von MixSequenceSteps hat einen Geist gefunden!");
                    mixToDelete.Add(recipeStep);
                }
            }

            foreach (MixRecipeStep recipeStep in mixToDelete)
            {
                LogWriter.Instance.Log(MessageType.WARNING, "CleanUp von MixSequenceSteps löscht nun den Geist!");
                mixRecipeSteps.Remove(recipeStep);
            }

            //reset PumpPowerPercent, if == default
            foreach (var item in mixRecipeSteps)
            {
                // A pump power equal to the default is stored as int.MinValue again, so only real
                // deviations from the default stay set. RevisePumpPowerPercent ignores a null main
                // product.
                RevisePumpPowerPercent(item.GetMainProduct());
                if (item.GetAdmixture() != null)
                {
                    foreach (var admix in item.GetAdmixture())
                    {
                        RevisePumpPowerPercent(admix);
                    }
                }
                foreach (var ms in item.GetMainProductAdons())
                {
                    RevisePumpPowerPercent(ms);
                }
            }
        }

        private void RevisePumpPowerPercent(MixSequence mixSequence)
        {
            if (mixSequence != null && mixSequence.GetEffectivePumpPowerPercent() == mixSequence.GetDefaultPumpPowerPercent())
            {
                mixSequence.PumpPowerPercent = int.MinValue;
            }
        }


        /// <summary>
        /// Sorting relies on MixRecipeStep's own ordering. After sorting, steps are numbered 0, 1,
        /// 2 … with no gaps, which GetPrevStep depends on.
        /// </summary>
        private void SetStepNumbers()
        {
            int actPrio = 0;
            if (mixRecipeSteps.Count == 0)
            {
                return;
            }

            mixRecipeSteps.Sort();
            foreach (var item in mixRecipeSteps)
            {
                item.StepNr = actPrio;

                actPrio++;
            }
        }

        private MixRecipeStep GetStep(MixSequence argMixSequence)
        {
            if (argMixSequence == null)
            {
                LogWriter.Instance.Log(MessageType.ERROR, "argMixSequence == null?");
                return null;
            }

            MixRecipeStep retMixSequenceStep = null;
            // The loop does not stop at the first match, so if several steps contain the sequence,
            // the last one in list order is returned. A missing sequence is logged, and null is
            // returned.
            foreach (MixRecipeStep mixSequenceStep in mixRecipeSteps)
            {
                if (mixSequenceStep.ContainsSequence(argMixSequence))
                {
                    retMixSequenceStep = mixSequenceStep;
                }
            }

            if (retMixSequenceStep == null)
            {//Main Sequenz nicht gefunden!!! Fehler
                LogWriter.Instance.Log(MessageType.ERROR, argMixSequence.ToJson() + " nicht gefunden in MixSequenceSteps");
                return null;
            }

            return retMixSequenceStep;
        }

        public MixRecipeStep GetLastStep()
        {
            MixRecipeStep lastStep = null;
            foreach (var item in mixRecipeSteps)
            {
                // Ties on StepNr keep the earlier step in list order.
                if (lastStep == null || item.StepNr > lastStep.StepNr)
                {
                    lastStep = item;
                }
            }
            return lastStep;
        }

        public MixRecipeStep GetPrevStep(MixRecipeStep argMixSequenceStep)
        {
            if (argMixSequenceStep == null) return null;
            int Prio = argMixSequenceStep.StepNr;
            // Scanning from the end returns the nearest lower StepNr only when the list is sorted
            // ascending. Example: StepNr 0, 1, 2 with the argument at 2 returns the step with 1.
            for (int i = mixRecipeSteps.Count - 1; i >= 0; i--)
            {
                if (mixRecipeSteps[i].StepNr < Prio) return mixRecipeSteps[i];
            }
            return null;
        }
        public MixRecipeStep GetPrevStepForSequence(MixRecipeStep step, MixSequence sequence)
        {
            if (step == null || sequence == null) return null;

            // Each loop pass moves one step further back until a step accepts the sequence or the
            // start is reached.
            while ((step = GetPrevStep(step)) != null)
            {
                if (step.KannIchDieSequenceHierAnfuegen(sequence)) return step;
            }

            return null;

        }

        public int GetAmount()
        {
            int Amount = 0;
            foreach (var step in mixRecipeSteps)
            {
                if (!step.IsEmpty())
                {
                    // The total is each non-empty step's main-product sum plus the StepAmountMl of
                    // its coupled sequences. Example: a main sum of 300 plus a coupled 100 gives
                    // 400.
                    Amount += step.GetMainProductSumAmount();
                    //Menge aller koppelnden Stufen nachrechnen
                    foreach (var sequ in step.GetMainProductAdons())
                    {
                        if (sequ != null)
                        {
                            Amount += sequ.StepAmountMl;
                        }
                    }
                }
            }
            return Amount;
        }
        public int GetStepAmount(MixSequence mixSequence)
        {
            // Returns 0 when the sequence is not in any step, and GetStep logs that case.
            MixRecipeStep Step = GetStep(mixSequence);
            if (Step != null)
            {
                return Step.GetMainProductSumAmount();
            }
            return 0;
        }

        /// <summary> enthält die von UBEAB austgesockten MixSequenzen </summary>
        /// <returns></returns>
        public List<MixSequence> GetFlatMixSequence()
        {
            List<MixSequence> mixSequences = new List<MixSequence>();
            foreach (MixRecipeStep mixSequenceStep in mixRecipeSteps)
            {
                if (mixSequenceStep.IsEmpty()==false)
                {
                    // The pause is emitted before the main product here, and only non-empty steps
                    // are included.
                    if (mixSequenceStep.GetPause() != null)
                        mixSequences.Add(mixSequenceStep.GetPause());

                    if (mixSequenceStep.GetMainProduct() != null)
                    {
                        mixSequences.Add(mixSequenceStep.GetMainProduct());
                    }

                    if (mixSequenceStep.GetAdmixture() != null)
                    {
                        mixSequences.AddRange(mixSequenceStep.GetAdmixture());
                    }

                    if (mixSequenceStep.GetMainProductAdons() != null)
                    {
                        foreach (MixSequence ms in mixSequenceStep.GetMainProductAdons())
                        {
                            mixSequences.Add(ms);
                        }
                    }

                }
            }

            return mixSequences;
        }

        internal void SetStepAmount(MixRecipeStep actStep, int argStepAmount)
        {
            // A null step is ignored silently.
            if (actStep == null) { return; }
            actStep.SetMainProductStepAmount(argStepAmount);
        }

        internal void SetStepAmount(MixSequence actMixSequence)
        {
            // The step recomputes its own sum. Nothing happens if the sequence is not found.
            MixRecipeStep Step = GetStep(actMixSequence);
            if (Step != null)
            {
                Step.SetMainProductSumAmount();
            }
        }

        internal int GetMaxRecipeStep()
        {
            // Starts at 0, so an empty recipe or one whose only step is numbered 0 both return 0.
            int Prio = 0;
            foreach (var item in mixRecipeSteps)
            {
                if (item.StepNr > Prio) Prio = item.StepNr;
            }
            return Prio;
        }

        internal string GetInfo()
        {
            string Info = "";
            foreach (var item in mixRecipeSteps)
            {
                // Each step's ratio text is joined with single spaces, with no leading space.
                if (!string.IsNullOrEmpty(Info)) Info += " ";
                Info += item.GettAdditionRatioInfo();
            }
            return Info;
        }

        internal void RedistributeAmount(int newAmount)
        {
            // A total of 0 returns early to avoid dividing by zero below.
            int Amount = GetAmount();
            if (Amount == 0)
            {
                return;
            }
            foreach (var item in mixRecipeSteps)
            {
                if (!item.IsEmpty())
                {
                    // Each amount is scaled by newAmount / old total. Example: a total of 400
                    // (main 300, coupled 100) with newAmount 800 gives 600 and 200.
                    // Convert.ToInt32 rounds each value to the nearest integer, halves to even, so
                    // the new sum can miss newAmount by a few millilitres.
                    item.SetMainProductStepAmount(Convert.ToInt32(Convert.ToDouble(newAmount) * Convert.ToDouble(item.GetMainProductSumAmount()) / Convert.ToDouble(Amount)));
                }

                // Coupled sequences are rescaled even in steps that IsEmpty reports as empty,
                // unlike the main amount above.
                if (item.GetMainProductAdons() != null)
                {
                    foreach (var ms in item.GetMainProductAdons())
                    {
                        ms.StepAmountMl = Convert.ToInt32(Convert.ToDouble(newAmount) * Convert.ToDouble(ms.StepAmountMl) / Convert.ToDouble(Amount));
                    }
                }
            }
        }

        internal bool IsAddSequenceAdditionalPossible()
        {
            // Additional sequences need a main product to attach to, so one step with a main
            // product is enough.
            foreach (var item in GetSteps())
            {
                if (item.GetMainProduct() != null)
                {
                    return true;
                }
            }
            return false;
        }
        internal List<MixRecipeStep> GetSteps()
        {
            // The internal list itself is returned, so changes made by callers change this recipe
            // directly.
            return mixRecipeSteps;
        }
        internal bool IsChangedStepAmount(int stepAmount, int step)
        {
            MixRecipeStep mixSequenceStep = null;
            foreach (var item in mixRecipeSteps)
            {
                if (item.StepNr == step)
                {
                    mixSequenceStep = item;
                    break;
                }
            }
            // A step number that does not exist counts as changed.
            if (mixSequenceStep == null) return true;
            return mixSequenceStep.IsChangedStepAmount(stepAmount);
        }


    }//class
}//namespace

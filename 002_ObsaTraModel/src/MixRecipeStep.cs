/*
 * A mixing step that holds one optional main-product sequence, one optional pause, a list of
 * admixtures and a list of sequences running with the main product. The constructor and Add sort
 * incoming sequences into these slots by their Type, and KannIchDieSequenceHierAnfuegen decides
 * beforehand whether a sequence may be attached. The amount methods split a step total between the
 * main product and the admixtures using each admixture's AdditionRatio; the remainder left by
 * rounding stays with the main product. Equality and hashing cover StepNr and all four slots,
 * while sorting uses StepNr alone.
 */
using ObsaTra.Model.Mux;
using System;
using System.Collections.Generic;
using System.Linq;
using ObsaTra.Model.Components;
using ObsaTra.Model.Data;


namespace ObsaTra.Model
{
    public class MixRecipeStep : SmartProduct, IEquatable<MixRecipeStep>, IComparable<MixRecipeStep>
    {
        private int _StepNr;
        public int StepNr
        {
            get { return _StepNr; }
            set 
            {
                _StepNr = value;
                // Every assignment, including the one in the constructor, also writes the number
                // into the inherited key, so the key follows the step number.
                _dBKey.Key1.KeyInt32 = value;
            }
        }


        #region Constructors and parsing, equality, ...
        private MixSequence MixSequenceMainProduct;
        /// <summary>
        /// Stays non-null for the object's lifetime, so the methods below iterate it without null
        /// checks.
        /// </summary>
        private readonly List<MixSequence> MixSequenceAdmixture;         //Ein Schritt kann mehrere Zusätze haben;
        private readonly List<MixSequence> MixSequencesWithMainProduct;                   //Ein pararelespielen von OP
        private MixSequence MixSequencePause;                            //Pause im Programm hat keine Menge 
        public MixRecipeStep(MixSequence mixSequence, int stepNr)
        {
            StepNr = stepNr;

            ModuleNr = mixSequence.ModuleNr;
            MixSequenceMainProduct = null;
            MixSequenceAdmixture = new List<MixSequence>();
            MixSequencesWithMainProduct = new List<MixSequence>();
            MixSequencePause = null;

            // Places only the given first sequence; further sequences arrive through Add. A type
            // not listed here leaves every slot empty.
            switch (mixSequence.Type)
            {
                case MixSequenceTypeEnum.MAIN_PRODUCT:
                    MixSequenceMainProduct = mixSequence;
                    break;
                case MixSequenceTypeEnum.ADMIXTURE_LIMITED:
                    MixSequenceAdmixture.Add(mixSequence);
                    break;
                case MixSequenceTypeEnum.ADMIXTURE_NOT_LIMITED:
                    MixSequenceAdmixture.Add(mixSequence);
                    break;
                case MixSequenceTypeEnum.PAUSE:
                    MixSequencePause = mixSequence;
                    break;
                // A WITH_MAIN_PRODUCT sequence logs an ERROR_SERIOUS message here and is still
                // stored in its list.
                case MixSequenceTypeEnum.WITH_MAIN_PRODUCT:
                    //Diese fehlt nach dem Einlesen im Konstuktor
                    LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "Das kann nicht stimmen");
                    MixSequencesWithMainProduct.Add(mixSequence);
                    break;
            }
         
        }



        /// <summary>
        /// Null gives false and the same reference gives true. Otherwise it compares StepNr, then
        /// the single slots through object.Equals, which also treats two nulls as equal, and the
        /// lists through Util.ListEquals.
        /// </summary>
        public bool Equals(MixRecipeStep other)
        {
            if (other == null)
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }

            bool equalsMainProduct = object.Equals(MixSequenceMainProduct, other.MixSequenceMainProduct);
            bool equalsPause = object.Equals(MixSequencePause, other.MixSequencePause);
            bool equalsAdmixtures = Util.ListEquals(MixSequenceAdmixture, other.MixSequenceAdmixture);
            bool equalsWithMainProduct = Util.ListEquals(MixSequencesWithMainProduct, other.MixSequencesWithMainProduct);

            return
                StepNr == other.StepNr &&
                equalsMainProduct &&
                equalsPause &&
                equalsAdmixtures &&
                equalsWithMainProduct;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as MixRecipeStep);
        }

        /// <summary>
        /// Combines the same members that Equals compares, so two equal steps produce the same
        /// hash.
        /// </summary>
        public override int GetHashCode()
        {
            return HashCodeHelper.Combine(
                StepNr,
                MixSequenceMainProduct,
                MixSequencePause,
                HashCodeHelper.CombineList(MixSequenceAdmixture),
                HashCodeHelper.CombineList(MixSequencesWithMainProduct));
        }
        #endregion Constructors and parsing, equality, ...


        /// <summary>
        /// Matches admixtures by DBKey rather than by reference and sets the ratio on every
        /// admixture whose key matches. It returns true if at least one matched. Amounts are not
        /// recalculated here.
        /// </summary>
        internal bool SetAdditionRatio(MixSequence mixSequence, double additionRatio)
        {
            bool retFound = false;

            foreach (MixSequence mixSeq in MixSequenceAdmixture)
            {
                if (mixSeq.DBKey.Equals(mixSequence.DBKey))
                {
                    mixSeq.AdditionRatio = additionRatio;
                    retFound = true;
                }
            }
            return retFound;
        }

        /// <summary>
        /// Returns the sum of all admixture ratios as text, for example ratios 0.5 and 0.25 give
        /// 0.75, written with the current culture's decimal separator. Without admixtures it
        /// returns an empty string.
        /// </summary>
        internal string GettAdditionRatioInfo()
        {
            if (MixSequenceAdmixture.Count > 0)
            {
                double sumAdditionRatio = 0;

                foreach (MixSequence mixSeq in MixSequenceAdmixture)
                {
                    sumAdditionRatio += mixSeq.AdditionRatio;
                }
                return Convert.ToString(sumAdditionRatio);
            }
            
            return "";
        }


        /// <summary>
        /// Unlike the constructor, this stores WITH_MAIN_PRODUCT sequences without logging. A new
        /// main product or pause replaces the old one without a check, so callers test with
        /// KannIchDieSequenceHierAnfuegen first.
        /// </summary>
        internal void Add(MixSequence mixSequence, bool newSequence)
        {
            //Wird beim Einlesen und Einfügen neuer Sequences aufgerufen
            if (mixSequence.Type == MixSequenceTypeEnum.MAIN_PRODUCT)
            {
                MixSequenceMainProduct = mixSequence;
            }
            else if (mixSequence.Type == MixSequenceTypeEnum.ADMIXTURE_LIMITED)
            {
                MixSequenceAdmixture.Add(mixSequence);
                // The total passed on is the main product plus all admixtures, including the one
                // just added. For example, main 800 and a new admixture of 0 with ratio 3 give a
                // total of 800, which is split into 200 for the admixture and 600 for the main
                // product.
                if (newSequence && MixSequenceMainProduct != null)
                {
                    //SetMainProductStepAmount darf nur bei neu eingefügten Sequences aufgerufen werden, da es 
                    //ist unter Umständen sonst möglich, dass die Beipackmengen überschrieben werden könnten.
                    SetMainProductStepAmount(GetMainProductSumAmount());

                }
            }
            else if (mixSequence.Type == MixSequenceTypeEnum.ADMIXTURE_NOT_LIMITED)
            {
                MixSequenceAdmixture.Add(mixSequence);
                if (newSequence && MixSequenceMainProduct != null)
                {
                    //SetMainProductStepAmount darf nur bei neu eingefügten Sequences aufgerufen werden, da es 
                    //unter Umständen sonst möglich, dass die Beipackmengen überschrieben werden könnten.
                    SetMainProductStepAmount(GetMainProductSumAmount());
                }
            }


            // A separate chain from the one above. A type handled there never matches here, so
            // each sequence lands in exactly one slot.
            if (mixSequence.Type == MixSequenceTypeEnum.WITH_MAIN_PRODUCT)
            {
                MixSequencesWithMainProduct.Add(mixSequence);
            }
            else if (mixSequence.Type == MixSequenceTypeEnum.PAUSE)
            {
                MixSequencePause = mixSequence;
            }
        }

        /// <summary>
        /// Compares the valve's DBKey with the valves of the main product, the admixtures and the
        /// with-main-product sequences. The pause is not checked, and a sequence without a
        /// TapLayout or a Valve never matches.
        /// </summary>
        public bool HasValve(Valve valve)
        {
            // die Masterferneingabe soll nur für die Ventile/Zuleitungen des Schritts 
            // angezeigt werden, die auch benutzt werden, wir hier ist es eine TapLayout... hier soll es später nur noch Valves geben
            if (valve == null)
            {
                return false;
            }

            if (MixSequenceMainProduct != null && MixSequenceMainProduct.TapLayout != null && MixSequenceMainProduct.TapLayout.Valve != null && MixSequenceMainProduct.TapLayout.Valve.DBKey.Equals(valve.DBKey))
            {
                return true;
            }
            foreach (MixSequence ms in MixSequenceAdmixture)
            {
                if (ms.TapLayout != null && ms.TapLayout.Valve != null && ms.TapLayout.Valve.DBKey.Equals(valve.DBKey))
                {
                    return true;
                }
            }
            foreach (MixSequence ms in MixSequencesWithMainProduct)
            {
                if (ms.TapLayout != null && ms.TapLayout.Valve != null && ms.TapLayout.Valve.DBKey.Equals(valve.DBKey))
                {
                    return true;
                }
            }
            return false;
        }

        internal bool HasAdditionalSequence()
        {
            if (MixSequenceAdmixture.Count > 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Passes the same key to every sequence of this step; the step's own StepNr and key are
        /// left unchanged.
        /// </summary>
        internal void SetKey(Key newKey)
        {
            if (MixSequenceMainProduct != null)
            {
                MixSequenceMainProduct.SetKey(newKey);
            }
            foreach (MixSequence ms in MixSequenceAdmixture)
            {
                ms.SetKey(newKey);
            }
            foreach (MixSequence ms in MixSequencesWithMainProduct)
            {
                ms.SetKey(newKey);
            }
            if (MixSequencePause != null)
            {
                MixSequencePause.SetKey(newKey);
            }
            // Keine Rekursion, da sonst alle weiteren Schritte auch denselben Key hätten.
        }

        /// <summary>
        /// Counts the main product as 0 or 1, every admixture and every with-main-product sequence.
        /// The pause is counted only when incPause is set. For example, a main product, two
        /// admixtures and one with-main sequence give 4.
        /// </summary>
        internal int CountMixturen(bool incPause = false)
        {
            int retCount = 0;

            if (MixSequenceMainProduct != null)
            {
                retCount++;
            }
            foreach (MixSequence ms in MixSequenceAdmixture)
            {
                retCount++;
            }
            foreach (MixSequence ms in MixSequencesWithMainProduct)
            {
                retCount++;
            }
            if (incPause && MixSequencePause != null)
            {
                retCount++;
            }
            
            return retCount;
        }

        /// <summary>
        /// A null argument sorts before this step. Only StepNr is compared, so two steps with the
        /// same number compare as 0 even when Equals returns false.
        /// </summary>
        public int CompareTo(MixRecipeStep comparePart)
        {
            // IComparable implementiert zur Sortierung der Mischungsschritte!!
            if (comparePart == null)
            {
                return 1;
            }
            else
            {
                return this.StepNr.CompareTo(comparePart.StepNr);
            }
        }


        /// <summary>
        /// A step needs a main product or a pause. A pause excludes both the main product and
        /// admixtures, but with-main-product sequences are not checked against it. If both checks
        /// pass, the result is true.
        /// </summary>
        internal bool IsValid()
        {
            /*
             * Valdiert die Stepeinträge 
             */ 
            
            bool result = true;

            //MainProduct must exist!
            if (MixSequenceMainProduct == null && MixSequencePause == null)
            {
                return false;
            }
            
            //Wenn eine Pause existiert, darf es keine Mixuren geben! 
            if (MixSequencePause != null)
            {
                if ( MixSequenceMainProduct != null || MixSequenceAdmixture.Count != 0)
                {
                    return false; //Pause  
                }
            }
            

            return result;
        }

        /// <summary>
        /// True only when all four slots are empty; a step holding just with-main-product sequences
        /// is not empty.
        /// </summary>
        internal bool IsEmpty()
        {
            return (MixSequenceMainProduct == null && MixSequencePause == null && MixSequenceAdmixture.Count == 0 && MixSequencesWithMainProduct.Count == 0);
        }

        /// <summary>
        /// A main product needs no pause and no main product yet. An admixture needs no pause and
        /// an empty admixture list, so this check admits at most one admixture. A with-main
        /// sequence needs only the absence of a pause. A pause needs no pause and no main product,
        /// while admixtures are not checked. Any other type returns false.
        /// </summary>
        internal bool KannIchDieSequenceHierAnfuegen(MixSequence mixSequence)
        {
            /*
             * Die MixSequence am Schritt anfügen!
             * Eine MixSequence ist gleichzeitig das TreeView Node und am selben Schritt können unterschiedliche Namen für das Node angezeigt werden.
             */ 
            bool result = false;
            switch (mixSequence.Type)
            {
                case MixSequenceTypeEnum.MAIN_PRODUCT:
                    if (MixSequencePause == null && MixSequenceMainProduct == null)
                    {
                        result = true; //OK, es gibt noch kein Haupproduct, darf angefügt werden.
                    }
                    break;
                case MixSequenceTypeEnum.ADMIXTURE_LIMITED:
                case MixSequenceTypeEnum.ADMIXTURE_NOT_LIMITED:
                    if (MixSequencePause == null && MixSequenceAdmixture.Count == 0)
                    {
                        result = true; //OK, es gibt noch keine Pause im Schritt
                    }
                    break;
                case MixSequenceTypeEnum.WITH_MAIN_PRODUCT:
                    if (MixSequencePause == null)
                    {
                        result = true; //OK, es gibt noch keine Pause im Schritt
                    }
                    break;
                case MixSequenceTypeEnum.PAUSE:
                    if (MixSequencePause == null && MixSequenceMainProduct == null)
                    {
                        result = true; //OK, es gibt noch keine Pause im Schritt
                    }
                    break;
            }
            return result;
        }

        /// <summary>
        /// Priority order is main product, then pause, then the first admixture in list order.
        /// With-main-product sequences are never returned, so a step holding only those yields
        /// null.
        /// </summary>
        internal MixSequence GetLeadingMixSequence()
        {
            if (MixSequenceMainProduct != null)
            {
                return MixSequenceMainProduct;
            }
            else if (MixSequencePause != null)
            {
                return MixSequencePause;
            }
            else if (MixSequenceAdmixture.Count > 0)
            {
                return MixSequenceAdmixture[0];
            }
            else 
            {
                return null;
            }
        }

        /// <summary>
        /// Uses MixSequence.Equals, so a sequence that is equal but a different instance also
        /// counts as contained.
        /// </summary>
        internal bool ContainsSequence(MixSequence mixSequence)
        {

            if (MixSequenceMainProduct != null && MixSequenceMainProduct.Equals(mixSequence))
            {
                return true;
            }
            else if (MixSequencePause != null && MixSequencePause.Equals(mixSequence))
            {
                return true;
            }
            else 
            { 
                foreach (MixSequence ms in MixSequenceAdmixture)
                {
                    if (ms.Equals(mixSequence))
                    {
                        return true;
                    }
                }
            }
            foreach (MixSequence ms in MixSequencesWithMainProduct)
            {
                if (ms.Equals(mixSequence))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Clears or removes the first slot that matches, in the order main product, pause,
        /// admixtures, then with-main list. List.Remove deletes only the first equal entry, and a
        /// sequence that is not found changes nothing.
        /// </summary>
        internal void Remove(MixSequence mixSequence)
        {
            if (MixSequenceMainProduct != null && MixSequenceMainProduct.Equals(mixSequence))
            {
                MixSequenceMainProduct = null;
            }
            else if (MixSequencePause != null && MixSequencePause.Equals(mixSequence))
            {
                MixSequencePause = null;
            }
            else if (MixSequenceAdmixture.Contains(mixSequence))
            {
                MixSequenceAdmixture.Remove(mixSequence);
            }
            else if (MixSequencesWithMainProduct != null)
            {
                MixSequencesWithMainProduct.Remove(mixSequence);
            }
        }

        /// <summary>
        /// Returns the step's own list, not a copy, so a caller that adds or removes items changes
        /// this step.
        /// </summary>
        internal List<MixSequence> GetAdmixture()
        {
            return MixSequenceAdmixture;
        }

        internal MixSequence GetMainProduct()
        {
            return MixSequenceMainProduct;
        }

        internal MixSequence GetPause()
        {
            return MixSequencePause;
        }

        /// <summary>
        /// Returns the step's own list, not a copy.
        /// </summary>
        internal List<MixSequence> GetMainProductAdons()
        {
            return MixSequencesWithMainProduct;
        }

        /// <summary>
        /// Sums only the main product and the admixtures, for example 750 + 250 = 1000;
        /// with-main-product sequences are excluded, unlike in GetStepAmount.
        /// </summary>
        internal int GetMainProductSumAmount()
        {
            /*
             * Menge vom Hauptprodukt inkl der Zuschlagstoffe 
             */ 

            int allAmountMl = 0;
            if (MixSequenceMainProduct != null)
            {
                allAmountMl = allAmountMl + MixSequenceMainProduct.StepAmountMl;
            }
            foreach (MixSequence ms in MixSequenceAdmixture)
            {
                allAmountMl = allAmountMl + ms.StepAmountMl;
            }

            return allAmountMl;
        }

        /// <summary>
        /// Liefert die gesamte Menge des Schritts direkt vom Schritt.
        /// </summary>
        internal int GetStepAmount()
        {
            // Adds the with-main-product sequences as well as the main product and admixtures. A
            // pause contributes nothing.
            int stepTotalAmount = 0;

            if (MixSequenceMainProduct != null)
                stepTotalAmount += MixSequenceMainProduct.StepAmountMl;

            foreach (MixSequence ms in MixSequenceAdmixture)
                stepTotalAmount += ms.StepAmountMl;

            if (MixSequencesWithMainProduct != null)
                foreach (MixSequence ms in MixSequencesWithMainProduct)
                    stepTotalAmount += ms.StepAmountMl;

            return stepTotalAmount;
        }



        /// <summary>
        /// Setzt die komplette Menge des Schritts direkt in der Seqeunze.
        /// </summary>
        internal void SetStepAmount(int argStepAmount)
        {
            //  Erstmal den MainProduct, nachdem alle Zuschläge berechnet wurden.
            //  Damit kommt auch bei der Einstellung in BSSC das gleiche Ergebnis hin, wie bei 
            //  Einstellung an der MIP.
            if (SetMainProductStepAmount(argStepAmount) == null && MixSequenceMainProduct != null && MixSequenceAdmixture.Count == 0)
            {
                // SetMainProductStepAmount does the split first. If it returned no message and the
                // step has a main product but no admixture, the main product gets the full amount
                // directly.
                MixSequenceMainProduct.StepAmountMl = argStepAmount;
            }
        }

        /// <summary>
        /// Sets the main product to the full total, then gives each admixture total / (ratio + 1)
        /// and subtracts that from the main product. decimal.ToInt32 truncates, so 1000 with ratio
        /// 2 gives 333 for the admixture and 667 for the main product. Two admixtures with ratios 3
        /// and 4 take 250 and 200 and leave 550. A ratio of Double.MinValue sets that admixture to
        /// 0 and sets the main product back to the full total. The returned message is the last one
        /// created for an admixture that came out at 0, for example 5 ml with ratio 9; otherwise
        /// the result is null.
        /// </summary>
        internal TaltanorMessage SetMainProductStepAmount(int argStepAmount)
        {
            //  Damit die MengenFelder der anschließenden Arbeitsgänge in der Maske angepasst werden, zwingend am Schluss machen !!!!!!!!!
            //  Hauptprodukt anhand der Zuschlagstoffe anpassen.
            //  Zuschlagstoffe werden immer auf volle keit Abgerundet, damit der Rest auf dem Mengemessende zusätzlich ausfloss!

            TaltanorMessage msgInfoErrToMany = null;

            if (MixSequenceAdmixture.Count == 0 && MixSequenceMainProduct != null)
            {
                MixSequenceMainProduct.StepAmountMl = argStepAmount;
            }
            if (MixSequenceAdmixture.Count > 0 && MixSequenceMainProduct != null)
            {
                MixSequenceMainProduct.StepAmountMl = argStepAmount;

                foreach (MixSequence ms in MixSequenceAdmixture)
                {
                    if (ms.AdditionRatio == Double.MinValue)
                    {
                        //Ungültiges Verhältnis, Menge 0 und Hauptprodukt wird vollständig ausgeschöpft
                        ms.StepAmountMl = 0;
                        MixSequenceMainProduct.StepAmountMl = argStepAmount;
                    }
                    else
                    {
                        decimal ValveAmount = new(ms.AdditionRatio);
                        ValveAmount = ValveAmount + 1;
                        decimal control = new decimal(argStepAmount);
                        control = control / ValveAmount;
                        ms.StepAmountMl = decimal.ToInt32(control);
                        MixSequenceMainProduct.StepAmountMl -= ms.StepAmountMl;

                        if (ms.StepAmountMl == 0)
                        {
                            msgInfoErrToMany = new TaltanorMessage(MessageType.ERROR, "Bei dem Faktor " + ms.AdditionRatio.ToString() + " und der Ausgabemenge von " + argStepAmount.ToString() + " würde die Schrittmenge ist zu klein werden!");
                        }
                    }
                }
            }
            return msgInfoErrToMany;
        }

        /// <summary>
        /// Keeps the current amounts but redistributes them using the current ratios. For each
        /// admixture, main plus that admixture is split again, so main 750 and an admixture of 250
        /// whose ratio is now 4 become 800 and 200. With several admixtures, each pass works on the
        /// main amount left by the previous one. Nothing happens without a main product or without
        /// admixtures.
        /// </summary>
        internal void SetMainProductSumAmount()
        {
            //  Damit die MengenFelder der anschließenden Arbeitsgänge in der Maske angepasst werden, zwingend am Schluss machen !!!!!!!!!
            //  Hauptprodukt anhand der Zuschlagstoffe anpassen.
            //  Zuschlagstoffe werden immer auf volle keit Abgerundet, damit der Rest auf dem Mengemessende zusätzlich ausfloss!
            {
                if (MixSequenceAdmixture.Count == 0 || MixSequenceMainProduct == null)
                {
                    return;
                }
                if (MixSequenceAdmixture.Count > 0 && MixSequenceMainProduct != null)
                {
                    foreach (MixSequence ms in MixSequenceAdmixture)
                    {
                        int SumAmount = MixSequenceMainProduct.StepAmountMl + ms.StepAmountMl;
                        decimal ValveAmount = new decimal(ms.AdditionRatio);
                        ValveAmount = ValveAmount + 1;
                        decimal control = new decimal(SumAmount);
                        control = control / ValveAmount;
                        ms.StepAmountMl = decimal.ToInt32(control);
                        MixSequenceMainProduct.StepAmountMl = SumAmount - ms.StepAmountMl;
                    }
                }

            }
        }



        /// <summary>
        /// Builds a new list on each call, in the order main product, admixtures, pause, then
        /// with-main sequences, holding the step's own sequence objects.
        /// </summary>
        internal List<MixSequence> GetSequences()
        {
            List<MixSequence> colMS = new List<MixSequence>();

            if (MixSequenceMainProduct != null)
            {
                colMS.Add(MixSequenceMainProduct);
            }
            if (MixSequenceAdmixture != null)
            {
                colMS.AddRange(MixSequenceAdmixture);
            }
            if (MixSequencePause != null)
            {
                colMS.Add (MixSequencePause);
            }
            if (MixSequencesWithMainProduct != null && MixSequencesWithMainProduct.Count > 0)
            {
                colMS.AddRange(MixSequencesWithMainProduct);
            }
            return colMS;
        }

        /// <summary>
        /// setzt die Pulsmenge des Ventils für alle Zusatz- und Hauptproduktbegleit-Sequenzen des Schritts.
        /// </summary>
        /// <param name="valvePulsingAmount"></param>
        internal void SetPulsingAmount(int valvePulsingAmount)
        {
            //walk on every sequences of this Step
            foreach (MixSequence mixSeq in GetSequences())
            {
                // Only sequences for which MuxMixSequence.IsAdmixtureOrWithMainProduct holds get
                // the pulsing amount; the others keep theirs.
                if (MuxMixSequence.IsAdmixtureOrWithMainProduct(mixSeq.Type))
                {
                    mixSeq.ValvePulsingAmountMl = valvePulsingAmount;
                }
            }
        }

        /// <summary>
        /// For admixtures whose valve is of type PUMP, the pulsing amount is set to int.MinValue.
        /// Admixtures without a valve and those with other valve types keep their value.
        /// </summary>
        internal void ClearPulsingAmountForPumpAdmixture()
        {
            foreach (MixSequence mixAdmix in GetAdmixture())
            {
                Valve actValue = mixAdmix.GetValve();

                if (actValue != null)
                {
                    if (actValue.Type == ValveTypeEnum.PUMP)
                    {
                        mixAdmix.ValvePulsingAmountMl = int.MinValue;
                    }
                }
            }
        }


        internal void SetPumpPowerPercent(int pumpPowerPercent)
        {
            //walk on every sequences of this Step
            foreach (MixSequence mixSeq in GetSequences())
            {
                // The pump power is written only to sequences for which MuxMixSequence.IsAdmixture
                // holds.
                if (MuxMixSequence.IsAdmixture(mixSeq.Type))
                {
                    mixSeq.PumpPowerPercent = pumpPowerPercent;
                }
            }
        }

        internal MixSequence GetFirstAdmixture()
        {
            // Sorts all sequences of the step by SequenceNumber and returns the first that is an
            // admixture, or null if there is none.
            foreach (MixSequence mixSeq in GetSequences().OrderBy(x => x.SequenceNumber))
            {
                if (MuxMixSequence.IsAdmixture(mixSeq.Type))
                {
                    return mixSeq;
                }
            }
            return null;
        }

        /// <summary>
        /// Recomputes the first admixture on every call and compares it through MixSequence.Equals.
        /// </summary>
        internal bool IsFirstAdmixture(MixSequence mixSequence)
        {
            //OK, nicht hübsch, aber wirksam
            MixSequence fistAdmix = GetFirstAdmixture();

            return (fistAdmix != null && mixSequence.Equals(fistAdmix));
        }

        /// <summary>
        /// A null container is ignored. Otherwise the message container of each present sequence is
        /// added, passing true.
        /// </summary>
        internal void CollectMessages(TaltanorMessageContainer taltanorMessageContainer)
        {
            if (taltanorMessageContainer == null)
            {
                return;
            }
            
            if (MixSequenceMainProduct != null)
            {
                taltanorMessageContainer.Add(MixSequenceMainProduct.TaltanorMessageContainer, true);
            }
            if (MixSequencePause != null)
            {
                taltanorMessageContainer.Add(MixSequencePause.TaltanorMessageContainer, true);
            }
            foreach (MixSequence ms in MixSequenceAdmixture)
            {
                taltanorMessageContainer.Add(ms.TaltanorMessageContainer, true);
            }
            foreach (MixSequence ms in MixSequencesWithMainProduct)
            {
                taltanorMessageContainer.Add(ms.TaltanorMessageContainer, true);
            }
        }

        internal bool IsChangedStepAmount(int stepAmount)
        {
            // Returns true when the current step amount, including with-main-product sequences,
            // equals stepAmount.
            return GetStepAmount().Equals(stepAmount);
        }

        /// <summary>
        /// Shows the main product's DisplayMember, otherwise the pause text, and otherwise the
        /// fixed text "No MainProduct", even when admixtures exist.
        /// </summary>
        internal override string GetTopInfo()
        {
            MixSequence mixSequence = GetMainProduct();
            if(mixSequence != null)
            {
                return mixSequence.DisplayMember;
            }

            if (GetPause() != null)
            {
                return Ausgabetexte.MixSequenceTypeEnum_PAUSE;
            }
            return "No MainProduct";


        }
    }
}

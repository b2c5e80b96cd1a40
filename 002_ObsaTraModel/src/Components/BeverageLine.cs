/*
 * Wraps a TapLayout and shows its valve, flow counter, empty indicator, tap pool and mix article
 * as properties that read from and write through to that layout. String description properties
 * feed display and editing. Getters format CAN addresses as "bus.number" with "?" for missing
 * parts. The matching setters parse the same form, look up the CAN node of the line's module
 * through the data loader, and create a missing element when needed. Validation, sort keys and the
 * "possible/valid" checks hand off to a validator and to MuxBeverageLine. int.MinValue marks unset
 * ids, numbers and group ids throughout.
 */
using ObsaTra.DataManager;
using ObsaTra.Model.Data;
using ObsaTra.Model.Mux;
using System;
using System.Collections.Generic;

namespace ObsaTra.Model.Components
{
    public class BeverageLine : SmartProduct, IEquatable<BeverageLine>
    {
        public int Id { get; set; }
        public TapLayout TapLayout { get; set; }

        /// <summary>
        /// These element properties have no storage of their own: getters read TapLayout and
        /// setters call its Set methods, so TapLayout must be non-null before any of them is used.
        /// </summary>
        public FlowCounter FlowCounter { get { return TapLayout.FlowCounter; } set { TapLayout.SetFlowCounter(value); } }
        public EmptyIndicator EmptyIndicator { get { return TapLayout.EmptyIndicator; } set { TapLayout.SetEmptyIndicator(value); } }
        public Valve Valve { get { return TapLayout.Valve; } set { TapLayout.SetValve(value); } }

        public TapPool TapPool { get { return TapLayout.TapPool; } set { TapLayout.SetTapPool(value); } }
        public int MixValveGroupId { get { return TapLayout.MixValveGroupId; } set { TapLayout.MixValveGroupId = value; } }
        public DrinkArticle MixArticle { get { return TapLayout.MixArticle; } set { TapLayout.SetMixArticle(value); } }

        public string Name
        {
            get
            {
                return GetName();
            }
        }
        /// <summary>
        /// The setter expects "bus.number" text such as "3.12" and is handled by
        /// SetEmptyIndicatorCanNodeAndNumber. Other text changes nothing.
        /// </summary>
        public string EmptyIndicatorDescription
        {
            get
            {
                return GetEmptyIndicatorDescription();
            }
            set
            {
                SetEmptyIndicatorCanNodeAndNumber(value);
            }
        }
        /// <summary>
        /// Round-trips with the getter: "" or "---" clears the group to int.MinValue, and any other
        /// text must parse as an int.
        /// </summary>
        public string ValveGroupDescription
        {
            get
            {
                return GetMixValveGroup();
            }
            set
            {
                SetMixValveGroup(value);
            }
        }
        public string TapPoolDescription
        {
            get
            {
                return GetTapPoolDescription();
            }
        }
        public string ValveDescription
        {
            get
            {
                return GetValveDescription();
            }
            set
            {
                SetValveCanNodeAndNumber(value);
            }
        }
        public string FlowCounterDescription
        {
            get
            {
                return GetFlowCounterDescription();
            }
            set
            {
                SetFlowCounterCanNodeAndNumber(value);
            }
        }
        public string DrinkArticleGroup
        {
            get
            {
                return GetDrinkArticleGroup();
            }
            set
            {
                SetDrinkArticleGroup(value);
            }
        }
        public string LineLengthDescription
        {
            get
            {
                return GetLineLength();
            }
        }
        public string LineDiameterMm10Description
        {
            get
            {
                return GetLineDiameterMm10();
            }
        }
        public string VolumeLiterDescription
        {
            get
            {
                return GetVolumeLiter();
            }
        }
        public TapLayoutTypeEnum TapLayoutType
        {
            get
            {
                return TapLayout.Type;
            }
            set
            {
                TapLayout.Type = value;
            }
        }
        public string TypeDescription
        {
            get
            {
                return GetTypeDescription();
            }
        }
        public string ModulNrDescription
        {
            get
            {
                return GetModulNr();
            }
        }

        public string TaltanorMessageText
        {
            get
            {
                return GetTaltanorMessages();
            }
        }

        public BeverageLine()
        {
            // short.MinValue as module number marks the line as not yet placed in a module; a
            // fresh layout and mix article are created for it.
            Id = int.MinValue;
            ModuleNr = short.MinValue;
            TaltanorMessageContainer = new TaltanorMessageContainer("BeverageLine");
            TapLayout = new TapLayout(ModuleNr);
            SetNewMixArticle();
        }

        public BeverageLine(short moduleNr)
        {
            Id = int.MinValue;
            ModuleNr = moduleNr;
            TaltanorMessageContainer = new TaltanorMessageContainer("BeverageLine");
            TapLayout = new TapLayout(moduleNr);
            SetNewMixArticle();
        }

        /// <summary>
        /// Takes Id and ModuleNr from the given layout and keeps the result of TapLayout.Clone.
        /// Unlike the other constructors, it creates no new mix article.
        /// </summary>
        public BeverageLine(TapLayout tapLayout)
        {
            Id = tapLayout.Id;
            ModuleNr = tapLayout.ModuleNr;
            TapLayout = TapLayout.Clone(tapLayout);
            TaltanorMessageContainer = new TaltanorMessageContainer("BeverageLine");
        }

        /// <summary>
        /// Builds a MIXDRINK article named after the layout's DisplayMember. The POOL group 100001
        /// is assigned only when the data loader provides a group controller.
        /// </summary>
        private void SetNewMixArticle()
        {
            DrinkArticle drinkArticle = new DrinkArticle();
            drinkArticle.SetType(DrinkArticleTypeEnum.MIXDRINK);
            drinkArticle.Name = TapLayout.DisplayMember;
            if(DataLoaderFactory.Instance.GetDataLoader().GetDrinkArticleGroupsCtl() != null)
                drinkArticle.DrinkArticleGroup = DataLoaderFactory.Instance.GetDataLoader().GetDrinkArticleGroupsCtl().GetDrinkArticleGroup(DrinkArticleGroupTypeEnum.POOL, 100001);
            TapLayout.SetMixArticle(drinkArticle);
        }

        /// <summary>
        /// Resets the line, its layout and every present element to int.MinValue ids and numbers,
        /// and moves them to moduleNr. The line's own ModuleNr property is not changed here.
        /// </summary>
        internal void SetNewEntryMode(short moduleNr)
        {
            Id = int.MinValue;
            TapLayout.Id = int.MinValue;
            TapLayout.ModuleNr = moduleNr;
            if (Valve != null)
            {
                Valve.Id = int.MinValue;
                // TapLayout.ModuleNr was set just above, so each element receives moduleNr;
                // reordering these steps would copy the old module.
                Valve.ModuleNr = TapLayout.ModuleNr;
                Valve.SetCanNode(new CanNode(moduleNr, -1));
                Valve.Number = int.MinValue;
            }
            if (FlowCounter != null)
            {
                FlowCounter.Id = int.MinValue;
                FlowCounter.ModuleNr = TapLayout.ModuleNr;
                FlowCounter.SetCanNode(new CanNode(moduleNr, -1));
                FlowCounter.Number = int.MinValue;
            }
            if (EmptyIndicator != null)
            {
                EmptyIndicator.Id = int.MinValue;
                EmptyIndicator.ModuleNr = TapLayout.ModuleNr;
                EmptyIndicator.SetCanNode(new CanNode(moduleNr, -1));
                EmptyIndicator.Number = int.MinValue;
            }
            if (TapPool != null)
            {
                TapPool.Id = int.MinValue;
                TapPool.ModuleNr = TapLayout.ModuleNr;
                if (TapPool.DrinkArticle != null)
                {
                    TapPool.DrinkArticle.Id = int.MinValue;
                }
                TapPool.SetLockDisplayLock(TapPool.ModuleNr, LockTypeEnum.LOCK_TYPE_ONBOARD, 0); // unlock
                // The billable key is cleared along with the lock, so the reset tap pool carries
                // neither.
                TapPool.SetBillableKey(null);
            }
        }

        internal override string GetTopInfo()
        {
            return ModuleNr.ToString();
        }

        internal override string GetMiddleInfo()
        {
            return GetName();
        }
        internal override string GetButtonInfo()
        {
            return GetTypeDescription();
        }

        internal DBKey GetDbKey()
        {
            // Without a layout, the key falls back to the line's module with an unset id.
            if(TapLayout != null)
            {
                return TapLayout.DBKey;
            }
            return new DBKey(ModuleNr, int.MinValue);
        }

        private string GetTaltanorMessages()
        {
            if (TaltanorMessageContainer == null)
            {
                return "";
            }
            return TaltanorMessageContainer.GetMessageStringAllType();
        }

        /// <summary>
        /// Validiert den Schankanlagen-Ausschank für ObsaTra
        /// </summary>
        internal void Validate(Model.Validater.BeverageLineValidator beverageLineValidator)
        {
            // Clearing first makes the container hold only the messages of this run.
            TaltanorMessageContainer.Clear();
            beverageLineValidator.Validate(this, TaltanorMessageContainer);
        }

        /// <summary>
        /// Name priority: valve, then flow counter (only for TAP_POOL lines), then tap pool, then
        /// empty indicator; empty if none exists.
        /// </summary>
        internal string GetName()
        {
            if (Valve != null)
            {
                return Valve.Name;
            }
            if (TapLayoutType == TapLayoutTypeEnum.TAP_POOL && FlowCounter != null)
            {
                return FlowCounter.Name;
            }
            if (TapPool != null)
            {
                return TapPool.Name;
            }
            if (EmptyIndicator != null)
            {
                return EmptyIndicator.Name;
            }
            return "";
        }

        internal string GetDefaultElementName()
        {
            return GetName();
        }
        /// <summary>
        /// Only TapPool is checked; Valve and TapPool.DrinkArticle must also exist whenever it
        /// does.
        /// </summary>
        internal void NameNewValveAfterTapPoolArticle()
        {
            if (TapPool != null)
            {
                Valve.Name = TapPool.DrinkArticle.Name;
            }
        }

        /// <summary>
        /// Renames only the elements that exist; the mix article keeps its name.
        /// </summary>
        internal void RenameAllElements(string name)
        {
            if (Valve != null)
            {
                Valve.Name = name;
            }
            if (FlowCounter != null)
            {
                FlowCounter.Name = name;
            }
            if (EmptyIndicator != null)
            {
                EmptyIndicator.Name = name;
            }
            if (TapPool != null)
            {
                TapPool.Name = name;
            }
        }

        private string GetTypeDescription()
        {
            // SPECIAL lines with a valve show the valve's translated type instead of the layout
            // type.
            if (TapLayoutType == TapLayoutTypeEnum.SPECIAL && Valve != null)
            {
                return Valve.Type.EnumTranslate();
            }
            return TapLayoutType.EnumTranslate();
        }

        private string GetMixValveGroup()
        {
            // With no group set, "" means a group is valid for this type and valve combination,
            // while "---" marks the case where it is not. SetMixValveGroup maps both back to
            // int.MinValue.
            if (MixValveGroupId == int.MinValue)
            {
                if (ValveGroupValid())
                    return "";
                return "---";
            }
            return MixValveGroupId.ToString();
        }

        private string GetTapPoolDescription()
        {
            // Same pattern as the valve group: a missing pool shows "" where a pool is valid for
            // the type, otherwise "---".
            if (TapPool == null)
            {
                if (TapPoolValid())
                {
                    return "";
                }
                return "---";
            }
            return TapPool.DisplayMember;
        }

        private string GetModulNr()
        {
            if (TapLayout == null)
            {
                return "?";
            }
            return TapLayout.ModuleNr.ToString();
        }

        private string GetValveDescription()
        {
            if (Valve == null)
            {
                return "";
            }
            return GetCanDescription(Valve.CanNode, Valve.Number);
        }

        private string GetEmptyIndicatorDescription()
        {
            // A missing indicator shows NotAssigned only where the layout type allows one.
            // Subscriber indicators show their address instead of a bus.number pair.
            if (EmptyIndicator == null)
            {
                if (EmptyIndicatorPossible())
                    return Ausgabetexte.NotAssigned;

                return "";
            }
            if (EmptyIndicator.IsSubscriber)
            {
                return EmptyIndicator.GetAddress();
            }
            return GetCanDescription(EmptyIndicator.CanNode, EmptyIndicator.Number);
        }

        public void ApplyEmptyIndicatorAndPersist(EmptyIndicator emptyIndicator)
        {
            EmptyIndicator = emptyIndicator;
            // The layout is written to storage only when it already has a database id; for a new
            // line (int.MinValue) the change stays in memory.
            if (TapLayout.Id != int.MinValue)
            {
                DataLoaderFactory.Instance.GetDataLoader().GetTapLayoutCtl().Alter(TapLayout);
            }
        }

        private void SetEmptyIndicatorCanNodeAndNumber(String value)
        {
            CanNode canNode = null;
            int number = int.MinValue;
            GetCanNodeAndNumber(value, ref canNode, ref number);
            // Parsing failures and unknown buses leave everything unchanged and write nothing.
            if (canNode != null && number != int.MinValue)
            {
                if (EmptyIndicator == null)
                {
                    EmptyIndicator = new EmptyIndicator(ModuleNr);
                    TapLayout.SetEmptyIndicator(EmptyIndicator);
                }
                else if (EmptyIndicator.IsSubscriber)
                {
                    LogWriter.Instance.Log(MessageType.INFO, "BeverageLine: Adresse eines abonnierten Leermelders wird nicht überschrieben: " + EmptyIndicator.GetTechnicalDescription());
                    return;
                }
                EmptyIndicator.SetCanNode(canNode);
                EmptyIndicator.Number = number;
                // The indicator is stored before the layout that refers to it. This setter
                // persists immediately, unlike the valve and flow counter setters.
                DataLoaderFactory.Instance.GetDataLoader().GetEmptyIndicatorCtl().Alter(EmptyIndicator);
                DataLoaderFactory.Instance.GetDataLoader().GetTapLayoutCtl().Alter(TapLayout);
            }
        }

        private void SetValveCanNodeAndNumber(String value)
        {
            CanNode canNode = null;
            int number = int.MinValue;
            GetCanNodeAndNumber(value, ref canNode, ref number);
            if (canNode != null && number != int.MinValue)
            {
                if (Valve == null)
                {
                    // A new valve takes the module of the looked-up CAN node, while a new flow
                    // counter below uses the line's ModuleNr.
                    Valve = new Valve(canNode.ModuleNr);
                }
                Valve.SetCanNode(canNode);
                Valve.Number = number;
            }
        }

        private void SetFlowCounterCanNodeAndNumber(String value)
        {
            CanNode canNode = null;
            int number = int.MinValue;
            GetCanNodeAndNumber(value, ref canNode, ref number);
            if (canNode != null && number != int.MinValue)
            {
                if (FlowCounter == null)
                {
                    FlowCounter = new FlowCounter(ModuleNr);
                }
                FlowCounter.SetCanNode(canNode);
                FlowCounter.Number = number;
            }
        }
        private void SetMixValveGroup(String value)
        {
            if (string.IsNullOrEmpty(value) || value == "---")
            {
                MixValveGroupId = int.MinValue;
                return;
            }
            MixValveGroupId = Convert.ToInt32(value);
        }


        private string GetFlowCounterDescription()
        {
            if (FlowCounter == null)
            {
                // A missing flow counter shows the time-control text when the valve type and
                // layout support dosing by opening time.
                if (FlowCounterTimeControl())
                {
                    return Ausgabetexte.Zeitsteuerung;
                }
                return "";
            }
            return GetCanDescription(FlowCounter.CanNode, FlowCounter.Number);
        }

        private void SetDrinkArticleGroup(String value)
        {
            // Empty input is ignored. Non-numeric input makes Convert.ToInt32 throw, which is not
            // caught here.
            if (string.IsNullOrEmpty(value))
            {
                return;
            }
            if (MixArticle != null && DataLoaderFactory.Instance.GetDataLoader().GetDrinkArticleGroupsCtl() != null)
                MixArticle.DrinkArticleGroup = DataLoaderFactory.Instance.GetDataLoader().GetDrinkArticleGroupsCtl().GetDrinkArticleGroup(DrinkArticleGroupTypeEnum.POOL, Convert.ToInt32(value));
        }

        private string GetLineLength()
        {
            if (TapLayout != null)
            {
                return TapLayout.GetLineLengthText();
            }
            return "";
        }

        private string GetLineDiameterMm10()
        {
            if (TapLayout != null)
            {
                return TapLayout.GetLineDiameterText();
            }
            return "";
        }

        private string GetVolumeLiter()
        {
            // Volume is shown only when both length and diameter are set; 1.5 litres gives "1.50"
            // in the current culture's decimal format.
            if (TapLayout == null || TapLayout.LineLengthMm == int.MinValue || TapLayout.LineDiameterMm10 == int.MinValue)
            {
                return "";
            }
            return TapLayout.VolumeLiter.ToString("0.00");
        }
        private string GetDrinkArticleGroup()
        {
            // The mix article's group takes priority. The tap-pool branch expects its article to
            // have a group.
            if (MixArticle != null && MixArticle.DrinkArticleGroup != null)
            {
                return MixArticle.DrinkArticleGroup.Number.ToString();
            }
            if (TapPool != null && TapPool.DrinkArticle != null)
            {
                return TapPool.DrinkArticle.DrinkArticleGroup.Number.ToString();
            }
            return "";
        }

        /// <summary>
        /// Bus 3 with number 12 gives "3.12"; a null node with an unset number gives "?.?".
        /// </summary>
        private string GetCanDescription(CanNode canNode, int number)
        {
            string description;
            if (canNode == null)
            {
                description = "?.";
            }
            else
            {
                description = canNode.BusId.ToString() + ".";
            }
            if (number == int.MinValue)
            {
                description += "?";
            }
            else
            {
                description += number.ToString();
            }
            return description;
        }

        /// <summary>
        /// Only text with exactly two dot-separated parts is handled: "3.12" gives bus 3 and number
        /// 12. Text like "3.12.5" leaves both outputs as the caller set them.
        /// </summary>
        private void GetCanNodeAndNumber(string value, ref CanNode canNode, ref int number)
        {
            if (string.IsNullOrEmpty(value))
            {
                canNode = null;
                number = int.MinValue;
                return;
            }

            string[] split = value.Split('.');

            if (split.Length == 2)
            {
                int busId = int.MinValue;
                try
                {
                    busId = Convert.ToInt32(split[0]);
                    number = Convert.ToInt32(split[1]);
                }
                catch (Exception)
                {
                    number = int.MinValue;
                }
                canNode = DataLoaderFactory.Instance.GetDataLoader().GetCanNodeCtl().GetCanNodeByBus(ModuleNr, busId);
            }
        }

        internal bool TapPoolValid()
        {
            return MuxBeverageLine.IsTapPoolValid(TapLayoutType);
        }

        internal bool ValveGroupValid()
        {
            return MuxBeverageLine.IsValveGroupValid(TapLayoutType, Valve != null);
        }
        
        internal bool FlowCounterTimeControl()
        {
            // ohne Durchflusszähler, kann über einen verstellbaren Öffnungszeitraum nach einem einmaligen Schankbonbon gesteuert werden
            return MuxBeverageLine.SupportsFlowCounterTimeControl(
                Valve?.Type,
                TapLayoutType,
                FlowCounter == null);
        }

        internal bool FlowCounterTimeControlIsPossible()
        {
            return MuxBeverageLine.IsFlowCounterTimeControlPossible(Valve?.Type, TapLayoutType);
        }

        internal bool EmptyIndicatorPossible()
        {
            return MuxBeverageLine.IsEmptyIndicatorPossible(TapLayoutType);
        }

        internal override DBKey GetSortKey()
        {
            int moduleNr = ModuleNr;
            // The address packs bus and number as bus*100+number, so bus 2 number 7 gives 207. A
            // missing element gets int.MaxValue, the largest key value.
            int valveAddress = Valve != null && Valve.CanNode != null ? Valve.BusId * 100 + Valve.Number : int.MaxValue;
            int flowCounterAddress = FlowCounter != null ? FlowCounter.BusId * 100 + FlowCounter.Number : int.MaxValue;
            return new DBKey(ModuleNr, moduleNr, valveAddress, flowCounterAddress);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as BeverageLine);
        }

        public bool Equals(BeverageLine other)
        {
            // Equality compares Id, TapLayout, MixValveGroupId and layout type. The hash below
            // leaves out MixValveGroupId, which still keeps equal lines hashing equal.
            return other != null &&
                   Id == other.Id &&
                   EqualityComparer<TapLayout>.Default.Equals(TapLayout, other.TapLayout) &&
                   MixValveGroupId == other.MixValveGroupId &&
                   TapLayoutType == other.TapLayoutType;
        }

        public override int GetHashCode()
        {
            int hashCode = -339824442;
            hashCode = hashCode * -1521134295 + Id.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<TapLayout>.Default.GetHashCode(TapLayout);
            hashCode = hashCode * -1521134295 + TapLayoutType.GetHashCode();
            return hashCode;
        }

        internal bool IsMultiuse()
        {
            // Only a line with a valve can be multi-use; the answer comes from the valve's module
            // domain state.
            if (Valve == null) return false;
            return Valve.GetModuleDomainState().IsMultiModule;
        }
    }
}

/*
 * Turns a dispenser template's entries into new tap layouts and maintains those entries. Each
 * entry marks which parts to build through its ValveId, FlowCounterId, EmptyIndicatorId and
 * TapPoolId, where int.MinValue means none. InsertWithSelfReferences sets these after the entry
 * has its own Id. CrtTapLayouts expands every entry into one or more layouts via CrtTapLayout,
 * then links valves to their mix partners within the same repeat round.
 */
namespace ObsaTra.Model.DataCtl
{
    using ObsaTra.Model.Data;
    using ObsaTra.Model.DataFactory;
    using ObsaTra.Model.InitData;
    using ObsaTra.Model.Reservoir;
    using ObsaTra.Model.Template;
    using System.Collections.Generic;
    using System.Linq;

    public class TemplateDispencerDataCtl : TaltanorSystemCtl
    {
        /// <summary>
        /// CrtTapLayouts replaces this placeholder in an entry's description with the 1-based round
        /// number, and SupportsRepeat checks for it.
        /// </summary>
        internal const string RepeatPlaceholder = "{x}";

        public TemplateDispencerDataCtl(TemplateDispencerDataFactory smartFactory, TemplateDispencerDataReservoir smartReservoir) : base()
        {
            this.SetReservoir(smartReservoir);
            this.SetFactory(smartFactory);
        }

        internal TemplateDispencerDataReservoir GetReservoir()
        {
            return this.smartReservoir as TemplateDispencerDataReservoir;
        }

        internal override bool Alter(SmartProduct smartProduct)
        {
            return this.AlterByIndex(smartProduct);
        }

        internal List<TapLayout> CrtTapLayouts(short moduleNr, TemplateDispencer templateDispencer, int repeat)
        {
            // tapLayouts, templateDispencerDataList and repeatRounds grow together, so one index
            // gives a layout, its source entry and its round.
            List<TapLayout> tapLayouts = new List<TapLayout>();
            List<TemplateDispencerData> templateDispencerDataList = new List<TemplateDispencerData>();
            List<int> repeatRounds = new List<int>();
            Dictionary<string, Valve> valvesByTemplateRoundKey = new Dictionary<string, Valve>();

            foreach (TemplateDispencerData templateDispencerData in this.GetTemplateData(templateDispencer))
            {
                // Rounds are the inner loop, so entries A and B with repeat 2 give A1, A2, B1, B2.
                // A repeat of 0 or less yields an empty list.
                for (int round = 0; round < repeat; round++)
                {
                    TemplateDispencerData templateDispencerDataCopy = TemplateDispencerData.Clone(templateDispencerData);
                    // Working on a clone keeps the stored entry unchanged. A description "Tap {x}"
                    // becomes "Tap 1" and then "Tap 2".
                    templateDispencerDataCopy.Description = templateDispencerDataCopy.Description.Replace(RepeatPlaceholder, (round + 1).ToString());

                    TapLayout tapLayout = this.CrtTapLayout(moduleNr, templateDispencerDataCopy);
                    tapLayouts.Add(tapLayout);
                    templateDispencerDataList.Add(templateDispencerData);
                    repeatRounds.Add(round);

                    if (tapLayout.Valve != null)
                    {
                        // Valves are indexed by source entry Id and round, so partners can be
                        // found once all layouts exist, including ones built later in the loop.
                        valvesByTemplateRoundKey[this.GetValveKey(templateDispencerData.Id, round)] = tapLayout.Valve;
                    }
                }
            }

            for (int idx = 0; idx < tapLayouts.Count; idx++)
            {
                Valve valve = tapLayouts[idx].Valve;
                int mixPartnerId = templateDispencerDataList[idx].ValveMixPartnerId;

                if (valve != null && mixPartnerId != int.MinValue)
                {
                    Valve mixPartnerValve;
                    // The partner is looked up in the same round only, so entry 7 pointing to 9
                    // links round 1 of 7 with round 1 of 9. A partner with no valve, or one not in
                    // this template, is logged as a warning and left unlinked.
                    if (valvesByTemplateRoundKey.TryGetValue(this.GetValveKey(mixPartnerId, repeatRounds[idx]), out mixPartnerValve))
                    {
                        valve.SetMixPartner(mixPartnerValve);
                    }
                    else
                    {
                        LogWriter.Instance.Log(MessageType.WARNING, "TemplateDispencerDataCtl.CrtTapLayouts: Mixpartner " + mixPartnerId.ToString() + " der Vorlage konnte nicht zugeordnet werden für " + valve.GetTechnicalDescription());
                    }
                }
            }

            return tapLayouts;
        }

        internal List<TemplateDispencerData> GetTemplateData(TemplateDispencer templateDispencer)
        {
            return this.GetReservoir().GetSmartProducts().FindAll(x => x.TemplateDispencerId.Equals(templateDispencer.Id));
        }

        /// <summary>
        /// Builds an unsaved entry for the given template, taking the default flow counter template
        /// when one exists.
        /// </summary>
        internal TemplateDispencerData CreateNew(int templateDispencerId)
        {
            TemplateDispencerData result = new TemplateDispencerData();
            result.TemplateDispencerId = templateDispencerId;

            FlowCounterTemplate flowCounterTemplateDefault = this.GetDataLoader().GetFlowCounterTemplateCtl().GetDefaultTemplate();
            if (flowCounterTemplateDefault != null)
            {
                result.FlowCounterTemplateID = flowCounterTemplateDefault.Id;
            }

            return result;
        }

        internal bool SupportsRepeat(TemplateDispencer templateDispencer)
        {
            return this.GetTemplateData(templateDispencer).Exists(x => x.Description.Contains(RepeatPlaceholder));
        }

        internal List<TemplateDispencerData> GetMixPartnersAvailableToUse(int templateDispencerId, int excludeId)
        {
            // Candidates are the template's other entries, excluding the entry being edited.
            return this.GetReservoir().GetSmartProducts().FindAll(x =>
                x.TemplateDispencerId == templateDispencerId && x.Id != excludeId);
        }

        internal bool InsertWithSelfReferences(TemplateDispencerData templateDispencerData, bool useValve, bool useFlowCounter, bool useEmptyIndicator, bool useTapPool)
        {
            // The entry is inserted first to obtain its Id, and the part ids are then set to that
            // Id or int.MinValue and saved with Update. A failed insert returns false before any
            // part id is set.
            if (!this.Insert(templateDispencerData))
            {
                return false;
            }

            templateDispencerData.ValveId = useValve ? templateDispencerData.Id : int.MinValue;
            templateDispencerData.FlowCounterId = useFlowCounter ? templateDispencerData.Id : int.MinValue;
            templateDispencerData.EmptyIndicatorId = useEmptyIndicator ? templateDispencerData.Id : int.MinValue;
            templateDispencerData.TapPoolId = useTapPool ? templateDispencerData.Id : int.MinValue;
            return this.Update(templateDispencerData, templateDispencerData.DBKey);
        }

        private string GetValveKey(int templateDispencerDataId, int round)
        {
            // The separator keeps keys distinct: entry 1 round 12 gives "1|12", while entry 11
            // round 2 gives "11|2".
            return templateDispencerDataId.ToString() + "|" + round.ToString();
        }

        internal TapLayout CrtTapLayout(short moduleNr, TemplateDispencerData templateDispencerData)
        {
            // Each part is created only when its id is not int.MinValue. It is named after the
            // entry description and run through its initializer before it is attached.
            TapLayout tapLayout = new TapLayout(moduleNr);

            if (templateDispencerData.ValveId != int.MinValue)
            {
                InitializerValve initializerValve = new InitializerValve();
                Valve valveCreated = new Valve(moduleNr);
                valveCreated.Name = templateDispencerData.Description;
                valveCreated.Type = templateDispencerData.ValveTypeEnum;
                initializerValve.FirstInit(valveCreated);

                tapLayout.SetValve(valveCreated);
                tapLayout.Type = templateDispencerData.TapLayoutTypeEnum;
            }

            if (templateDispencerData.FlowCounterId != int.MinValue)
            {
                InitializerFlowCounter initializerFlowCounter = new InitializerFlowCounter();
                FlowCounter flowCounterCreated = new FlowCounter(moduleNr);
                flowCounterCreated.Name = templateDispencerData.Description;
        
                flowCounterCreated.FlowCounterTemplate = this.GetDataLoader().GetFlowCounterTemplateCtl().GetTemplate(templateDispencerData.FlowCounterTemplateID);
                
                initializerFlowCounter.FirstInit(flowCounterCreated);
                tapLayout.SetFlowCounter(flowCounterCreated);
            }
            
            if (templateDispencerData.EmptyIndicatorId != int.MinValue)
            {
                InitializerEmptyIndicator initializerEmptyIndicator = new InitializerEmptyIndicator();
                EmptyIndicator emptyIndicator = new EmptyIndicator(moduleNr);
                emptyIndicator.Name = templateDispencerData.Description;
                emptyIndicator.Type = templateDispencerData.EmptyIndicatorType;
                emptyIndicator.Mode = templateDispencerData.EmptyIndicatorMode;
                initializerEmptyIndicator.FirstInit(emptyIndicator);

                tapLayout.SetEmptyIndicator(emptyIndicator);
            }
            
            // This block comes after the valve block, so a tap pool overrides the layout type set
            // from the valve with TAP_POOL.
            if (templateDispencerData.TapPoolId != int.MinValue)
            {
                TapPool tapPool = new TapPool(moduleNr);
                InitTapPool initTapPool = new InitTapPool();
                initTapPool.FirstInit(tapPool);

                // The pool gets a new drink article with no PLU and no global article, typed
                // TAP_POOL, which is passed to ForecastDrinkArticleGroup before it is attached.
                DrinkArticle drinkArticle = new DrinkArticle();
                drinkArticle.Plu = int.MinValue;
                drinkArticle.Name = templateDispencerData.Description;
                drinkArticle.GroupId_obsolete = 0;
                drinkArticle.GlobalArticle = SysPlaceholder.NoGlobalArticle; 
                drinkArticle.SetType(DrinkArticleTypeEnum.TAP_POOL);
                this.GetDataLoader().GetDrinkArticleCtl().ForecastDrinkArticleGroup(drinkArticle);
                tapPool.SetDrinkArticle(drinkArticle);

                tapLayout.SetTapPool(tapPool);
                tapLayout.Type = TapLayoutTypeEnum.TAP_POOL;
            }

            return tapLayout;
        }
    }
}

/*
 * Checks the system-wide GlobalSettings record: first that exactly one exists, then each record's
 * values through range checks and comparisons between its time limits. Validate(short) ignores the
 * module number and passes every record to Validate(SmartProduct). That method runs the
 * time-limit, accounting-period and user-setting groups chosen by FilterFormConnectorEnum. Every
 * group writes into the one container passed down, so all findings of a run end up together.
 * Comparisons involving PoolDebitConversionMinutes run only when DataLoaderFactory reports a major
 * version of 49 or higher.
 */
using ObsaTra.Model.Mux;
using ObsaTra.DataManager;
using ObsaTra.Model.Data;

namespace ObsaTra.Model.Validater
{
    #region Class: GlobalSettingsValidator -----------------------------------------
    internal class GlobalSettingsValidator : TaltanorValidator
    {
        #region --- constructor ---------------------------------------------------
        #endregion
        #region  -- isModuleData ----------------------------------------------------

        internal override bool IsModuleData
        {
            get { return false; }
        }
        #endregion

        #region --- public methods ------------------------------------------------
        internal override TaltanorMessageContainer Validate(short moduleNr)
        {
            TaltanorMessageContainer taltanorMessageContainer = new TaltanorMessageContainer(Name);
            // The serious error depends only on what GetGetGlobalSettings(false) returns. The
            // count check below reads the reservoir directly and runs whatever that result was.
            if (GetDataLoader().GetGlobalSettingsCtl().GetGetGlobalSettings(false) == null)
            {
                taltanorMessageContainer.Add(MessageType.ERROR_SERIOUS,
                    "ATTENTION ! No Global Settings in System !");
            }

            // Any count other than one, including zero, adds this ERROR, and the loop below still
            // validates whatever records exist.
            if (GetDataLoader().GetGlobalSettingsCtl().GetReservoir().GetSmartProducts().Count != 1)
            {
                taltanorMessageContainer.Add(MessageType.ERROR,
                    "ATTENTION ! More then one Global Settings in System !");
            }

            foreach (GlobalSettings globalSettings in GetDataLoader().GetGlobalSettingsCtl().GetReservoir().GetSmartProducts())
            {
                Validate(globalSettings, taltanorMessageContainer);
            }

            return taltanorMessageContainer;
        }

        #endregion

        #region --- internal methods ----------------------------------------------
        internal override void Validate(SmartProduct smartProduct, TaltanorMessageContainer taltanorMessageContainer)
        {
            // The type is tested with "as", so a product of the wrong type becomes an ERROR
            // message instead of a cast exception.
            GlobalSettings globalSettings = (smartProduct as GlobalSettings);
            if (globalSettings == null)
            {
                taltanorMessageContainer.Add(
                    MessageType.ERROR,
                    smartProduct.GetTechnicalDescription (),
                    Ausgabetexte.WrongSmartProductType
                        .Replace("{0}", smartProduct.GetTechnicalDescription())
                        .Replace("{1}", "GlobalSettings"),
                    "");
            }
            else
            {
                // These are separate ifs, not else branches, so UNKNOWN (no filter) runs all three groups in
                // turn.
                if (FilterFormConnectorEnum == FormConnectorEnum.UNKNOWN ||
                    FilterFormConnectorEnum == FormConnectorEnum.TIME_LIMITS)
                {
                    // Each group method can also be called on its own with the same container, so
                    // it does not depend on the filter test here.
                    ValidateTimeLimits(globalSettings, taltanorMessageContainer);
                }
                if (FilterFormConnectorEnum == FormConnectorEnum.UNKNOWN ||
                FilterFormConnectorEnum == FormConnectorEnum.ACCOUNTING_PERIODS)
                {
                    ValidateAccountingPeriods(globalSettings, taltanorMessageContainer);
                }
                if (FilterFormConnectorEnum == FormConnectorEnum.UNKNOWN ||
                FilterFormConnectorEnum == FormConnectorEnum.USER_SETTINGS)
                {
                    ValidateUserSettings(globalSettings, taltanorMessageContainer);
                }
            }
        }

        internal void ValidateAccountingPeriods(GlobalSettings globalSettings, TaltanorMessageContainer taltanorMessageContainer)
        {
            // Range validation:
            Range.ValidateRange(taltanorMessageContainer, "ArticleSettleMinutes", globalSettings.ArticleSettleMinutes);
            // Each call passes the parameter's name together with its value, and any range message
            // goes into the same container as the logical checks below.
            Range.ValidateRange(taltanorMessageContainer, "ValveSettleMinutes", globalSettings.ValveSettleMinutes);
            Range.ValidateRange(taltanorMessageContainer, "PoolSettleMinutes", globalSettings.PoolSettleMinutes);

            if (DataLoaderFactory.Instance.GetMajorVersion() >= 49)
            {
                // When both values are zero the comparison is skipped. Otherwise a conversion time
                // not above the settle time gives an INFO, for example conversion 30 with settle
                // 60, or 0 with 10.
                if (globalSettings.PoolDebitConversionMinutes != 0 || globalSettings.PoolSettleMinutes != 0)
                {
                    if (globalSettings.PoolDebitConversionMinutes <= globalSettings.PoolSettleMinutes)
                    {
                        taltanorMessageContainer.Add(
                            MessageType.INFO,
                            Ausgabetexte.PoolDebitConversion + " (" + globalSettings.PoolDebitConversionMinutes.ToString() +
                            ") " + Ausgabetexte.ShouldToBeGreaterAs +
                            " " + Ausgabetexte.PoolSettleTime + " (" + globalSettings.PoolSettleMinutes.ToString() + ")");
                    }
                }
            }
        }

        internal void ValidateUserSettings(GlobalSettings globalSettings, TaltanorMessageContainer taltanorMessageContainer)
        {
            // Any DayChangeTime other than GlobalSettings.RecommendedDayChangeTime produces only
            // an INFO, never an error.
            if (globalSettings.DayChangeTime != GlobalSettings.RecommendedDayChangeTime)
            {
                taltanorMessageContainer.Add(
                    MessageType.INFO,
                    Ausgabetexte.DayChangeTimeRecommendation);
            }
        }

        internal void ValidateTimeLimits(GlobalSettings globalSettings, TaltanorMessageContainer taltanorMessageContainer)
        {
            // Range validation:
            Range.ValidateRange(taltanorMessageContainer, "MinusCreditDeleteMinutes", globalSettings.MinusCreditDeleteMinutes);
            // Range checks run first, and the logical checks below run whatever they found, so one
            // out-of-range value can also appear in a comparison message.
            Range.ValidateRange(taltanorMessageContainer, "PoolDebitConversionMinutes", globalSettings.PoolDebitConversionMinutes);
            Range.ValidateRange(taltanorMessageContainer, "CreditDeleteMinutes", globalSettings.CreditDeleteMinutes);
            Range.ValidateRange(taltanorMessageContainer, "HeelDeleteMinutes", globalSettings.HeelDeleteMinutes);
            Range.ValidateRange(taltanorMessageContainer, "LowerDeleteMinutes", globalSettings.LowerDeleteMinutes);

            // Value Logical Checks:
            // check mismatching time limits
            if (globalSettings.CreditDeleteMinutes <= globalSettings.PoolSettleMinutes)
            {
                // This comparison has no zero exception: CreditDeleteMinutes 0 with
                // PoolSettleMinutes 0 still gives the INFO, and so does 60 with 60.
                taltanorMessageContainer.Add(
                    MessageType.INFO,
                    Ausgabetexte.CreditDeleteMinutes + " (" + globalSettings.CreditDeleteMinutes.ToString() +
                    ") " + Ausgabetexte.ShouldToBeGreaterAs +
                    " " + Ausgabetexte.PoolSettleMinutes + " (" + globalSettings.PoolSettleMinutes.ToString() + ")");
            }

            if (DataLoaderFactory.Instance.GetMajorVersion() >= 49)
            {
                // This is the same comparison as in ValidateAccountingPeriods. With
                // FormConnectorEnum.UNKNOWN both methods run, and each adds this INFO.
                if (globalSettings.PoolDebitConversionMinutes != 0 || globalSettings.PoolSettleMinutes != 0)
                {
                    if (globalSettings.PoolDebitConversionMinutes <= globalSettings.PoolSettleMinutes)
                    {
                        taltanorMessageContainer.Add(
                            MessageType.INFO,
                            Ausgabetexte.PoolDebitConversion + " (" + globalSettings.PoolDebitConversionMinutes.ToString() +
                            ") " + Ausgabetexte.ShouldToBeGreaterAs +
                            " " + Ausgabetexte.PoolSettleTime + " (" + globalSettings.PoolSettleMinutes.ToString() + ")");
                    }
                }

                // This is the only WARNING in the class. It applies when
                // MuxMinusCreditDelete.IsGlobalActive accepts the minus-credit value and that
                // value is not above the conversion time. For example, 120 against 120 warns,
                // while 180 against 120 does not.
                if (globalSettings.MinusCreditDeleteMinutes != 0 || globalSettings.PoolDebitConversionMinutes != 0)
                {
                    if (MuxMinusCreditDelete.IsGlobalActive(globalSettings.MinusCreditDeleteMinutes) && 
                        globalSettings.MinusCreditDeleteMinutes <= globalSettings.PoolDebitConversionMinutes)
                    {
                        taltanorMessageContainer.Add(
                            MessageType.WARNING,
                            Ausgabetexte.MinusCreditDelete + " (" + globalSettings.MinusCreditDeleteMinutes.ToString() +
                            ") " + Ausgabetexte.ShouldToBeGreaterAs +
                            " " + Ausgabetexte.PoolDebitConversion + " (" + globalSettings.PoolDebitConversionMinutes.ToString() + ")");
                    }
                }
            }
        }
        #endregion
    }
    #endregion
}

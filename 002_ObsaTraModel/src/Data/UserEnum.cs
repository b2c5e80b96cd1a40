namespace ObsaTra.Model.Data
{
    /// <summary>
    /// Ids of the reserved users that User shows with a fixed label; the values are those of
    /// SpecialUserEnum (NOTHING is the id of the "no user" placeholder).
    /// </summary>
    public enum UserEnum
    {
        NOTHING = SpecialUserEnum.INVALID,
        BREAKFAST_CARD_LOGIN = SpecialUserEnum.BREAKFIRST,
        RESTART_KEY = SpecialUserEnum.DISPLAY_LOCK,
        ZVT_CARD_LOGIN = SpecialUserEnum.ZVT_PAYMENT,
        CARD_LOGIN = SpecialUserEnum.SELF_SERVICE_CUSTOMER_CARD,
        HOTEL_LOGIN = SpecialUserEnum.SELF_SERVICE_HOTEL,
        DEBIT_LOGIN = SpecialUserEnum.SELF_SERVICE_DEBIT,
        SECOND_TIME_STAMP = SpecialUserEnum.SELF_SERVICE_DEFAULT,
        SELFSERVICE = SpecialUserEnum.SELF_SERVICE_DEFAULT,
        CASH_COUNTER = SpecialUserEnum.SELF_SERVICE_CREDITS,
        SCREENSAVER = SpecialUserEnum.SELF_SERVICE_INFO,
        SYSTEM = SpecialUserEnum.SYSTEM
    }
}

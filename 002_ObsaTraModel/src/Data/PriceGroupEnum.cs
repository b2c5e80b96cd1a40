namespace ObsaTra.Model.Data
{
    /// <summary>
    /// Price groups 1 to 4 choose Price1InCent to Price4InCent of an article; new users start in
    /// the bar group.
    /// </summary>
    public enum PriceGroupEnum
    {
        BAR = 1
    }
}

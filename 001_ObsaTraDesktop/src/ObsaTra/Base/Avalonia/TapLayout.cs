namespace ObsaTra.Base.Avalonia;

/// <summary>
/// The 21 column slots of the tap layout table that TapLayoutPresets builds and checks; a slot
/// that is null is missing.
/// </summary>
public class TapLayout
{
    public LayoutColumn? LayoutColumn1 { get; set; }
    public LayoutColumn? LayoutColumn2 { get; set; }
    public LayoutColumn? LayoutColumn3 { get; set; }
    public LayoutColumn? LayoutColumn4 { get; set; }
    public LayoutColumn? LayoutColumn5 { get; set; }
    public LayoutColumn? LayoutColumn6 { get; set; }
    public LayoutColumn? LayoutColumn7 { get; set; }
    public LayoutColumn? LayoutColumn8 { get; set; }
    public LayoutColumn? LayoutColumn9 { get; set; }
    public LayoutColumn? LayoutColumn10 { get; set; }
    public LayoutColumn? LayoutColumn11 { get; set; }
    public LayoutColumn? LayoutColumn12 { get; set; }
    public LayoutColumn? LayoutColumn13 { get; set; }
    public LayoutColumn? LayoutColumn14 { get; set; }
    public LayoutColumn? LayoutColumn15 { get; set; }
    public LayoutColumn? LayoutColumn16 { get; set; }
    public LayoutColumn? LayoutColumn17 { get; set; }
    public LayoutColumn? LayoutColumn18 { get; set; }
    public LayoutColumn? LayoutColumn19 { get; set; }
    public LayoutColumn? LayoutColumn20 { get; set; }
    public LayoutColumn? LayoutColumn21 { get; set; }
}

/// <summary>
/// One column of the tap layout table. Two columns are equal when they show the same column, so
/// TapLayoutPresets can find a column that stands in two slots.
/// </summary>
public record LayoutColumn(Model.TapLayoutColumn? TapLayoutColumn);

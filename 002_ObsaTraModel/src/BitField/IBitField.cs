namespace ObsaTra.Model.BitField
{
    /// <summary>
    /// Marks a struct whose properties, each with a BitFieldInfoAttribute, are packed into one
    /// number by BitFieldExtensions.
    /// </summary>
    public interface IBitField
    {
    }
}

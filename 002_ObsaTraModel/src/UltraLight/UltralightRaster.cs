/*
 * Names a grid of columns and rows. The constructor takes columns before rows, and ToString
 * returns only the description text.
 */
namespace ObsaTra.Model.UltraLight
{
    public class UltralightRaster
    {
        internal int RowCount { get; set; }
        internal int ColCount { get; set; }
        internal string Description { get; set; }
        public UltralightRaster(string description, int colCount, int rowCount)
        {
            this.Description = description;
            this.RowCount = rowCount;
            this.ColCount = colCount;
        }

        public override string ToString()
        {
            return this.Description;
        }
    }
}

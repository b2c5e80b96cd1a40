/*
 * A SmartProduct subtype that adds ten optional string properties, Field01 through Field010, and
 * no behaviour of its own.
 */
namespace ObsaTra.Model.Export
{
    public class ExportLine : SmartProduct
    {
        public string? Field01 { get; set; }
        public string? Field02 { get; set; }
        public string? Field03 { get; set; }
        public string? Field04 { get; set; }
        public string? Field05 { get; set; }
        public string? Field06 { get; set; }
        public string? Field07 { get; set; }
        public string? Field08 { get; set; }
        public string? Field09 { get; set; }
        public string? Field010 { get; set; }
    }
}

/*
 * Offers character encodings as choices. The three-string SelectorItem constructor is used, so the
 * display text is given directly rather than translated. IdString holds the shown encoding name,
 * such as Windows-1252, and every Id is int.MinValue. Entries are therefore found through
 * GetSelectorItem(string) or by text, not by number.
 */
namespace ObsaTra.Model
{
    public class SelectorGetZeichenkodierung : Selector
    {
        public SelectorGetZeichenkodierung()
        {
            items.Add(new SelectorItem("PC850", "IBM 850", "IBM 850"));
            items.Add(new SelectorItem("PC866", "IBM 866", "IBM 866"));
            items.Add(new SelectorItem("ISO8859_2", "ISO 8859-2", "ISO 8859-2"));
            items.Add(new SelectorItem("ISO8859_7", "ISO 8859-7", "ISO 8859-7"));
            items.Add(new SelectorItem("ISO8859_15", "ISO 8859-15", "ISO 8859-15"));
            items.Add(new SelectorItem("WPC1250", "Windows-1250", "Windows-1250"));
            items.Add(new SelectorItem("WPC1251", "Windows-1251", "Windows-1251"));
            items.Add(new SelectorItem("WPC1252", "Windows-1252", "Windows-1252"));
            items.Add(new SelectorItem("WPC1253", "Windows-1253", "Windows-1253"));
            items.Add(new SelectorItem("WPC1254", "Windows-1254", "Windows-1254"));
            items.Add(new SelectorItem("WPC1255", "Windows-1255", "Windows-1255"));
            items.Add(new SelectorItem("WPC1256", "Windows-1256", "Windows-1256"));
            items.Add(new SelectorItem("WPC1257", "Windows-1257", "Windows-1257"));
            items.Add(new SelectorItem("WPC1258", "Windows-1258", "Windows-1258"));
        }
    }
}

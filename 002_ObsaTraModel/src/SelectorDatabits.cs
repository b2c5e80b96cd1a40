/*
 * Offers 5 to 8 data bits as choices; each Id is the bit count.
 */
namespace ObsaTra.Model
{
    public class SelectorDatabits : Selector
    {
        public SelectorDatabits()
        {
            items.Add(new SelectorItem("5", 5));
            items.Add(new SelectorItem("6", 6));
            items.Add(new SelectorItem("7", 7));
            items.Add(new SelectorItem("8", 8));
        }
    }
}

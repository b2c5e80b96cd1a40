/*
 * Offers one or two stop bits; each Id is the count.
 */
namespace ObsaTra.Model
{
    public class SelectorStopBits : Selector
    {
        public SelectorStopBits()
        {
            items.Add(new SelectorItem("1", 1));
            items.Add(new SelectorItem("2", 2));
        }
    }
}

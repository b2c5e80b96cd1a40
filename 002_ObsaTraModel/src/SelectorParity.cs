/*
 * Offers parity N, E and O, keyed by IdString; Id stays 0.
 */
namespace ObsaTra.Model
{
    public class SelectorParity : Selector
    {
        public SelectorParity()
        {
            items.Add(new SelectorItem("N", "N"));
            items.Add(new SelectorItem("E", "E"));
            items.Add(new SelectorItem("O", "O"));
        }
    }
}

/*
 * Offers German and English; IdString holds the language code, de or en.
 */
namespace ObsaTra.Model
{
    public class SelectorLanguage : Selector
    {
        public SelectorLanguage()
        {
            items.Add(new SelectorItem("German", "de"));
            items.Add(new SelectorItem("English", "en"));
        }
    }
}

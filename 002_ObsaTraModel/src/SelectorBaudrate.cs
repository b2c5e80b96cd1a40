/*
 * Offers the serial baud rates from 1200 to 115200 as choices. Each Id is the rate, and its text
 * form is the identifier that SelectorItem passes through Util.Translate.
 */
namespace ObsaTra.Model
{
    public class SelectorBaudrate : Selector
    {
        public SelectorBaudrate()
        {
            items.Add(new SelectorItem("1200", 1200));
            items.Add(new SelectorItem("2400", 2400));
            items.Add(new SelectorItem("4800", 4800));
            items.Add(new SelectorItem("9600", 9600));
            items.Add(new SelectorItem("19200", 19200));
            items.Add(new SelectorItem("38400", 38400));
            items.Add(new SelectorItem("57600", 57600));
            items.Add(new SelectorItem("115200", 115200));
        }

    }
}

/*
 * Holds an ordered list of SelectorItem entries for choice lists. The list is filled from an
 * enum's values, from plain integer ids, or by subclasses through the protected items list.
 * Lookups scan in list order and return the first match by Text, Id or IdString, or null.
 * GetSelectors and GetKeyValuePair hand out the entries in that same order, the latter as Id/Text
 * pairs.
 */
namespace ObsaTra.Model
{
    public class Selector
    {
        protected List<SelectorItem> items;

        public Selector()
        {
            items = new List<SelectorItem>();
        }

        public Selector(Type myEnum)
        {
            items = new List<SelectorItem>();
            foreach (Object myEnumValue in Enum.GetValues(myEnum))
            {
                // The identifier is the enum type name, an underscore and the value name, for
                // example Parity_Even; the boxed enum value goes into Tag. Unboxing with (int)
                // needs an enum whose underlying type is int.
                items.Add(new SelectorItem(myEnum.Name + "_" + myEnumValue.ToString(), (int)myEnumValue, myEnumValue));
            }
        }
        public Selector(List<int> ids)
        {
            items = new List<SelectorItem>();
            foreach (int myEnumValue in ids)
            {
                items.Add(new SelectorItem(myEnumValue));
            }
        }

        internal void Add(SelectorItem item)
        {
            items.Add(item);
        }

        internal void Remove(SelectorItem item)
        {
            items.Remove(item);
        }

        internal void SetFirst(SelectorItem argItem)
        {
            // Nothing changes when no entry has the argument's Id. Remove matches by
            // SelectorItem.Equals, which compares Text, and the entry found by Id is then put at
            // the front.
            SelectorItem tmpItem = items.Find(x => x.Id == argItem.Id);
            if (tmpItem != null)
            {
                items.Remove(argItem);
                items.Insert(0, tmpItem);
            }
        }


        /// <summary>
        /// Display Member of SelectItem, Same for all selectors! The value is always: Selector.Text  First Letter is capital!
        /// </summary>
        public string DisplayMember { get { return "Text"; } }


        public SelectorItem GetSelectorByText(string text)
        {
            foreach (SelectorItem item in items)
            {
                // Exact, case-sensitive match on Text; the first match wins.
                if (item.Text.Equals(text))
                {
                    return item;
                }
            }
            return null;
        }

        public SelectorItem GetSelectorItem(int id)
        {
            foreach (SelectorItem item in items)
            {
                if (item.Id == id)
                {
                    return item;
                }
            }
            return null;
        }

        public SelectorItem GetSelectorItem(string idString)
        {
            foreach (SelectorItem item in items)
            {
                // The static string.Equals also matches a null argument against entries whose
                // IdString is null.
                if (string.Equals(item.IdString, idString))
                {
                    return item;
                }
            }
            return null;
        }


        public SelectorItem[] GetSelectors()
        {
            return items.ToArray();
        }

        public List<KeyValuePair<int, string>> GetKeyValuePair()
        {
            List<KeyValuePair<int, string>> keyValuePair = new List<KeyValuePair<int, string>>();

            foreach (SelectorItem item in items)
            {
                keyValuePair.Add(new KeyValuePair<int, string>(item.Id, item.Text));
            }
            return keyValuePair;
        }
    }
}

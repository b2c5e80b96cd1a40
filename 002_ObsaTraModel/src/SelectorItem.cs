/*
 * Represents one entry of a Selector: Id or IdString as the key, Identifier as the raw name, Text
 * as the shown label, and an arbitrary Tag. Constructors that take only an identifier get the
 * label from Util.Translate and fall back to the identifier when that returns null. A null
 * identifier gives "Error" for both Identifier and Text.
 */
namespace ObsaTra.Model
{
    public class SelectorItem : IEquatable<SelectorItem>
    {
        public int Id { get; set; }
        public string IdString { get; set; }
        public string Identifier { get; set; }
        public string Text { get; set; }
        /// <summary>
        /// Can be used for a variable Object that can be accessed.
        /// </summary>
        public Object Tag { get; set; }

        /// <summary>
        /// Creates a Selectoritem with the Text=Id(number) als String.
        /// IdString is null;
        /// </summary>
        /// <param name="number"></param>
        public SelectorItem(int number)
        {
            Identifier = number.ToString();
            Text = number.ToString();
            Id = number;
            IdString = null;
        }

        public SelectorItem(string identifier, int id, string text)
        {
            Identifier = identifier;
            Text = text;
            Id = id;
            IdString = null;
        }
        public SelectorItem(string identifier, string id, string text)
        {
            Identifier = identifier;
            Text = text;
            IdString = id;
            // int.MinValue marks an entry keyed only by IdString.
            Id = int.MinValue;
        }
        /// <summary>
        /// Id-keyed entry with a translated label; IdString stays null.
        /// </summary>
        public SelectorItem(string identifier, int id, Object? tag = null)
        {
            if (identifier == null)
            {
                Identifier = "Error";
                Text = "Error";
            }
            else
            {
                Identifier = identifier;
                Text = Util.Translate(identifier);
            }

            //If No translation found, the Text = identifier
            if (Text == null)
            {
                Text = identifier;
            }
            Tag = tag;
            Id = id;
        }

        /// <summary>
        /// Here Id stays at its default of 0, unlike the three-string constructor, which sets
        /// int.MinValue.
        /// </summary>
        public SelectorItem(string identifier, string idString, Object? tag = null)
        {
            if (identifier == null)
            {
                Identifier = "Error";
                Text = "Error";
            }
            else
            {
                Identifier = identifier;
                Text = Util.Translate(identifier);
            }

            //If No translation found, the Text = identifier
            if (Text == null)
            {
                Text = identifier;
            }
            Tag = tag;
            IdString = idString;
        }

        public bool Equals(SelectorItem? other)
        {
            if (other == null)
                return false;

            // Two items with the same Text are equal even when their Ids differ. List.Remove and
            // List.Contains rely on this.
            return this.Text == other.Text;
        }


        public override bool Equals(object? obj)
        {
            if (obj == null)
                return false;

            if (obj is SelectorItem)
                return Equals((SelectorItem)obj);
            else
                return false;
        }

        public override int GetHashCode()
        {
            // Combines Id, IdString, Identifier, Text and Tag; a null string or a null Tag
            // contributes 0.
            int hashCode = 1574751008;
            hashCode = hashCode * -1521134295 + Id.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(IdString);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Identifier);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Text);
            hashCode = hashCode * -1521134295 + EqualityComparer<object>.Default.GetHashCode(Tag);
            return hashCode;
        }

    }
}

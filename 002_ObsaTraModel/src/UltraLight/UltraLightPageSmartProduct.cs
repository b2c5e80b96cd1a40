namespace ObsaTra.Model.UltraLight
{
    /// <summary>
    /// SmartProduct der eine UltraLight-Lightpage repraesentiert.
    /// Kann auch bei Hardwaretyp eqtRd5, rd5ALU3, rd5ALU5 und rd3s2 verwendet werden.
    /// </summary>

    [global::System.Serializable]
    public class UltraLightPageSmartProduct: SmartProduct, global::System.IEquatable<UltraLightPageSmartProduct>
    {
        private string _id;             // update _dBKey.Key1.KeyString too

        #region Public properties

        //wenn neben dem primaeren DBKey-Key noch ein ID vorhanden ist, kann
        //man die beiden auf diese Weise synchron halten.
        public string Id
        {
            get { return _id; }
            set 
            {
                _id = value;
                // Writes through to the DBKey so equality by Id and the database key stay the same
                // value; _dBKey and its Key1 must already exist or this throws.
                _dBKey.Key1.KeyString = value; 
            }
        }

        public string Text { get; set; }
        public string DisplayMember { get; set; }
        public string DisplayMember2 { get; set; }
        public string DisplayMember3 { get; set; }
        public DBKey SortDBKey { get; set; }

        /// <summary>
        /// Darf nicht einfach mit get_Item() geholt werden.
        /// </summary>
        public UltraLightPage UltraLightPage { get; set; }
        #endregion Public properties


        #region Constructors

        /// <summary>
        /// constructor for HW types eqtRd5, rd5ALU3, rd5ALU5, rd3s2 und rd5s2
        /// </summary>
        public UltraLightPageSmartProduct(short moduleNr,
                                        UltraLightPage item)
        {
            UltraLightPage = item;
            // Id and Text both come from the page description, so two products for pages with
            // equal descriptions are equal.
            Id = item.Description;
            Text = item.Description;
            ModuleNr = moduleNr;
            DisplayMember = this.Text;
            // Every page product gets the same sort key (99, " "), so sorting never separates them
            // by this key.
            SortDBKey = new DBKey();
            SortDBKey.Key1 = new KeyElement(99);
            SortDBKey.Key2 = new KeyElement(" ");
        }

        #endregion Constructors


        #region Public methods

        //damit ein SmartProduct in der Suchliste nur einmal vorkommt
        public override bool Equals(object obj)
        {
            return Equals(obj as UltraLightPageSmartProduct);
        }
        public bool Equals(UltraLightPageSmartProduct other)
        {
            // Only Id and Text are compared; ModuleNr and the page itself are ignored, which keeps
            // a page in the search list just once.
            return other != null &&
                    Id == other.Id &&
                    Text == other.Text;
        }
        public override int GetHashCode()
        {
            int hashCode = -1944382260;
            // Both the Id line and the Text line tolerate null.
            hashCode = hashCode * -1521134295 + global::System.Collections.Generic.EqualityComparer<string>.Default.GetHashCode(Id);
            hashCode = hashCode * -1521134295 + global::System.Collections.Generic.EqualityComparer<string>.Default.GetHashCode(Text);
            return hashCode;
        }

        //zusaetzliche Infos ausblenden, wenn keine vorhanden
        internal override string GetTopInfo()
        {
            // With no DisplayMember2 the text goes to the middle line instead, so top and button
            // stay empty.
            if (string.IsNullOrEmpty(this.DisplayMember2))
            {   //sonst wird der DisplayMember3 wegretuschiert
                return "";
            }
            return this.DisplayMember;
        }
        internal override string GetMiddleInfo()
        {
            if (string.IsNullOrEmpty(this.DisplayMember2))
            {
                return this.DisplayMember;
            }
            return "";
        }
        internal override string GetButtonInfo()
        {
            if (string.IsNullOrEmpty(this.DisplayMember2))
            {
                return "";
            }
            return this.DisplayMember2;
        }
        internal override DBKey GetSortKey()
        {
            return this.SortDBKey;
        }
        #endregion Public methods

    }
}

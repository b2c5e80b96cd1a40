/*
 * Serializable cell with four double properties and one string property R. JsonIgnore keeps Index
 * out of JSON, the constructor starts HP at 1, and Round cuts the four doubles to two decimal
 * places.
 */
using System;
using Newtonsoft.Json;

namespace ObsaTra.Model.UltraLight
{
    public class UltraLightCell
    {
        [JsonIgnore]
        public int Index
        {
            get;
            set;
        }
        public double HP { get; set; }
        public double LP { get; set; }
        public string R { get; set; }
        public double TP { get; set; }
        public double WP { get; set; }


        public UltraLightCell()
        {
            HP = 1;
        }

        internal void Round()
        {
            HP = Math.Round(HP, 2);
            LP = Math.Round(LP, 2);
            TP = Math.Round(TP, 2);
            WP = Math.Round(WP, 2);
        }
    }
}

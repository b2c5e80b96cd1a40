/*
 * Keeps one string value under a string key, with the key mirrored into the inherited database
 * key. Equals and GetHashCode cover both key and value, and Update copies only the value.
 */
using System;
using System.Collections.Generic;

namespace ObsaTra.Model.Data
{
    [Serializable]
    public class KeyValueStore : SmartProduct, IEquatable<KeyValueStore>
    {
        private string _key;

        public string Key
        {
            get => _key;
            set
            {
                // Key1.KeyString follows every Key assignment, so the key identifies the stored
                // entry.
                _key = value;
                this._dBKey.Key1.KeyString = value;
            }
        }

        public string Value { get; set; }

        public KeyValueStore(string key)
        {
            this.Key = key;
        }

        public override bool Equals(object obj) => Equals(obj as KeyValueStore);

        public bool Equals(KeyValueStore other)
        {
            return other != null &&
                   Key == other.Key &&
                   Value == other.Value;
        }

        public override int GetHashCode()
        {
            int hashCode = 1701139003;
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Key);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Value);
            return hashCode;
        }
        internal void Update(KeyValueStore keyValueStore)
        {
            // The key is left alone because it identifies the entry being updated.
            Value = keyValueStore.Value;
        }

    }
}

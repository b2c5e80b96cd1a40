/*
 * Holds the CAN node numbers a product addresses, stored in the database as a comma-separated
 * string in which "-1" means every display. An instance is either the All marker with an empty id
 * list, or an explicit list from which -1 and duplicates have been removed, first-seen order kept.
 * Parse and Encode convert between that string and the object. Equality and hashing compare the
 * encoded strings, so the same numbers in another order are unequal. Instances never change;
 * Without and WithoutLast return a new set or the same instance.
 */
namespace ObsaTra.Model.Data
{
    /// <summary>
    /// Die Displays eines Produkts: alle des Systems, das Hauptmodul mit ausgewählten Displays oder einzelne Displays.
    /// </summary>
    public sealed class DisplayIdSet : IEquatable<DisplayIdSet>
    {
        /// <summary>DB-Code für alle Displays.</summary>
        public const string AllCode = "-1";

        /// <summary>DB-Code für nur das Hauptmodul.</summary>
        public const string MainModuleOnlyCode = "0";

        /// <summary>Kennung "alle Displays" in der CAN-Knoten-Nummer; nicht als einzelne Zielnummer verwendbar.</summary>
        public const int AllId = -1;

        /// <summary>CAN-Knoten-Nummer des Hauptmoduls.</summary>
        public const int MainModuleId = 0;

        /// <summary>
        /// All and Empty both have an empty Ids list and are told apart only by IsAll.
        /// </summary>
        public static readonly DisplayIdSet All = new DisplayIdSet(true, Array.Empty<int>());
        public static readonly DisplayIdSet MainModuleOnly = new DisplayIdSet(false, new[] { MainModuleId });
        public static readonly DisplayIdSet Empty = new DisplayIdSet(false, Array.Empty<int>());

        private readonly List<int> ids;

        private DisplayIdSet(bool isAll, IEnumerable<int> canNodeIds)
        {
            IsAll = isAll;
            // Example: ids 3, -1, 0, 3 become [3, 0]; with isAll the given ids are ignored.
            ids = isAll ? new List<int>() : canNodeIds.Where(id => id != AllId).Distinct().ToList();
        }

        public bool IsAll { get; }

        public IReadOnlyList<int> Ids { get { return ids; } }

        public bool IsEmpty { get { return !IsAll && ids.Count == 0; } }

        /// <summary>
        /// True for All as well, because Contains answers true for any number when IsAll is set.
        /// </summary>
        public bool IncludesMainModule { get { return Contains(MainModuleId); } }

        public bool Contains(int canNodeId)
        {
            return IsAll || ids.Contains(canNodeId);
        }

        /// <summary>Anzahl der Displays; das Hauptmodul zählt dabei nicht.</summary>
        public int CountDisplays(int canDisplayCountInModule)
        {
            // Example: ids [0, 5, 7] give 2 because the main module is skipped; for All the
            // caller's module count is returned unchanged.
            return IsAll ? canDisplayCountInModule : ids.Count(id => id != MainModuleId);
        }

        public static DisplayIdSet Parse(string? encoded)
        {
            if (string.IsNullOrWhiteSpace(encoded))
            {
                return Empty;
            }

            string trimmed = encoded.Trim();
            // Only an exact "-1" after trimming means All; "-1" inside a list is dropped by the
            // constructor instead.
            if (trimmed == AllCode)
            {
                return All;
            }

            List<int> parsed = new List<int>();
            // Each part is trimmed and entries that are not numbers are skipped. Example: " 3,
            // 0,3,x" parses to 3, 0, 3 and ends up as [3, 0].
            foreach (string part in encoded.Split(','))
            {
                if (int.TryParse(part.Trim(), out int id))
                {
                    parsed.Add(id);
                }
            }
            return new DisplayIdSet(false, parsed);
        }

        public static DisplayIdSet Of(IEnumerable<int> canNodeIds)
        {
            List<int> list = canNodeIds.ToList();
            // Unlike Parse, a -1 anywhere in the input turns the whole set into All.
            return list.Contains(AllId) ? All : new DisplayIdSet(false, list);
        }

        public static DisplayIdSet MainModuleAnd(IEnumerable<int> canNodeIds)
        {
            // The main module comes first; a 0 in the given ids is removed as a duplicate.
            return new DisplayIdSet(false, new[] { MainModuleId }.Concat(canNodeIds));
        }

        public DisplayIdSet Without(int canNodeId)
        {
            return IsAll ? this : new DisplayIdSet(false, ids.Where(id => id != canNodeId));
        }

        public DisplayIdSet WithoutLast()
        {
            // Example: [0, 5] becomes [0], while [0] and an empty list are returned unchanged, so
            // this never produces an empty set from one id.
            return IsAll || ids.Count <= 1 ? this : new DisplayIdSet(false, ids.Take(ids.Count - 1));
        }

        public string Encode()
        {
            return IsAll ? AllCode : string.Join(",", ids);
        }

        public override string ToString()
        {
            return Encode();
        }

        public bool Equals(DisplayIdSet? other)
        {
            // Order-sensitive: [1, 2] encodes as "1,2" and [2, 1] as "2,1", so they differ.
            return other != null && Encode() == other.Encode();
        }

        public override bool Equals(object? obj)
        {
            return Equals(obj as DisplayIdSet);
        }

        public override int GetHashCode()
        {
            return Encode().GetHashCode();
        }
    }
}

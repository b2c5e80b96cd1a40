using System;
using System.Collections.Generic;
using System.Linq;
using ObsaTra.DataManager;
using ObsaTra.Model;
using ObsaTra.Model.Mux;


namespace ObsaTra.Desktop.Menue
{
    /// <summary>
    /// Die Reihenfolge von Einträgen im Ribbon wird als hierarchischer Bereich,
    /// nach Menü-Kategorie gruppiert, und als optionaler freier Bereich geführt.
    /// </summary>
    public static class RibbonListe
    {
        /// <summary>
        /// Both lists are read from the configuration on every access. They are null when not
        /// configured.
        /// </summary>
        public static List<string>? Entries => ObsaTraConfig.Instance.RibbonEntrys;
        public static List<string>? FreeEntries => ObsaTraConfig.Instance.RibbonFreeEntrys;

        /// <summary>
        /// Einträge im freien Bereich sind nicht nach Kategorie gruppiert
        /// und können in jede Reihenfolge gebracht werden.
        /// </summary>
        public static bool IsFree(string entry) => FreeEntries != null && FreeEntries.Contains(entry);

        /// <summary>
        /// Ist der Eintrag im Ribbon vorhanden? Erkennt auch freie Einträge
        /// </summary>
        public static bool ContainsEntry(string entry) =>
            (Entries != null && Entries.Contains(entry)) || IsFree(entry);

        /// <summary>
        /// Bekannt ist ein Eintrag, wenn er einem FormConnectorEnum entspricht.
        /// </summary>
        public static bool IsKnownEntry(string entry) =>
            Enum.TryParse(entry, out FormConnectorEnum _);

        /// <summary>
        /// Die Kategorie ermittelt sich aus dem FormConnectorEnum,
        /// unbekannte Einträge fallen in die Kategorie NONE.
        /// </summary>
        public static MenuCategoryEnum GetCategory(string ribbonEntry) =>
            Enum.TryParse(ribbonEntry, out FormConnectorEnum fce)
                ? MuxMenuCategory.GetCategory(fce)
                : MenuCategoryEnum.NONE;

        /// <summary>
        /// Bereinigt die Listen: unbekannte und doppelte Einträge fallen weg,
        /// freie Einträge werden aus dem hierarchischen Bereich genommen
        /// und jede Kategorie bleibt zusammenhängend.
        /// Geschrieben wird nur bei einer tatsächlichen Änderung.
        /// </summary>
        public static void Normalisieren(out List<string> grouped, out List<string>? free)
        {
            // Without a hierarchical list, nothing is normalized or written, and free stays null
            // even if a free list exists.
            grouped = new List<string>();
            free = null;
            if (Entries == null)
                return;
            // Free entries are reduced to known and distinct ones and removed from the
            // hierarchical list, so each entry lives in one area only.
            List<string>? known = FreeEntries?.Where(IsKnownEntry).Distinct().ToList();
            free = known;
            grouped = GroupByCategory(Entries.Where(entry => known == null || !known.Contains(entry)));
            // free is derived from FreeEntries, so FreeEntries is non-null whenever free is.
            if (!grouped.SequenceEqual(Entries) ||
                (free != null && !free.SequenceEqual(FreeEntries!)))
                SetEntries(grouped, free);
        }

        /// <summary>
        /// Bekannte Einträge ohne Doppelte, nach Kategorie gruppiert.
        /// Kategorien und Einträge folgen ihrem ersten Auftreten.
        /// </summary>
        public static List<string> GroupByCategory(IEnumerable<string> entries)
        {
            // GroupBy keeps keys and items in order of first appearance. With letters naming the
            // category, [A1, B2, C1, A1] becomes [A1, C1, B2].
            return entries
                .Where(IsKnownEntry)
                .Distinct()
                .GroupBy(GetCategory)
                .SelectMany(group => group)
                .ToList();
        }

        /// <summary>
        /// Verschiebt den Eintrag vor "beforeEntry" (null = ans Ende). Grenzt die Zielstelle
        /// an die eigene Kategorie, wird er dort eingefügt, sonst wandert die ganze
        /// Kategorie an die Zielstelle.
        /// </summary>
        public static List<string> MoveEntry(List<string> entries, string entry, string? beforeEntry)
        {
            // Positions are taken in the list that still contains the entry.
            int from = entries.IndexOf(entry);
            int to = beforeEntry == null ? entries.Count : entries.IndexOf(beforeEntry);
            // Inserting before itself or before its direct follower would not change the order, so
            // the same list is returned.
            if (from < 0 || to < 0 || to == from || to == from + 1)
                return entries;
            MenuCategoryEnum category = GetCategory(entry);
            // Nachbarn an der Zielstelle.
            string? leader = to > 0 ? entries[to - 1] : null;
            string? follower = to < entries.Count ? entries[to] : null;
            List<string> ungrouped = entries.Where(item => item != entry).ToList();
            // Grenzt ein Nachbar an die eigene Kategorie, direkt dort einfügen.
            if ((leader != null && GetCategory(leader) == category) ||
                (follower != null && GetCategory(follower) == category))
            {
                // The index of beforeEntry is looked up again in the list without the entry.
                ungrouped.Insert(beforeEntry == null ? ungrouped.Count : ungrouped.IndexOf(beforeEntry), entry);
                return ungrouped;
            }
            // Moving towards the start puts the entry at the front of its category, moving towards
            // the end puts it at the back.
            bool forward = to < from;
            List<IGrouping<MenuCategoryEnum, string>> groups = ungrouped.GroupBy(GetCategory).ToList();
            List<string> ownEntries = groups.Where(group => group.Key == category).SelectMany(group => group).ToList();
            ownEntries.Insert(forward ? 0 : ownEntries.Count, entry);
            // Die übrigen Kategorien in ihrer Reihenfolge, die eigene an der Zielstelle.
            List<MenuCategoryEnum> order = groups.Select(group => group.Key)
                .Where(key => key != category)
                .ToList();
            int position;
            // If the target lies inside another category, the own category goes before it when
            // moving up and after it when moving down. Otherwise it goes before the follower's
            // category, or to the end. Example: moving D3 before B2 in [A1, B2, C2, D3] gives [A1,
            // D3, B2, C2].
            if (leader != null && follower != null && GetCategory(leader) == GetCategory(follower))
                position = order.IndexOf(GetCategory(leader)) + (!forward ? 1 : 0);
            else
                position = follower != null ? order.IndexOf(GetCategory(follower)) : order.Count;
            order.Insert(position, category);
            // GroupBy yields each key once, so First finds exactly the group for the key.
            return order.SelectMany(key => key == category ? ownEntries : groups.First(group =>
                group.Key == key).ToList()).ToList();
        }

        /// <summary>
        /// Eintrag loslassen: im freien Bereich vor "beforeEntry" einfügen,
        /// sonst im hierarchischen Bereich nach Kategorie einordnen.
        /// </summary>
        public static void DropEntry(string entry, bool toFree, string beforeEntry,
            out List<string> entries, out List<string>? free)
        {
            entries = Entries.ToList();
            free = FreeEntries?.ToList();
            if (toFree)
            {
                if (entry == beforeEntry)
                    return;
                // The entry is removed from both lists so that it appears only once in the free
                // area.
                entries.Remove(entry);
                free.Remove(entry);
                free.Insert(beforeEntry == null ? free.Count : free.IndexOf(beforeEntry), entry);
                return;
            }
            // An entry coming from the free area first joins the end of its category and is then
            // moved relative to beforeEntry.
            if (free != null && free.Remove(entry))
                entries = GroupByCategory(entries.Concat([entry]));
            entries = MoveEntry(entries, entry, beforeEntry);
        }

        /// <summary>
        /// Listen in die Konfiguration schreiben und diese sichern.
        /// </summary>
        public static void SetEntries(List<string> entries, List<string>? free)
        {
            ObsaTraConfig.Instance.RibbonEntrys = entries;
            ObsaTraConfig.Instance.RibbonFreeEntrys = free;
            ObsaTraConfig.Instance.SaveRibbonEntrys();
        }

        /// <summary>
        /// Reihenfolge gegen den aktuellen Stand prüfen. Bleiben hierarchischer Bereich und
        /// freier Bereich unverändert, nichts schreiben. Sonst die neuen Listen übernehmen.
        /// </summary>
        public static bool ApplyEntries(List<string> entries, List<string>? free)
        {
            // A null free list means there is no free area, while an empty list is an existing but
            // empty area.
            bool sameFree = free == null ? FreeEntries == null : FreeEntries != null && free.SequenceEqual(FreeEntries);
            if (entries.SequenceEqual(Entries) && sameFree)
                return false;
            // Copies keep the configuration from sharing the caller's lists.
            SetEntries(entries.ToList(), free != null ? free.ToList() : null);
            return true;
        }

        /// <summary>
        /// Verschiebt den Eintrag um "direction". Im freien Bereich frei,
        /// im hierarchischen Bereich bleibt die Kategorie zusammen.
        /// </summary>
        public static bool Move(string entry, int direction)
        {
            if (entry == null)
                return false;
            if (IsFree(entry))
            {
                List<string> free = FreeEntries.ToList();
                int index = free.IndexOf(entry);
                int target = index + direction;
                if (target < 0 || target >= free.Count)
                    return false;
                free.RemoveAt(index);
                free.Insert(target, entry);
                return ApplyEntries(Entries, free);
            }
            int position = Entries.IndexOf(entry);
            // Einfügeposition in der Liste ohne den Eintrag.
            // Wandert er nach unten, wird er unter den
            // Eintrag darunter, sonst auf dessen Platz gesetzt.
            int reference = direction < 0 ? position - 1 : position + 2;
            // This also rejects moving the first entry up and the last entry down.
            if (position < 0 || reference < 0 || reference > Entries.Count)
                return false;
            return ApplyEntries(MoveEntry(Entries, entry, reference < Entries.Count ? Entries[reference] : null),
                FreeEntries);
        }

        /// <summary>
        /// Eintrag entfernen, egal ob im hierarchischen oder im freien Bereich.
        /// </summary>
        public static bool Remove(string entry)
        {
            if (entry != null && ContainsEntry(entry))
            {
                List<string> entries = Entries.Where(item => item != entry).ToList();
                List<string>? free = FreeEntries?.Where(item => item != entry).ToList();
                return ApplyEntries(entries, free);
            }
            return false;
        }

        /// <summary>
        /// Legt einen leeren freien Bereich an.
        /// Alle übrigen Einträge bleiben an Ort und Stelle.
        /// </summary>
        public static bool CreateFreeArea()
        {
            // Returns false when an empty free area already exists.
            return ApplyEntries(Entries, new List<string>());
        }
        
        /// <summary>
        /// Freier Bereich verschwinden, alle dort befindlichen
        /// Einträge nach ihrer Kategorie neu gruppiert im hierarchischen Bereich unterbringen.
        /// </summary>
        public static bool DissolveFreeArea()
        {
            // Free entries are appended and regrouped. Duplicates and unknown entries are dropped.
            return ApplyEntries(GroupByCategory(Entries.Concat(FreeEntries ?? new List<string>())), null);
        }

        /// <summary>
        /// Programm anheften oder wieder entfernen.
        /// Der Eintrag wird im Ribbon nach der jeweiligen Kategorie
        /// eingeordnet.
        /// </summary>
        public static void Toggle(FormConnectorEnum fce)
        {
            string entry = fce.ToString();
            if (ContainsEntry(entry))
                Remove(entry);
            else
                ApplyEntries(GroupByCategory(Entries.Concat(new[] { entry })), FreeEntries);
        }
    }
}

/*
 * Decides which keys are shown, using a set of allowed key types, a set of allowed CAN nodes, a
 * search text, a message-based show state and optional per-attribute values. ResetFilter fills
 * both sets with every selectable value and stores their sizes in maxType and maxCanNodes. The
 * filter counts as active once a set's size differs from that baseline or any other criterion is
 * set, and an inactive filter lets every non-null key through. IsVisible combines all criteria
 * with AND, and GetFilterdKeys applies it to a list. OptionalValueFilter and KeyAttributeFilters
 * hold the attribute criteria, where an unset value matches anything.
 */
using ObsaTra;
using ObsaTra.DataManager;
using ObsaTra.Model;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataCtl;
using ObsaTra.Model.Mux;
using ObsaTra.Model.Validater;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObsaTra.Model.Tools
{
    public class KeyFilter
    {
        public List<KeyTypeEnum> FilterType { get; private set; }
        public List<CanNode> FilterCanNode { get; private set; }
        public string FilterText { get; private set; }
        public ShowTreeNodeState ShowState { get; private set; }
        public KeyAttributeFilters AttributeFilters { get; } = new KeyAttributeFilters();

        /// <summary>
        /// These are the sizes of FilterType and FilterCanNode right after ResetFilter. IsActive
        /// and the Is...On checks compare against them, so only the number of entries, not which
        /// entries, decides whether the type or node filter is on.
        /// </summary>
        private int maxType;
        private int maxCanNodes;
        /// <summary>
        /// Both controllers are fetched from the global data loader whenever a KeyFilter is
        /// created, and that includes every Clone.
        /// </summary>
        private readonly KeyCtl keyCtl = DataLoaderFactory.Instance.GetDataLoader().GetKeyCtl(null);
        private readonly TapKeyCtl tapKeyCtl = DataLoaderFactory.Instance.GetDataLoader().GetTapKeyCtl();

        public KeyFilter()
        {
            ResetFilter();
        }

        internal KeyFilter Clone()
        {
            // The constructor already runs ResetFilter and queries the data loader. The
            // initializer then overwrites the lists with copies, so editing the clone's lists
            // leaves this filter's lists untouched, although the CanNode objects inside them are
            // shared.
            KeyFilter clone = new KeyFilter
            {
                FilterType = new List<KeyTypeEnum>(FilterType),
                FilterCanNode = new List<CanNode>(FilterCanNode),
                FilterText = FilterText,
                ShowState = ShowState,
                maxType = maxType,
                maxCanNodes = maxCanNodes
            };
            // AttributeFilters is get-only, so its values are copied into the clone's own instance
            // rather than assigned.
            clone.AttributeFilters.CopyFrom(AttributeFilters);
            return clone;
        }
        internal void InitKeyFilterTypeAndNode(List<Key> initKeys)
        {
            // Replaces the type and node lists with only the values found in the given keys.
            // maxType, maxCanNodes and AttributeFilters are left unchanged, so a list shorter than
            // the baseline makes the filter active. An empty key list leaves both lists empty, and
            // then, while the filter is active, no key passes the node check in IsVisible.
            FilterType = new List<KeyTypeEnum>();
            FilterCanNode = new List<CanNode>();
            FilterText = "";
            ShowState = ShowTreeNodeState.ALL;

            foreach(Key key in initKeys)
            {                                  
                // Keys without a CAN node add only their type. Contains uses CanNode's own
                // equality, while the entry that gets stored is a clone.
                if (key.CanNode != null && !FilterCanNode.Contains(key.CanNode))
                {
                    FilterCanNode.Add(CanNode.Clone(key.CanNode));
                }
                if (!FilterType.Contains(key.Type))
                {
                    FilterType.Add(key.Type);
                }
            }            
        }
        internal List<KeyTypeEnum> GetSelectableTypes()
        {
            // Valid types come first, followed by the add-on types that are not already in the
            // list, so the add-on list adds no duplicates.
            List<KeyTypeEnum> types = new List<KeyTypeEnum>(MuxKey.GetValidKeyTypeEnums());
            foreach (KeyTypeEnum adonType in MuxKey.GetValidKeyTypeEnumsAdon())
            {
                if (!types.Contains(adonType))
                {
                    types.Add(adonType);
                }
            }
            return types;
        }
        internal void ResetFilter()
        {
            // Clears the attribute filters first, then rebuilds both lists from current data and
            // records their sizes as the new baseline. Together with the empty text and the ALL
            // state, this makes IsActive false right after a reset.
            AttributeFilters.Reset();
            FilterType = new List<KeyTypeEnum>();
            FilterType.AddRange(GetSelectableTypes());
            maxType = FilterType.Count;
            FilterCanNode = new List<CanNode>();
            List<CanNode> rootNodes = new List<CanNode>();
            // Collects one main-module root per configured module number. The selectable nodes are
            // the ones the node controller returns for product keys under those roots.
            foreach (short modNr in DataLoaderFactory.Instance.ModuleNumbers)
            {
                rootNodes.Add(DataLoaderFactory.Instance.GetDataLoader().GetCanNodeCtl().GetMainModule(modNr));
            }
            foreach(CanNode node in DataLoaderFactory.Instance.GetDataLoader().GetCanNodeCtl().GetCanNodesForProductKeys(rootNodes))
            {
                FilterCanNode.Add(node);
            }       
            maxCanNodes = FilterCanNode.Count;
            FilterText = "";
            ShowState = ShowTreeNodeState.ALL;
        }
        internal bool IsActive()
        {
            // For example, with 5 selectable types, unchecking one gives a Count of 4, which
            // differs from 5, so the filter is active even with no text or node change.
            return FilterType.Count != maxType
                || !string.IsNullOrEmpty(FilterText)
                || FilterCanNode.Count != maxCanNodes
                || ShowState != ShowTreeNodeState.ALL
                || AttributeFilters.IsActive;
        }
        internal bool IsFilterCanNodeOn()
        {
            return !(FilterCanNode.Count == maxCanNodes);
        }
        internal bool IsFilterTypeOn()
        {
            return !(FilterType.Count == maxType);
        }

        /// <summary>
        /// Turning a type on twice keeps a single entry, and turning off a type that is not in the
        /// list does nothing.
        /// </summary>
        internal void SetFilterKeyType(KeyTypeEnum keyTypeEnum, bool on)
        {
            if (on)
            {
                if (!FilterType.Contains(keyTypeEnum))
                {
                    FilterType.Add(keyTypeEnum);
                }
            }
            else
            {
                FilterType.Remove(keyTypeEnum);
            }
        }
        /// <summary>
        /// Same add-once and remove behaviour for nodes, matched by CanNode equality.
        /// </summary>
        internal void SetFilterBusId(CanNode canNode, bool on)
        {
            if (on)
            {
                if (!FilterCanNode.Contains(canNode))
                {
                    FilterCanNode.Add(canNode);
                }
            }
            else
            {
                FilterCanNode.Remove(canNode);
            }
        }
        internal void SetFilterText(string text)
        {
            // Stored unchanged; IsVisible compares it as-is against the lowercased article and
            // description.
            this.FilterText = text;
        }
        internal void SetShowState(ShowTreeNodeState showTreeNodeState)
        {
            this.ShowState = showTreeNodeState;
        }
        public List<Key> GetFilterdKeys(List<Key> sourceKeys)
        {
            // A null source gives an empty list; otherwise the kept keys stay in their original
            // order.
            List<Key> filteredKeys = new List<Key>();
            if (sourceKeys != null)
            {
                foreach (Key key in sourceKeys)
                {
                    if (IsVisible(key))
                    {
                        filteredKeys.Add(key);
                    }
                }
            }
            return filteredKeys;
        }
        public bool IsVisible(Key key)
        {
            if (key == null)
            {
                return false;
            }

            // Wenn nix selectiert, ist immer alles sichtbar.
            if (!IsActive())
            {
                return true;
            }

            if (ShowState != ShowTreeNodeState.ALL)
            {
                // A fresh container on every call keeps messages from earlier keys out of this
                // check.
                TaltanorMessageContainer messageContainer = new TaltanorMessageContainer(nameof(KeyFilter));
                KeyValidator keyValidator = new KeyValidator();
                keyValidator.Validate(key, messageContainer);

                // Leere oder nicht initialiserte Schanksäulen werden auch nicht angezeigt!                
                if (keyCtl.IsEmpty(key))
                {
                    // This emptiness check comes after validation, so an empty key is rejected
                    // whatever its messages are.
                    return false;
                }

                // Nur Inhalte mit Meldungen anzeigen. Fehler, Warnungen oder Info                
                if (ShowState == ShowTreeNodeState.INFO)
                {
                    // INFO accepts a key that has any message at all, including an error or a
                    // warning.
                    if (!(messageContainer.HasInfo() || messageContainer.HasErrorOrWarning()))
                    {
                        return false;
                    }
                }
                // Nur Inhalte mit Meldungen anzeigen. Nur Fehler oder Warnungen
                else if (ShowState == ShowTreeNodeState.ERROR || ShowState == ShowTreeNodeState.WARING)
                {
                    // ERROR and WARING are treated alike: either an error or a warning is enough.
                    // Any other non-ALL state only drops empty keys.
                    if (!messageContainer.HasErrorOrWarning())
                    {
                        return false;
                    }
                }
            }

            // Nur Inhalte mit diesem Text anzeigen
            bool bTextOK = string.IsNullOrEmpty(FilterText);
            // Text matching needs both an article and a description, so a key missing either one
            // fails whenever text is set. Example: the text "ab" matches the description
            // "Cabernet" once it is lowercased to "cabernet".
            if (!string.IsNullOrEmpty(FilterText))
            {
                bTextOK = false;

                if (key.DrinkArticle != null && key.Description != null)
                {

                    // Only the article and description are lowercased. The filter text and the key
                    // number are compared as stored, using ordinal Contains.
                    string drinkArticle = key.DrinkArticle.DisplayMember.ToLowerInvariant();
                    string description = key.Description.ToLowerInvariant();
                    string keyNr = key.GetKeyNumberString();

                    if(drinkArticle.Contains(FilterText) || description.Contains(FilterText) || keyNr.Contains(FilterText))
                    {                
                        bTextOK = true;
                    }
                }
                if (!bTextOK)
                {
                    return false;
                }
            }

            // Nur diese Key-Typen
            bool bKeyTypeOK = this.FilterType.Contains(key.Type) || key.Type == KeyTypeEnum.INVALID;

            // Nur an diesen BusIds
            bool bBusIdOK = this.FilterCanNode.Exists(canNode => key.ModuleNr.Equals(canNode.ModuleNr) && key.GetBusId().Equals(canNode.BusId));

            // At this point the type check has already passed INVALID keys regardless of
            // FilterType. The node check has required a FilterCanNode entry with both the key's
            // module number and its bus id.
            bool startStopBehaviourMatch = true;
            // The start/stop filter is applied only to keys that have a tap key, and keys without
            // one pass it. The stored behaviour is normalized by MuxKey before matching.
            TapKey? tapKey = tapKeyCtl.GetTapKey(key);
            if (tapKey != null)
            {
                startStopBehaviourMatch = AttributeFilters.StartStopBehaviour.Matches(MuxKey.NormalizeStartStopBehaviour(tapKey.StartStopBehaviour));
            }

            // Each attribute filter passes while unset, so only the filters that hold a value
            // constrain the key.
            bool bAttributeOK = startStopBehaviourMatch
                && AttributeFilters.Restriction.Matches(key.Restrictions)
                && AttributeFilters.CreditAutomode.Matches(key.CreditAutomode)
                && AttributeFilters.StaffAllowed.Matches(key.StaffAllowed)
                && AttributeFilters.BreakfastAllowed.Matches(key.BreakfastAllowed)
                && AttributeFilters.BreakfastMode.Matches(key.BreakfastMode)
                && AttributeFilters.DebitPermanent.Matches(key.DebitPermanent)
                && AttributeFilters.UserDisallowed.Matches(key.UserDisallowed)
                && AttributeFilters.ManagerDisallowed.Matches(key.ManagerDisallowed)
                && AttributeFilters.CleaningDisallowed.Matches(key.CleaningDisallowed)
                && AttributeFilters.PredrawWaiterDisallowed.Matches(key.PredrawWaiterDisallowed)
                && AttributeFilters.DebitWaiterDisallowed.Matches(key.DebitWaiterDisallowed)
                && AttributeFilters.SelfServiceDefaultDisallowed.Matches(key.SelfServiceDefaultDisallowed)
                && AttributeFilters.SelfServiceNotDefaultDisallowed.Matches(key.SelfServiceNotDefaultDisallowed);

            // Sichtbarkeit ergibt sich aus UND-Verknüpfung
            return bKeyTypeOK && bBusIdOK && bAttributeOK;
        }
    }

    /// <summary>
    /// The nullable Value is the criterion, and null means no constraint. Example: after Set(true),
    /// Matches(false) is false and Matches(true) is true; after Clear, both are true.
    /// </summary>
    public class OptionalValueFilter<T> where T : struct
    {
        public T? Value { get; private set; }

        public bool IsActive => Value.HasValue;

        public void Set(T? value)
        {
            Value = value;
        }

        public void Clear()
        {
            Value = null;
        }

        public bool Matches(T candidate)
        {
            return !Value.HasValue || EqualityComparer<T>.Default.Equals(candidate, Value.Value);
        }
    }

    /// <summary>
    /// Groups one optional filter per key attribute. The properties are get-only, so each filter
    /// instance lives as long as its owner and changes only through Set and Clear.
    /// </summary>
    public class KeyAttributeFilters
    {
        public OptionalValueFilter<StartStopBehaviourEnum> StartStopBehaviour { get; } = new OptionalValueFilter<StartStopBehaviourEnum>();
        public OptionalValueFilter<TastenfreigabeEnum> Restriction { get; } = new OptionalValueFilter<TastenfreigabeEnum>();
        public OptionalValueFilter<CreditAutomodeEnum> CreditAutomode { get; } = new OptionalValueFilter<CreditAutomodeEnum>();
        public OptionalValueFilter<bool> StaffAllowed { get; } = new OptionalValueFilter<bool>();
        public OptionalValueFilter<bool> BreakfastAllowed { get; } = new OptionalValueFilter<bool>();
        public OptionalValueFilter<bool> BreakfastMode { get; } = new OptionalValueFilter<bool>();
        public OptionalValueFilter<DebitPermanentEnum> DebitPermanent { get; } = new OptionalValueFilter<DebitPermanentEnum>();
        public OptionalValueFilter<bool> UserDisallowed { get; } = new OptionalValueFilter<bool>();
        public OptionalValueFilter<bool> ManagerDisallowed { get; } = new OptionalValueFilter<bool>();
        public OptionalValueFilter<bool> CleaningDisallowed { get; } = new OptionalValueFilter<bool>();
        public OptionalValueFilter<bool> PredrawWaiterDisallowed { get; } = new OptionalValueFilter<bool>();
        public OptionalValueFilter<bool> DebitWaiterDisallowed { get; } = new OptionalValueFilter<bool>();
        public OptionalValueFilter<bool> SelfServiceDefaultDisallowed { get; } = new OptionalValueFilter<bool>();
        public OptionalValueFilter<bool> SelfServiceNotDefaultDisallowed { get; } = new OptionalValueFilter<bool>();

        /// <summary>
        /// True as soon as any one attribute filter holds a value.
        /// </summary>
        public bool IsActive => StartStopBehaviour.IsActive
            || Restriction.IsActive
            || CreditAutomode.IsActive
            || StaffAllowed.IsActive
            || BreakfastAllowed.IsActive
            || BreakfastMode.IsActive
            || DebitPermanent.IsActive
            || UserDisallowed.IsActive
            || ManagerDisallowed.IsActive
            || CleaningDisallowed.IsActive
            || PredrawWaiterDisallowed.IsActive
            || DebitWaiterDisallowed.IsActive
            || SelfServiceDefaultDisallowed.IsActive
            || SelfServiceNotDefaultDisallowed.IsActive;

        public void Reset()
        {
            StartStopBehaviour.Clear();
            Restriction.Clear();
            CreditAutomode.Clear();
            StaffAllowed.Clear();
            BreakfastAllowed.Clear();
            BreakfastMode.Clear();
            DebitPermanent.Clear();
            UserDisallowed.Clear();
            ManagerDisallowed.Clear();
            CleaningDisallowed.Clear();
            PredrawWaiterDisallowed.Clear();
            DebitWaiterDisallowed.Clear();
            SelfServiceDefaultDisallowed.Clear();
            SelfServiceNotDefaultDisallowed.Clear();
        }

        /// <summary>
        /// Copies the values, null included, so filters that are unset in the source are cleared
        /// here too, while the filter objects themselves stay separate.
        /// </summary>
        internal void CopyFrom(KeyAttributeFilters source)
        {
            StartStopBehaviour.Set(source.StartStopBehaviour.Value);
            Restriction.Set(source.Restriction.Value);
            CreditAutomode.Set(source.CreditAutomode.Value);
            StaffAllowed.Set(source.StaffAllowed.Value);
            BreakfastAllowed.Set(source.BreakfastAllowed.Value);
            BreakfastMode.Set(source.BreakfastMode.Value);
            DebitPermanent.Set(source.DebitPermanent.Value);
            UserDisallowed.Set(source.UserDisallowed.Value);
            ManagerDisallowed.Set(source.ManagerDisallowed.Value);
            CleaningDisallowed.Set(source.CleaningDisallowed.Value);
            PredrawWaiterDisallowed.Set(source.PredrawWaiterDisallowed.Value);
            DebitWaiterDisallowed.Set(source.DebitWaiterDisallowed.Value);
            SelfServiceDefaultDisallowed.Set(source.SelfServiceDefaultDisallowed.Value);
            SelfServiceNotDefaultDisallowed.Set(source.SelfServiceNotDefaultDisallowed.Value);
        }
    }
}

/*
 * Gives read-only access to journal event definitions held in a reservoir and looked up by event
 * id. Alter, Insert and Update all return false without touching the reservoir, so callers can
 * only read. Each lookup builds a DBKey with the id in Key1 and falls back to the unknown-event
 * text when the reservoir has no match.
 */
namespace ObsaTra.Model.DataCtl
{
    using ObsaTra.Model.Data;
    using ObsaTra.Model.DataFactory;
    using ObsaTra.Model.Reservoir;

    public class SystemJournalEventCtl : TaltanorSystemCtl
    {
        public SystemJournalEventCtl(SystemJournalEventFactory smartFactory, SystemJournalEventReservoir smartReservoir) : base()
        {
            this.SetReservoir(smartReservoir);
            this.SetFactory(smartFactory);
        }

        internal SystemJournalEventReservoir GetReservoir()
        {
            return this.smartReservoir as SystemJournalEventReservoir;
        }

        internal override bool Alter(SmartProduct smartProduct)
        {
            return false;
        }

        internal override bool Insert(SmartProduct smartProduct)
        {
            return false;
        }

        internal override bool Update(SmartProduct smartProduct, DBKey dbKey)
        {
            return false;
        }

        internal SystemJournalEvent GetSystemJournalEvent(int eventId)
        {
            DBKey key = new DBKey();
            key.Key1.KeyInt32 = eventId;

            SystemJournalEvent result = GetReservoir().GetSmartProduct(key, true);
            if (result != null)
            {
                return result;
            }

            // No match still yields an object, never null: it carries the requested id and the
            // unknown-event text in TextBaustein1, so callers can show it like a real entry.
            result = new SystemJournalEvent();
            result.Id = eventId;
            result.TextBaustein1 = Ausgabetexte.UnknownEventId;

            return result;
        }

        internal string GetEventIdDescription(int eventId)
        {
            DBKey key = new DBKey();
            key.Key1.KeyInt32 = eventId;

            SystemJournalEvent result = GetReservoir().GetSmartProduct(key, true);
            if (result != null)
            {
                return result.BezeichnungInApp;
            }

            // The fallback puts the id into the {0} placeholder, so an unknown event 42 gives the
            // text with 42 in place of {0}.
            return Ausgabetexte.UnknownEventId.Replace("{0}", eventId.ToString());
        }

        internal string GetMessage(int eventId)
        {
            DBKey key = new DBKey();
            key.Key1.KeyInt32 = eventId;

            SystemJournalEvent result = GetReservoir().GetSmartProduct(key, true);
            if (result != null)
            {
                // The message is the four text parts joined in order 0 to 3 with no separator.
                return result.TextBaustein0 + result.TextBaustein1 + result.TextBaustein2 + result.TextBaustein3;
            }

            return Ausgabetexte.UnknownEventId.Replace("{0}", eventId.ToString());
        }

    }
}

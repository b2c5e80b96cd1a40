/*
 * Fills the list of start/stop behaviours allowed for a key. With no key, or a key type other than
 * TAP, TAPPOOL, MODULE or CONTAINER, the list holds a single Error entry with Id -1. Otherwise the
 * key type picks the set, and startKey chooses between INTERNAL (no start key) and EXTERNAL (a
 * start key is set). Each Id is the enum value cast to int, and each identifier is the
 * Util.EnumTranslate text, which SelectorItem passes through Util.Translate. The parameterless
 * constructor gives the full four-entry TAP set for a key without a start key.
 */
using ObsaTra.Model.Data;

namespace ObsaTra.Model
{
    public class SelectorStartStopBehaviour : Selector
    {
        public SelectorStartStopBehaviour(ObsaTra.Model.Data.Key key, ObsaTra.Model.Data.Key startKey)
        {
            if (key == null)
            {
                items.Add(new SelectorItem(Ausgabetexte.Error, -1));
                return;
            }

            if (key.Type == KeyTypeEnum.TAP)
            {
                // A TAP on a circuit board offers only the two instant-start choices, whether or
                // not a start key exists.
                if (key.CanNode != null && key.CanNode.IsCircuitBoard())
                {
                    items.Add(new SelectorItem(Util.EnumTranslate(StartStopBehaviourEnum.START_INSTANTLY_STOP_PAUSE), (int)StartStopBehaviourEnum.START_INSTANTLY_STOP_PAUSE));
                    items.Add(new SelectorItem(Util.EnumTranslate(StartStopBehaviourEnum.START_INSTANDLY_STOP_ABORT), (int)StartStopBehaviourEnum.START_INSTANDLY_STOP_ABORT));
                }
                else
                {
                    if (startKey == null)
                    {
                        // Without a start key a TAP gets four choices. With a start key it gets
                        // three: EXTERNAL replaces INTERNAL and START_INSTANTLY_WITH_INFO is
                        // dropped.
                        items.Add(new SelectorItem(Util.EnumTranslate(StartStopBehaviourEnum.INTERNAL), (int)StartStopBehaviourEnum.INTERNAL));
                        items.Add(new SelectorItem(Util.EnumTranslate(StartStopBehaviourEnum.START_INSTANTLY_STOP_PAUSE), (int)StartStopBehaviourEnum.START_INSTANTLY_STOP_PAUSE));
                        items.Add(new SelectorItem(Util.EnumTranslate(StartStopBehaviourEnum.START_INSTANDLY_STOP_ABORT), (int)StartStopBehaviourEnum.START_INSTANDLY_STOP_ABORT));
                        items.Add(new SelectorItem(Util.EnumTranslate(StartStopBehaviourEnum.START_INSTANTLY_WITH_INFO), (int)StartStopBehaviourEnum.START_INSTANTLY_WITH_INFO));

                    }
                    else
                    {
                        items.Add(new SelectorItem(Util.EnumTranslate(StartStopBehaviourEnum.EXTERNAL), (int)StartStopBehaviourEnum.EXTERNAL));
                        items.Add(new SelectorItem(Util.EnumTranslate(StartStopBehaviourEnum.START_INSTANTLY_STOP_PAUSE), (int)StartStopBehaviourEnum.START_INSTANTLY_STOP_PAUSE));
                        items.Add(new SelectorItem(Util.EnumTranslate(StartStopBehaviourEnum.START_INSTANDLY_STOP_ABORT), (int)StartStopBehaviourEnum.START_INSTANDLY_STOP_ABORT));
                    }
                }
            }
            else if (key.Type == KeyTypeEnum.TAPPOOL)
            {
                // A tap pool gets exactly one choice.
                if (startKey == null)
                {
                    items.Add(new SelectorItem(Util.EnumTranslate(StartStopBehaviourEnum.INTERNAL), (int)StartStopBehaviourEnum.INTERNAL));
                }
                else
                {
                    items.Add(new SelectorItem(Util.EnumTranslate(StartStopBehaviourEnum.EXTERNAL), (int)StartStopBehaviourEnum.EXTERNAL));
                }
            }
            else if (key.Type == KeyTypeEnum.MODULE)
            {
                if (startKey == null)
                {
                    // A module also allows START_INSTANDLY_STOP_ABORT next to INTERNAL or
                    // EXTERNAL.
                    items.Add(new SelectorItem(Util.EnumTranslate(StartStopBehaviourEnum.INTERNAL), (int)StartStopBehaviourEnum.INTERNAL));
                    items.Add(new SelectorItem(Util.EnumTranslate(StartStopBehaviourEnum.START_INSTANDLY_STOP_ABORT), (int)StartStopBehaviourEnum.START_INSTANDLY_STOP_ABORT));
                }
                else
                {
                    items.Add(new SelectorItem(Util.EnumTranslate(StartStopBehaviourEnum.EXTERNAL), (int)StartStopBehaviourEnum.EXTERNAL));
                    items.Add(new SelectorItem(Util.EnumTranslate(StartStopBehaviourEnum.START_INSTANDLY_STOP_ABORT), (int)StartStopBehaviourEnum.START_INSTANDLY_STOP_ABORT));
                }
            }
            else if (key.Type == KeyTypeEnum.CONTAINER)
            {
                // A container gets exactly one choice.
                if (startKey == null)
                {
                    items.Add(new SelectorItem(Util.EnumTranslate(StartStopBehaviourEnum.INTERNAL), (int)StartStopBehaviourEnum.INTERNAL));

                }
                else
                {
                    items.Add(new SelectorItem(Util.EnumTranslate(StartStopBehaviourEnum.EXTERNAL), (int)StartStopBehaviourEnum.EXTERNAL));

                }
            }
            else
            {
                items.Add(new SelectorItem(Ausgabetexte.Error, -1));
            }
        }
        public SelectorStartStopBehaviour()
        {
            items.Add(new SelectorItem(Util.EnumTranslate(StartStopBehaviourEnum.INTERNAL), (int)StartStopBehaviourEnum.INTERNAL));
            items.Add(new SelectorItem(Util.EnumTranslate(StartStopBehaviourEnum.START_INSTANTLY_STOP_PAUSE), (int)StartStopBehaviourEnum.START_INSTANTLY_STOP_PAUSE));
            items.Add(new SelectorItem(Util.EnumTranslate(StartStopBehaviourEnum.START_INSTANDLY_STOP_ABORT), (int)StartStopBehaviourEnum.START_INSTANDLY_STOP_ABORT));
            items.Add(new SelectorItem(Util.EnumTranslate(StartStopBehaviourEnum.START_INSTANTLY_WITH_INFO), (int)StartStopBehaviourEnum.START_INSTANTLY_WITH_INFO));
        }
    }
}

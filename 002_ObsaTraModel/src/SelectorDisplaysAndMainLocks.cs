/*
 * Builds one choice list of locks followed by CAN displays. Locks are ordered by Type and then
 * LockIndex; either all are added, or only those whose LockIndex is in the configured onboard
 * range. Displays without a CanNode are skipped. Each entry carries a LockDisplayLock in Tag,
 * built from module, type and index when useLockType is set, otherwise from the lock or display
 * object itself.
 */
using ObsaTra.Model.Data;

namespace ObsaTra.Model
{
    public class SelectorDisplaysAndMainLocks : Selector
    {
        public SelectorDisplaysAndMainLocks(List<Lock> locks, List<CanDisplay> displays, bool addAllLocks, bool useLockType)
        {

            foreach (Lock lockData in locks.OrderBy(x => x.Type).ThenBy(y => y.LockIndex))
            {
                if (addAllLocks)
                {
                    SelectorItem tmpSelectorItem = new SelectorItem(lockData.DisplayMember, lockData.GetLockNumber());
                    LockDisplayLock lockDisplayLock;
                    if (useLockType)
                    {
                        lockDisplayLock = new LockDisplayLock(lockData.ModuleNr, lockData.Type, lockData.LockIndex);
                    }
                    else
                    {
                        lockDisplayLock = new LockDisplayLock(lockData);
                    }

                    tmpSelectorItem.Tag = lockDisplayLock;
                    // IdString is the lock's DrpDisplayMember, so Selector.GetSelectorItem(string)
                    // finds locks by that text.
                    tmpSelectorItem.IdString = lockDisplayLock.DrpDisplayMember;
                    items.Add(tmpSelectorItem);
                }
                else
                {
                    // The lock is added once per matching index, so an index listed twice in the
                    // onboard range adds the same lock twice.
                    foreach (int onboardNumbericIndex in ObsaTraConfig.Instance.GetOnboardRangeIndex())
                    {
                        if (onboardNumbericIndex == lockData.LockIndex)
                        {
                            SelectorItem tmpSelectorItem = new SelectorItem(lockData.DisplayMember, lockData.GetLockNumber());
                            LockDisplayLock lockDisplayLock;
                            if (useLockType)
                            {
                                lockDisplayLock = new LockDisplayLock(lockData.ModuleNr, lockData.Type, lockData.LockIndex);
                            }
                            else
                            {
                                lockDisplayLock = new LockDisplayLock(lockData);
                            }

                            tmpSelectorItem.Tag = lockDisplayLock;
                            tmpSelectorItem.IdString = lockDisplayLock.DrpDisplayMember;
                            items.Add(tmpSelectorItem);
                        }
                    }
                }
            }

            foreach (CanDisplay canDisplay in displays)
            {
                if (canDisplay.CanNode != null)
                {
                    // The display text is the Display label, the bus id, the node description in
                    // parentheses and the assigned lock; the same text becomes IdString.
                    string Text = Ausgabetexte.Display + " " + canDisplay.CanNode.BusId.ToString() + " (" + canDisplay.CanNode.Description + "), " + canDisplay.CanNode.LockDisplayLock.DisplayMember;
                    // Display Ids are bus ids and lock Ids are lock numbers. If the two coincide,
                    // GetSelectorItem(int) returns the lock, because locks come first in the list.
                    SelectorItem tmpSelectorItem = new SelectorItem(Text, canDisplay.CanNode.BusId);
                    LockDisplayLock lockDisplayLock;
                    if (useLockType)
                    {
                        lockDisplayLock = new LockDisplayLock(canDisplay.ModuleNr, canDisplay.CanNode.LockDisplayLock.Type, canDisplay.CanNode.LockDisplayLock.Index);
                    }
                    else
                    {
                        lockDisplayLock = new LockDisplayLock(canDisplay);
                    }

                    tmpSelectorItem.Tag = lockDisplayLock;
                    tmpSelectorItem.IdString = Text;
                    items.Add(tmpSelectorItem);
                }
            }
        }
    }
}

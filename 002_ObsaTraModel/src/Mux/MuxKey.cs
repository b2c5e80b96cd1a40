/*
 * Answers the key dialog's questions as plain functions of key type, device protocol, major
 * version and board data: which options are offered, which defaults apply and which fields show.
 * Two fixed type lists, the main types and the add-on types, drive selectability and the
 * sequence-number scope, while GetMaxSequence bounds that number. The start/stop pair works as a
 * round trip: NormalizeStartStopBehaviour folds EXTERNAL into INTERNAL, and
 * ResolveStartStopBehaviour picks between the two from whether a start key exists. Apart from
 * IsStartKey, which reads shared settings, and the cup-count texts, results depend only on the
 * arguments.
 */
using System.Collections.Generic;
using System.Linq;

using ObsaTra.DataManager;
using ObsaTra.Model.Components;
using ObsaTra.Model.Data;

namespace ObsaTra.Model.Mux
{
    /// <summary>
    /// Pure helpers for KEY dialog logic.
    /// </summary>
    internal static class MuxKey
    {
        internal static List<CreditAutomodeEnum> GetAvailableCreditAutomodeValues(int majorVersion)
        {
            List<CreditAutomodeEnum> values = new List<CreditAutomodeEnum>
            {
                CreditAutomodeEnum.NOT_ACTIVE,
                CreditAutomodeEnum.ACTIVE
            };

            // Example: major version 48 yields NOT_ACTIVE and ACTIVE; 49 and above add
            // IMMEDIATELY.
            if (majorVersion >= 49)
            {
                values.Add(CreditAutomodeEnum.IMMEDIATELY);
            }

            return values;
        }

        internal static List<DebitPermanentEnum> GetAvailableDebitPermanentValues(int majorVersion)
        {
            List<DebitPermanentEnum> values = new List<DebitPermanentEnum>();

            // Below 46 the list stays empty, and 46 and 47 give NOT_ACTIVE and ACTIVE. From 48,
            // ALLOWED is appended, so it is always last.
            if (majorVersion >= 46)
            {
                values.Add(DebitPermanentEnum.NOT_ACTIVE);
                values.Add(DebitPermanentEnum.ACTIVE);
            }

            if (majorVersion >= 48)
            {
                values.Add(DebitPermanentEnum.ALLOWED);
            }

            return values;
        }

        internal static KeyTypeEnum[] GetValidKeyTypeEnums()
        {
            // A new array is built on each call, so a caller may change it without affecting later
            // calls.
            return new KeyTypeEnum[]
            {
                KeyTypeEnum.MODULE,
                KeyTypeEnum.TAPPOOL,
                KeyTypeEnum.TAP,
                KeyTypeEnum.CONTAINER,
                KeyTypeEnum.NAVIGATION,
                KeyTypeEnum.VNC_CASH,
                KeyTypeEnum.SELF_INFO
            };
        }

        internal static KeyTypeEnum[] GetValidKeyTypeEnumsAdon()
        {
            return new KeyTypeEnum[]
            {
                KeyTypeEnum.DEVICE,
                KeyTypeEnum.PIECES,
                KeyTypeEnum.CODECAP,
                KeyTypeEnum.POURER,
                KeyTypeEnum.TOUCH_AND_POUR
            };
        }

        internal static bool RequiresOrderedTimeWindow(KeyTypeEnum keyType)
        {
            return keyType == KeyTypeEnum.DEVICE
                || keyType == KeyTypeEnum.TOUCH_AND_POUR
                || keyType == KeyTypeEnum.POURER;
        }

        internal static bool IsKeyTypeSelectable(bool newEntryMode, KeyTypeEnum keyType)
        {
            // In new-entry mode every type passes. When editing, add-on types such as DEVICE, and
            // types in neither list, return false.
            return newEntryMode || GetValidKeyTypeEnums().Contains(keyType);
        }

        internal static KeyTypeEnum[] GetSequenceScope(KeyTypeEnum keyType)
        {
            // An add-on type is scoped to itself alone. Every other type, even one in neither
            // list, gets the full main list.
            if (GetValidKeyTypeEnumsAdon().Contains(keyType))
            {
                return new KeyTypeEnum[] { keyType };
            }

            return GetValidKeyTypeEnums();
        }

        internal static int GetMaxSequence(CircuitBoard circuitBoard, CanNode canNode, Device device)
        {
            // The board limit applies only when both board and node exist and the node's BusId is
            // non-zero; otherwise the device protocol decides. Example: with no board, a VMPS
            // device gives 200000, a device with another protocol gives 9999, and no device gives
            // 500.
            if (circuitBoard == null || canNode == null || canNode.BusId == 0)
            {
                if (device != null && (device.Protocol == DeviceProtocolEnum.TOUCH_AND_POUR
                    || device.Protocol == DeviceProtocolEnum.EEXTERNAL
                    || device.Protocol == DeviceProtocolEnum.EINTERNAL
                    || device.Protocol == DeviceProtocolEnum.VMPS))
                {
                    return 200000;
                }

                if (device != null)
                {
                    return 9999;
                }

                return 500;
            }

            // Once a board applies, the device argument is ignored.
            return circuitBoard.KeyQuantity;
        }

        internal static KeyTypeEnum GetDefaultDeviceKeyType(DeviceProtocolEnum protocol)
        {
            return protocol == DeviceProtocolEnum.TOUCH_AND_POUR
                ? KeyTypeEnum.TOUCH_AND_POUR
                : KeyTypeEnum.DEVICE;
        }

        internal static CreditAutomodeEnum GetDefaultCreditAutomode(DeviceProtocolEnum protocol, int majorVersion)
        {
            // TOUCH_AND_POUR defaults to ACTIVE at any version. Other protocols get IMMEDIATELY
            // from 49, the version at which GetAvailableCreditAutomodeValues starts offering it.
            if (protocol == DeviceProtocolEnum.TOUCH_AND_POUR)
            {
                return CreditAutomodeEnum.ACTIVE;
            }

            return majorVersion < 49
                ? CreditAutomodeEnum.NOT_ACTIVE
                : CreditAutomodeEnum.IMMEDIATELY;
        }

        internal static bool NeedsAmound(KeyTypeEnum keyType)
        {
            switch (keyType)
            {
                case KeyTypeEnum.MODULE:
                case KeyTypeEnum.DEVICE:
                case KeyTypeEnum.PIECES:
                case KeyTypeEnum.CODECAP:
                case KeyTypeEnum.POURER:
                case KeyTypeEnum.TOUCH_AND_POUR:
                case KeyTypeEnum.NAVIGATION:
                case KeyTypeEnum.VNC_CASH:
                case KeyTypeEnum.SELF_INFO:
                case KeyTypeEnum.INVALID:
                    return false;
                // Types without a case, such as TAPPOOL, TAP, CONTAINER and START, return true.
                default:
                    return true;
            }
        }

        internal static bool ShouldShowAmountInHeader(KeyTypeEnum keyType, int amount)
        {
            // TAPPOOL and TAP always show the amount; other types show it only when it is above
            // zero.
            return keyType == KeyTypeEnum.TAPPOOL || keyType == KeyTypeEnum.TAP || amount > 0;
        }

        /// <summary>
        /// Mix valve group an offline KEY is bound to. Module 0 belongs to the main module group 1;
        /// every other module forms its own group.
        /// </summary>
        internal static int GetMixValveGroup(int busId)
        {
            // Example: bus IDs 0 and 1 both give group 1, and bus 3 gives group 3.
            return busId == 0 ? 1 : busId;
        }

        internal static bool IsStartKey(KeyTypeEnum keyType, int sequenceNumber)
        {
            // Reads the start-key sequence from DataLoaderFactory.Instance on each call, so the
            // answer follows the current settings rather than an argument.
            return keyType == KeyTypeEnum.START
                && sequenceNumber == DataLoaderFactory.Instance.TaltanorBasicSettings.StartKeySequnce;
        }

        internal static bool SupportsStartStop(KeyTypeEnum keyType)
        {
            return keyType == KeyTypeEnum.TAP || keyType == KeyTypeEnum.MODULE;
        }

        internal static bool SupporsBreakfastMode(KeyTypeEnum keyType)
        {
            switch (keyType)
            {
                case KeyTypeEnum.DEVICE:
                case KeyTypeEnum.TOUCH_AND_POUR:
                case KeyTypeEnum.PIECES:
                case KeyTypeEnum.CONTAINER:
                case KeyTypeEnum.NAVIGATION:
                case KeyTypeEnum.VNC_CASH:
                case KeyTypeEnum.SELF_INFO:
                case KeyTypeEnum.INVALID:
                    return false;
                // Types without a case, such as MODULE, TAP, TAPPOOL, CODECAP and POURER, return
                // true.
                default:
                    return true;
            }
        }

        internal static bool StartKeyEnabled(StartStopBehaviourEnum startStopBehaviour)
        {
            // Only START_INSTANDLY_STOP_ABORT disables the start key.
            return startStopBehaviour != StartStopBehaviourEnum.START_INSTANDLY_STOP_ABORT;
        }

        internal static StartStopBehaviourEnum NormalizeStartStopBehaviour(StartStopBehaviourEnum startStopBehaviour)
        {
            // EXTERNAL is shown as INTERNAL; ResolveStartStopBehaviour restores the difference
            // from whether a start key exists.
            return startStopBehaviour == StartStopBehaviourEnum.EXTERNAL
                ? StartStopBehaviourEnum.INTERNAL
                : startStopBehaviour;
        }

        internal static StartStopBehaviourEnum ResolveStartStopBehaviour(StartStopBehaviourEnum selected, bool hasStartKey)
        {
            if (selected == StartStopBehaviourEnum.INTERNAL || selected == StartStopBehaviourEnum.EXTERNAL)
            {
                // Example: INTERNAL selected with a start key present resolves to EXTERNAL, and
                // EXTERNAL selected without one resolves to INTERNAL. All other values pass
                // through unchanged.
                return hasStartKey ? StartStopBehaviourEnum.EXTERNAL : StartStopBehaviourEnum.INTERNAL;
            }
            return selected;
        }

        internal static List<KeyValuePair<int, string>> GetCupCountSelection()
        {
            // The integer keys 0 and 1 are the selectable values, for single and double cup.
            return new List<KeyValuePair<int, string>>
            {
                new KeyValuePair<int, string>(0, Ausgabetexte.SingleCup),
                new KeyValuePair<int, string>(1, Ausgabetexte.DoubleCup)
            };
        }

        internal static bool SupportsCreditAutomode(KeyTypeEnum keyType)
        {
            switch (keyType)
            {
                case KeyTypeEnum.MODULE:
                case KeyTypeEnum.TAPPOOL:
                case KeyTypeEnum.TAP:
                case KeyTypeEnum.POURER:
                case KeyTypeEnum.PIECES:
                case KeyTypeEnum.CONTAINER:
                    return true;
                default:
                    return false;
            }
        }

        internal static bool EnableVariableAmountAllowed(KeyTypeEnum keyType)
        {
            return keyType == KeyTypeEnum.TAP;
        }

        internal static bool SupportsDuplicateToCredit(KeyTypeEnum keyType)
        {
            // Covers the same four types as SupportsDuplicate below.
            return keyType == KeyTypeEnum.MODULE
                || keyType == KeyTypeEnum.TAPPOOL
                || keyType == KeyTypeEnum.TAP
                || keyType == KeyTypeEnum.CONTAINER;
        }

        internal static bool SupportsDebitPermanent(KeyTypeEnum keyType)
        {
            return keyType == KeyTypeEnum.TAP || keyType == KeyTypeEnum.TAPPOOL;
        }

        internal static bool ShowNmDebitPermanet(KeyTypeEnum keyType, DebitPermanentEnum debitPermanentEnum)
        {
            // Does not consult SupportsDebitPermanent: any type except TAPPOOL with ACTIVE or
            // ALLOWED returns true, for example TAP with ALLOWED.
            return (debitPermanentEnum == DebitPermanentEnum.ACTIVE || debitPermanentEnum == DebitPermanentEnum.ALLOWED)
                && keyType != KeyTypeEnum.TAPPOOL;
        }

        internal static bool SupportsDuplicate(KeyTypeEnum keyType)
        {
            return keyType == KeyTypeEnum.MODULE
                || keyType == KeyTypeEnum.TAPPOOL
                || keyType == KeyTypeEnum.TAP
                || keyType == KeyTypeEnum.CONTAINER;
        }
    }
}

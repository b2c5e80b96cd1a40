/*
 * Static rules that decide, mostly from a device's protocol and sometimes from the controller
 * major version or a hardware flag, which operating modes, settings and ports a device may use.
 * Each Supports… method is a pure lookup on DeviceProtocolEnum. The switch-based ones throw
 * NotSupportedException for any protocol they do not name, so a new enum member has to be added to
 * each of those switches. The answer-byte helpers work as a pair: TryGetAntwortBytesPreset lists
 * the presets by index, and GetAntwortBytesIndex scans them to map a positive/negative pair back
 * to an index, with AntwortBytesIndexCustom as the fallback.
 */
namespace ObsaTra.Model.Mux
{
  #region USING

  using System;
  using System.Collections.Generic;
  using DataManager;
  using global::ObsaTra.Model.Data;

  #endregion

  /// <summary>
  /// von Configurator und Remote genutzte Regeln für Geräte.
  /// </summary>
  internal static class MuxDevice
  {
    /// <summary>
    /// Builds a new list on every call, so the caller may change it freely. ADDIMAT and VMPS get
    /// only the two keyless modes. Any protocol without its own case, UNKNOWN included, falls back
    /// to a single KEY_NO_INFO entry, so the result is never empty and the method never throws.
    /// </summary>
    internal static List<DeviceEntryOperatingModeEnum> GetValidOperatingMode(DeviceProtocolEnum protocol)
    {
      // prüfen, ob Modi überhaupt ins Auswahlfeld gelegt werden sollen
      List<DeviceEntryOperatingModeEnum> validModes = new List<DeviceEntryOperatingModeEnum>();
      switch (protocol)
      {
        case DeviceProtocolEnum.EINTERNAL:
          // Geräte mit EINTERNAL-Protokoll dürfen alle Optionen haben.
          validModes.Add(DeviceEntryOperatingModeEnum.NO_KEY_NO_WAITER);
          validModes.Add(DeviceEntryOperatingModeEnum.NO_KEY_WITH_WAITER);
          validModes.Add(DeviceEntryOperatingModeEnum.KEY_NO_INFO);
          validModes.Add(DeviceEntryOperatingModeEnum.KEY_WITH_INFO);
          break;
        case DeviceProtocolEnum.EEXTERNAL:
          // Geräte mit EEXTERNAL-Protokoll dürfen kein KEY_NO_INFO haben.
          validModes.Add(DeviceEntryOperatingModeEnum.NO_KEY_NO_WAITER);
          validModes.Add(DeviceEntryOperatingModeEnum.NO_KEY_WITH_WAITER);
          validModes.Add(DeviceEntryOperatingModeEnum.KEY_WITH_INFO);
          break;
        // ADDIMAT and VMPS share exactly the pair that IsKeylessMode accepts.
        case DeviceProtocolEnum.ADDIMAT:
          validModes.Add(DeviceEntryOperatingModeEnum.NO_KEY_NO_WAITER);
          validModes.Add(DeviceEntryOperatingModeEnum.NO_KEY_WITH_WAITER);
          break;
        case DeviceProtocolEnum.VMPS:
          validModes.Add(DeviceEntryOperatingModeEnum.NO_KEY_NO_WAITER);
          validModes.Add(DeviceEntryOperatingModeEnum.NO_KEY_WITH_WAITER);
          break;
        default:
          validModes.Add(DeviceEntryOperatingModeEnum.KEY_NO_INFO);
          break;
      }

      return validModes;
    }

    /// <summary>
    /// Beantwortet, ob das Protokoll eines Geräts diese Eigenschaft im SSY_DEVICE nutzt.
    /// </summary>
    internal static bool SupportsOfflineNotification(DeviceProtocolEnum protocol)
    {
      // Five protocols answer true and the ten others named here answer false. An enum value named
      // in neither group throws instead of defaulting to false.
      switch (protocol)
      {
        case DeviceProtocolEnum.EINTERNAL:
        case DeviceProtocolEnum.EEXTERNAL:
        case DeviceProtocolEnum.CSI:
        case DeviceProtocolEnum.CHARACTER:
        case DeviceProtocolEnum.MDBMASTER:
          return true;
        case DeviceProtocolEnum.UNKNOWN:
        case DeviceProtocolEnum.KBOX:
        case DeviceProtocolEnum.DSPI:
        case DeviceProtocolEnum.IO:
        case DeviceProtocolEnum.POURER_CNC_FREEHAND:
        case DeviceProtocolEnum.POURER_CNC_MOUNTED:
        case DeviceProtocolEnum.TOUCH_AND_POUR:
        case DeviceProtocolEnum.VIVA:
        case DeviceProtocolEnum.ADDIMAT:
        case DeviceProtocolEnum.VMPS:
          return false;
        default:
          throw new NotSupportedException(protocol.ToString());
      }
    }

    /// <summary>
    /// Beantwortet, ob das Protokoll eines Geräts diese Eigenschaft im SSY_DEVICE nutzt.
    /// </summary>
    internal static bool SupportsTimeout(DeviceProtocolEnum protocol)
    {
      // MDBMASTER, ADDIMAT and both pourer protocols have no timeout. Every other protocol named
      // here has one, including TOUCH_AND_POUR and VIVA, which lack offline notification.
      switch (protocol)
      {
        case DeviceProtocolEnum.EINTERNAL:
        case DeviceProtocolEnum.EEXTERNAL:
        case DeviceProtocolEnum.CSI:
        case DeviceProtocolEnum.KBOX:
        case DeviceProtocolEnum.CHARACTER:
        case DeviceProtocolEnum.DSPI:
        case DeviceProtocolEnum.IO:
        case DeviceProtocolEnum.TOUCH_AND_POUR:
        case DeviceProtocolEnum.VIVA:
        case DeviceProtocolEnum.VMPS:
          return true;
        case DeviceProtocolEnum.UNKNOWN:
        case DeviceProtocolEnum.MDBMASTER:
        case DeviceProtocolEnum.POURER_CNC_FREEHAND:
        case DeviceProtocolEnum.POURER_CNC_MOUNTED:
        case DeviceProtocolEnum.ADDIMAT:
          return false;
        default:
          throw new NotSupportedException(protocol.ToString());
      }
    }

    /// <summary>
    /// Beantwortet, ob das Protokoll eines Geräts diese Eigenschaft im SSY_DEVICE nutzt.
    /// </summary>
    internal static bool SupportsOperatingMode(DeviceProtocolEnum protocol)
    {
      // Only UNKNOWN, the two pourer protocols, TOUCH_AND_POUR and VIVA answer false. Unnamed
      // values throw.
      switch (protocol)
      {
        case DeviceProtocolEnum.EINTERNAL:
        case DeviceProtocolEnum.EEXTERNAL:
        case DeviceProtocolEnum.CSI:
        case DeviceProtocolEnum.KBOX:
        case DeviceProtocolEnum.CHARACTER:
        case DeviceProtocolEnum.DSPI:
        case DeviceProtocolEnum.MDBMASTER:
        case DeviceProtocolEnum.IO:
        case DeviceProtocolEnum.ADDIMAT:
        case DeviceProtocolEnum.VMPS:
          return true;
        case DeviceProtocolEnum.UNKNOWN:
        case DeviceProtocolEnum.POURER_CNC_FREEHAND:
        case DeviceProtocolEnum.POURER_CNC_MOUNTED:
        case DeviceProtocolEnum.TOUCH_AND_POUR:
        case DeviceProtocolEnum.VIVA:
          return false;
        default:
          throw new NotSupportedException(protocol.ToString());
      }
    }

    /// <summary>
    /// GetAntwortBytesIndex returns this when a pair matches no preset. It equals the number of
    /// presets in TryGetAntwortBytesPreset (indexes 0 and 1), so a preset added at index 2 could
    /// not be told apart from the custom value.
    /// </summary>
    internal const int AntwortBytesIndexCustom = 2;

    /// <summary>
    /// Only CHARACTER devices carry answer bytes, and SupportsPositivNegativ gives the same answer
    /// for every protocol.
    /// </summary>
    internal static bool SupportsAntwortBytes(DeviceProtocolEnum protocol)
    {
      if (protocol == DeviceProtocolEnum.CHARACTER) return true;
      return false;
    }

    internal static bool SupportsPositivNegativ(DeviceProtocolEnum protocol)
    {
      if (protocol == DeviceProtocolEnum.CHARACTER) return true;
      return false;
    }

    /// <summary>
    /// Scans presets from index 0 upward until TryGetAntwortBytesPreset returns false, comparing
    /// both strings with case-sensitive ordinal equality. Example: ("06", "15") matches at index 1.
    /// Any other pair, including null or lower-case variants, ends the loop at index 2 and returns
    /// AntwortBytesIndexCustom.
    /// </summary>
    internal static int GetAntwortBytesIndex(string positiv, string negativ)
    {
      int index = 0;

      while (TryGetAntwortBytesPreset(index, out string positivPar, out string negativPar))
      {
        if (positivPar == positiv && negativPar == negativ)
          return index;

        index += 1;
      }

      return MuxDevice.AntwortBytesIndexCustom;
    }

    /// <summary>
    /// Any index other than 0 or 1, negative ones included, sets both outputs to null and returns
    /// false, which is what ends the scan in GetAntwortBytesIndex.
    /// </summary>
    internal static bool TryGetAntwortBytesPreset(int index, out string positiv, out string negativ)
    {
      switch (index)
      {
        case 0:
          positiv = "0F";
          negativ = "00";
          return true;
        case 1:
          positiv = "06";
          negativ = "15";
          return true;
        default:
          positiv = null;
          negativ = null;
          return false;
      }
    }

    internal static bool SupportsOutputConfirming(DeviceProtocolEnum protocol)
    {
      if (protocol == DeviceProtocolEnum.CSI) return true;
      return false;
    }

    /// <summary>
    /// The DSPI address and billing (below) are both DSPI-only.
    /// </summary>
    internal static bool SupportsDspiAddress(DeviceProtocolEnum protocol)
    {
      if (protocol == DeviceProtocolEnum.DSPI) return true;
      return false;
    }

    internal static bool SupportsBilling(DeviceProtocolEnum protocol)
    {
      if (protocol == DeviceProtocolEnum.DSPI) return true;
      return false;
    }

    /// <summary>
    /// Polling is limited to EINTERNAL, EEXTERNAL, ADDIMAT and VMPS, the same protocols that
    /// receive keyless modes from GetValidOperatingMode. Unnamed values throw.
    /// </summary>
    internal static bool SupportsPolling(DeviceProtocolEnum protocol)
    {
      switch (protocol)
      {
        case DeviceProtocolEnum.EINTERNAL:
        case DeviceProtocolEnum.EEXTERNAL:
        case DeviceProtocolEnum.ADDIMAT:
        case DeviceProtocolEnum.VMPS:
          return true;
        case DeviceProtocolEnum.UNKNOWN:
        case DeviceProtocolEnum.CSI:
        case DeviceProtocolEnum.KBOX:
        case DeviceProtocolEnum.CHARACTER:
        case DeviceProtocolEnum.DSPI:
        case DeviceProtocolEnum.MDBMASTER:
        case DeviceProtocolEnum.IO:
        case DeviceProtocolEnum.POURER_CNC_FREEHAND:
        case DeviceProtocolEnum.POURER_CNC_MOUNTED:
        case DeviceProtocolEnum.TOUCH_AND_POUR:
        case DeviceProtocolEnum.VIVA:
          return false;
        default:
          throw new NotSupportedException(protocol.ToString());
      }
    }

    internal static bool SupportsCheckSum(DeviceProtocolEnum protocol)
    {
      if (protocol == DeviceProtocolEnum.EEXTERNAL) return true;
      return false;
    }

    internal static bool SupportsCreditWithCount(DeviceProtocolEnum protocol)
    {
      // Delegates to SupportsCheckSum, so credit with count is offered exactly when a checksum is
      // (only for EEXTERNAL), and changing one rule changes both.
      return SupportsCheckSum(protocol);
    }

    internal static bool SupportsSerialInterface(DeviceProtocolEnum protocol, bool hasSerialInterface)
    {
      // The caller's flag passes through unchanged, except for MDBMASTER when the loaded data
      // reports a major version below 49, which forces false. Because && short-circuits,
      // DataLoaderFactory.Instance is queried only for MDBMASTER.
      if (protocol == DeviceProtocolEnum.MDBMASTER && DataLoaderFactory.Instance.GetMajorVersion() < 49)
        return false;

      return hasSerialInterface;
    }

    /// <summary>
    /// Maps a port to its interface family. COM0, and any value without its own case that lies
    /// outside the OD and COMCAN ranges, logs an error and returns NONE, so callers cannot tell
    /// such a port from SerialInterfacePortEnum.NONE by the result alone.
    /// </summary>
    internal static InterfaceBaseTypeEnum GetSerialInterfaceBaseType(SerialInterfacePortEnum serialInterfaceEnum)
    {
      switch (serialInterfaceEnum)
      {
        case SerialInterfacePortEnum.NONE:
          return InterfaceBaseTypeEnum.NONE;
        case SerialInterfacePortEnum.COM1:
        case SerialInterfacePortEnum.COM2:
        case SerialInterfacePortEnum.COM4:
        case SerialInterfacePortEnum.COM5:
          return InterfaceBaseTypeEnum.SERIAL_ONBOARD;
        case SerialInterfacePortEnum.USB:
          return InterfaceBaseTypeEnum.USB;
        case SerialInterfacePortEnum.HTTP:
          return InterfaceBaseTypeEnum.HTTP;
        // COM0 deliberately reaches the error log below instead of mapping to SERIAL_ONBOARD like
        // the other COM ports.
        case SerialInterfacePortEnum.COM0:
          break;
        default:
          // These range checks depend on the numeric order of the enum members. OD1–OD14 and
          // OD1_AP–OD8_AP give SERIAL_CAN_DEVICE, and COMCAN01–COMCAN16 give CAN_DEVICE_AP, so
          // reordering the enum changes the result.
          if ((SerialInterfacePortEnum.OD1 <= serialInterfaceEnum && serialInterfaceEnum <= SerialInterfacePortEnum.OD14)
              || ((SerialInterfacePortEnum.OD1_AP <= serialInterfaceEnum && serialInterfaceEnum <= SerialInterfacePortEnum.OD8_AP)))
            return InterfaceBaseTypeEnum.SERIAL_CAN_DEVICE;
          else if (serialInterfaceEnum >= SerialInterfacePortEnum.COMCAN01 && serialInterfaceEnum <= SerialInterfacePortEnum.COMCAN16)
            return InterfaceBaseTypeEnum.CAN_DEVICE_AP;
          break;
      }
      LogWriter.Instance.Log(MessageType.ERROR, "MuxDevice: Für " + serialInterfaceEnum.ToString() + " kann kein InterfaceBaseType ermittelt werden!");
      return InterfaceBaseTypeEnum.NONE;
    }

    /// <summary>
    /// The checks run in order and the first rejection wins. NONE skips the
    /// MuxInterface.IsPortInRange check but still passes through the protocol and version rules
    /// that follow.
    /// </summary>
    internal static bool IsPortAllowed(
      SerialInterfacePortEnum port,
      DeviceProtocolEnum protocol,
      int majorVersion,
      bool hardwareIsSSA21)
    {
      if (port != SerialInterfacePortEnum.NONE && !MuxInterface.IsPortInRange(InterfaceBaseUserTypeEnum.DEVICE, port))
        return false;

      if (protocol == DeviceProtocolEnum.IO
          && (port == SerialInterfacePortEnum.COM2
              || port == SerialInterfacePortEnum.COM4
              || port == SerialInterfacePortEnum.COM5))
        return false;

      // On SSA21 hardware, COM4 and COM5 are rejected for every protocol.
      if (hardwareIsSSA21 && (port == SerialInterfacePortEnum.COM4 || port == SerialInterfacePortEnum.COM5))
        return false;

      // MDBMASTER additionally loses OD7–OD14, the whole OD1_AP–OD8_AP range and COM2/COM4/COM5.
      // Within the OD1–OD14 range, only OD1–OD6 stay possible.
      if (protocol == DeviceProtocolEnum.MDBMASTER)
      {
        if ((port >= SerialInterfacePortEnum.OD7 && port <= SerialInterfacePortEnum.OD14)
            || (port >= SerialInterfacePortEnum.OD1_AP && port <= SerialInterfacePortEnum.OD8_AP))
          return false;

        if (port == SerialInterfacePortEnum.COM2
            || port == SerialInterfacePortEnum.COM4
            || port == SerialInterfacePortEnum.COM5)
          return false;
      }

      // COMCAN ports need major version 49 or higher, whatever the protocol. Example: COMCAN05
      // with majorVersion 48 is rejected, while with 49 it passes if the earlier checks did.
      if (port >= SerialInterfacePortEnum.COMCAN01 && port <= SerialInterfacePortEnum.COMCAN16
          && majorVersion < 49)
        return false;

      return true;
    }

    /// <summary>
    /// UNKNOWN is never offered. Pourer protocols appear only on PORTIONING and all other protocols
    /// only on DEVICES. Any other form shows every protocol except UNKNOWN, pourers included.
    /// </summary>
    internal static bool IsProtocolRelevantForForm(DeviceProtocolEnum protocol, FormConnectorEnum form)
    {
      if (protocol == DeviceProtocolEnum.UNKNOWN)
        return false;

      bool isPourer = protocol == DeviceProtocolEnum.POURER_CNC_FREEHAND
                      || protocol == DeviceProtocolEnum.POURER_CNC_MOUNTED;

      switch (form)
      {
        case FormConnectorEnum.DEVICES: return !isPourer;
        case FormConnectorEnum.PORTIONING: return isPourer;
        default: return true;
      }
    }

    /// <summary>
    /// Below major version 49, MDBMASTER is offered to a device only when no entry in usedDevices
    /// already has it. From 49 on, for a null device, or when the device itself is already
    /// MDBMASTER, the answer is true without enumerating usedDevices, so usedDevices is read only
    /// on the last path. Example: version 48, a CSI device and a list holding one MDBMASTER gives
    /// false.
    /// </summary>
    internal static bool IsMdbMasterAvailableForDevice(
      Device actDevice,
      List<Device> usedDevices,
      int majorVersion)
    {
      if (majorVersion >= 49)
        return true;

      if (actDevice == null)
        return true;

      if (actDevice.Protocol == DeviceProtocolEnum.MDBMASTER)
        return true;

      foreach (var device in usedDevices)
      {
        if (device.Protocol == DeviceProtocolEnum.MDBMASTER)
          return false;
      }

      return true;
    }

    /// <summary>
    /// Every protocol except TOUCH_AND_POUR supports key pieces, and SupportsKeyPortioningTime is
    /// the exact complement.
    /// </summary>
    internal static bool SupportsKeyPieces(DeviceProtocolEnum protocol) => protocol != DeviceProtocolEnum.TOUCH_AND_POUR;

    internal static bool SupportsKeyPortioningTime(DeviceProtocolEnum protocol) => protocol == DeviceProtocolEnum.TOUCH_AND_POUR;

    /// <summary>
    /// SupportsKeyRestrictions is the negation of this method and ForwardsCredits equals it, so for
    /// any mode, key restrictions and credit forwarding never apply together.
    /// </summary>
    internal static bool IsKeylessMode(DeviceEntryOperatingModeEnum mode) =>
      mode == DeviceEntryOperatingModeEnum.NO_KEY_NO_WAITER || mode == DeviceEntryOperatingModeEnum.NO_KEY_WITH_WAITER;

    internal static bool SupportsKeyRestrictions(DeviceEntryOperatingModeEnum mode) => !IsKeylessMode(mode);

    /// <summary>
    /// Aeration is offered for every protocol except the mounted pourer.
    /// </summary>
    internal static bool SupportsAeration(DeviceProtocolEnum protocol) => protocol != DeviceProtocolEnum.POURER_CNC_MOUNTED;

    internal static bool ForwardsCredits(DeviceEntryOperatingModeEnum mode) => IsKeylessMode(mode);
  }
}

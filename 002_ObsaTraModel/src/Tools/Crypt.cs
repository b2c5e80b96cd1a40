using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ObsaTra.Model.Tools;

/// <summary>
/// Encrypts with Blowfish in CBC mode over ASCII bytes padded to 8-byte blocks, and writes the
/// ciphertext as lowercase hex. Encrypt and Decript must agree on the key, the IV and the padding
/// rule.
/// </summary>
public static class Crypt
{
    private static void SetVector(Blowfish blowfish)
    {
        // Encrypt and Decript both use this fixed IV. The same input with the same key therefore
        // always gives the same ciphertext.
        blowfish.IV = new byte[] { 0x63, 0x63, 0x63, 0x63, 0x63, 0x63, 0x63, 0x63 };
    }

    /// <summary>
    /// A null serial selects the key from GetKey(). Otherwise the key is byte 0x01 followed by the
    /// ASCII serial, e.g. "AB" gives 01 41 42. Non-ASCII characters become '?'.
    /// </summary>
    private static byte[] GetKey(string? serialNumber)
    {
        if (serialNumber == null)
        {
            return GetKey();
        }
        return System.Text.Encoding.ASCII.GetBytes(
            "\x01" + serialNumber
        );
    }

    /// <summary>
    /// Only an empty string is rejected here. Null passes and leads to the key from GetKey().
    /// </summary>
    private static bool HasUsableKey(string? serialNr, string caller)
    {
        /*
         * Zusätzliche Sicherung gegen einen missglückten Seriennummern-Transfer
         * (Issue #5673): Keine Seriennummer bzw. ein leerer Wert als Schlüssel
         * bedeutet, dass die Daten zwar fälschlich als "verschlüsselt" markiert
         * sind, der Schlüssel aber nicht hergeleitet werden kann. Wir übernehmen
         * die Daten dann unverändert, statt sie zu verstümmeln -- zusätzlich zum
         * ohnehin erzeugten Fehlerlogeintrag über die fehlende lizenzNr.
         */
        if (serialNr != null && serialNr.Length == 0)
        {
            LogWriter.Instance.Log(MessageType.ERROR_SERIOUS,
                "Crypt." + caller + "(): keine Seriennummer als Schlüssel vorhanden, " +
                "Daten werden unverändert übernommen (#5673)");
            return false;
        }
        return true;
    }

    private static byte[] GetKey()
    {
        string value1 = "<KEY_PART_2>";
        string value2 = "<KEY_PART_1>";
        string value3 = "<KEY_PART_3>";
        return System.Text.Encoding.ASCII.GetBytes(value2 + value1 + value3);
    }

    /// <summary>
    /// Pads to a multiple of 8, the Blowfish block size, and every filler byte holds the number of
    /// bytes added. "abc" (3 bytes) gets five bytes of 0x05. An 8-byte input gets a whole extra
    /// block of 0x08, giving 16 bytes.
    /// </summary>
    private static byte[] GetPreparedPassword(string password)
    {
        List<byte> preparedPassword = Encoding.ASCII.GetBytes(password).ToList();
        if (preparedPassword.Count % 8 == 0)
        {
            preparedPassword.Add(Convert.ToByte(8));
            while (preparedPassword.Count % 8 != 0)
            {
                preparedPassword.Add(Convert.ToByte(8));
            }
        }
        byte fillerStart = Convert.ToByte(8 - preparedPassword.Count % 8);
        while (preparedPassword.Count % 8 != 0)
        {
            preparedPassword.Add(fillerStart);
        }
        return preparedPassword.ToArray();
    }

    public static string Encrypt(string inputPW, string? serialNr)
    {
        // Kann kein Schlüssel hergeleitet werden (keine Seriennummer), bleibt der
        // Wert unverändert -- lieber ein unverschlüsselter Wert als Datenmüll.
        if (!HasUsableKey(serialNr, "Encrypt"))
        {
            return inputPW;
        }
        Blowfish blowfish = new Blowfish(GetKey(serialNr));
        SetVector(blowfish);
        byte[] wDataClean = GetPreparedPassword(inputPW);
        byte[] wData = blowfish.Encrypt_CBC(wDataClean);
        // Two hex characters per byte with dashes removed, so one 8-byte block becomes 16
        // characters.
        return System.BitConverter.ToString(wData).Replace("-", "").ToLower();
    }

    public static string Decript(string inputPW, string? serialNr)
    {
        // Kann kein Schlüssel hergeleitet werden (keine Seriennummer), bleibt der
        // Wert unverändert -- lieber ein unverschlüsselter Wert als Datenmüll.
        if (!HasUsableKey(serialNr, "Decript"))
        {
            return inputPW;
        }
        Blowfish blowfish = new Blowfish(GetKey(serialNr));
        SetVector(blowfish);
        byte[] wData = HexStringToArray(inputPW);
        byte[] wDataClean = blowfish.Decrypt_CBC(wData);
        // RemoveFiller stops at the first byte from 0x01 to 0x08. A plaintext that itself contains
        // such a byte is cut off there.
        return Encoding.ASCII.GetString(RemoveFiller(wDataClean));
    }

    /// <summary>
    /// An odd trailing character is ignored. On a non-hex pair the error is logged and the array is
    /// returned with zeros from that pair on.
    /// </summary>
    public static byte[] HexStringToArray(string hexString)
    {
        byte[] wData = new byte[hexString.Length / 2];
        try
        {
            for (int i = 0; i < wData.Length; i++)
            {
                wData[i] = Convert.ToByte(hexString.Substring(i * 2, 2), 16);
            }
        }
        catch (Exception e)
        {
            LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "Crypt.HexStringToArray() " + e.Message.ToString());
        }
        return wData;
    }

    private static byte[] RemoveFiller(byte[] test2)
    {
        List<byte> noFiller = new List<byte>();
        byte[] fillerBytes = new byte[] { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08 };
        foreach (byte test22 in test2)
        {
            if (fillerBytes.Contains(test22))
            {
                break;
            }
            noFiller.Add(test22);
        }
        return noFiller.ToArray();
    }
}

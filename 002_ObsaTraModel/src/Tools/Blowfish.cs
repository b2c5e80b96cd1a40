using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Parameters;

namespace ObsaTra.Model.Tools;

/// <summary>
/// Blowfish in CBC mode over whole 8-byte blocks (the caller pads), on BouncyCastle's
/// BlowfishEngine.
/// </summary>
public class Blowfish
{
    private readonly byte[] key;

    /// <summary>
    /// Initialisation vector of 8 bytes for CBC.
    /// </summary>
    public byte[] IV { get; set; } = new byte[8];

    public Blowfish(byte[] key)
    {
        this.key = key;
    }

    public byte[] Encrypt_CBC(byte[] data)
    {
        return Process(true, data);
    }

    public byte[] Decrypt_CBC(byte[] data)
    {
        return Process(false, data);
    }

    private byte[] Process(bool encrypt, byte[] data)
    {
        CbcBlockCipher cipher = new CbcBlockCipher(new BlowfishEngine());
        cipher.Init(encrypt, new ParametersWithIV(new KeyParameter(key), IV));
        int blockSize = cipher.GetBlockSize();
        byte[] result = new byte[data.Length - data.Length % blockSize];
        for (int offset = 0; offset < result.Length; offset += blockSize)
        {
            cipher.ProcessBlock(data, offset, result, offset);
        }
        return result;
    }
}

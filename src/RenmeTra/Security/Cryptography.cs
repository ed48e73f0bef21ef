/*
 * Encrypts and decrypts byte arrays with Rijndael set to a 128-bit key and a 128-bit block. The
 * key and IV are both derived from the password with Rfc2898DeriveBytes (PBKDF2), using the UTF-8
 * bytes of the key string as salt and 1000 iterations. Crypt and Decrypt derive the values
 * identically, so data is restored only with the same key string and password.
 */
using System.Security.Cryptography;
using System.Text;

namespace RenmeTra.Security {
  /// <summary>暗号化処理</summary>
  public class Cryptography{
    /// <summary>パスワードストレッチングの反復数</summary>
    private const int iterationCount = 1000;

    /// <summary>暗号化キーのサイズ</summary>
    /// <remarks>Specets 128, 192, or 256 bits.</remarks>
    private const int keySize = 128;

    /// <summary>ブロックのサイズ</summary>
    /// <remarks>Specets 128, 192, or 256 bits.</remarks>
    private const int blockSize = 128;

    public Cryptography() {}


    public static byte[] Crypt(byte[] srcByes, string key, string password){
      var cipher = new RijndaelManaged{
        KeySize = keySize,
        BlockSize = blockSize,
      };

      var salt = Encoding.UTF8.GetBytes(key);
      // Rfc2898DeriveBytes throws if the salt is shorter than 8 bytes, so the key string must
      // encode to at least 8 UTF-8 bytes.
      var derive = new Rfc2898DeriveBytes(password, salt){ IterationCount = iterationCount };
      // 128 / 8 = 16 key bytes are taken first and the next 16 bytes become the IV. Decrypt must
      // read them in the same order to get matching values.
      cipher.Key = derive.GetBytes(cipher.KeySize / 8);
      cipher.IV = derive.GetBytes(cipher.BlockSize / 8);

      var encryptor = cipher.CreateEncryptor();
      // With the default padding the output is rounded up to a whole block: 20 input bytes give
      // 32, and 16 give 32.
      var encryptData = encryptor.TransformFinalBlock(srcByes, 0, srcByes.Length);
      encryptor.Dispose();

      return encryptData;
    }

    public static byte[] Decrypt(byte[] srcByes, string key, string password){
      var cipher = new RijndaelManaged{
        KeySize = keySize,
        BlockSize = blockSize,
      };

      var salt = Encoding.UTF8.GetBytes(key);
      var derive = new Rfc2898DeriveBytes(password, salt){ IterationCount = iterationCount };
      cipher.Key = derive.GetBytes(cipher.KeySize / 8);
      cipher.IV = derive.GetBytes(cipher.BlockSize / 8);

      var decryptor = cipher.CreateDecryptor();
      // A wrong key string or password can make the padding check fail and throw a
      // CryptographicException.
      var decryptData = decryptor.TransformFinalBlock(srcByes, 0, srcByes.Length);
      decryptor.Dispose();

      return decryptData;
    }
  }
}

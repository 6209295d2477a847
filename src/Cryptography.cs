using System.IO;
using System.Security.Cryptography;

/// <summary>
/// Cryptography 관련 유틸리티 클래스
/// </summary>
public class Cryptography
{
    #region Decrypt Method

    /// <summary>
    /// 인코딩 되어 있는 바이트 배열을 디코딩
    /// </summary>
    /// <param name="toDecrypt">인코딩 된 바이트 배열</param>
    /// <returns>처리 결과</returns>
    public static byte[] Decrypt(byte[] toDecrypt)
    {
        // Null or empty input returns null, not an empty array.
        if (toDecrypt == null || toDecrypt.Length == 0)
        {
            return null;
        }

        return _Decrypt(toDecrypt);
    }

    private static byte[] _Decrypt(byte[] toDecrypt)
    {
        RijndaelManaged rijndaelManaged = new RijndaelManaged();
        // A 32-byte key selects AES-256; the default mode is CBC with PKCS7 padding.
        ICryptoTransform descrypt = rijndaelManaged.CreateDecryptor(CryptEssentialContainer.Key, CryptEssentialContainer.IV);

        using (MemoryStream output = new MemoryStream())
        {
            using (CryptoStream cs = new CryptoStream(output, descrypt, CryptoStreamMode.Write))
            {
                cs.Write(toDecrypt, 0, toDecrypt.Length);
                // The final padded block is written only by FlushFinalBlock; without it the output
                // is truncated. Bad padding throws CryptographicException.
                cs.FlushFinalBlock();

                return output.ToArray();
            }
        }
    }

    #endregion

    /// <summary>
    /// Holds the key and IV passed to every decryptor.
    /// </summary>
    private class CryptEssentialContainer
    {
        // placeholder: 32-byte AES key
        private static byte[] cryptKey = new byte[32];
        // placeholder: 16-byte AES IV
        private static byte[] cryptIV = new byte[16];

        public static byte[] Key { get { return cryptKey; } }
        public static byte[] IV { get { return cryptIV; } }
    }
}

/*
 * Two crypto helpers with no shared state: one turns text into an MD5 digest written as lowercase
 * hex, and one decrypts a Base64 AES-CBC string, taking the IV from the first 16 bytes of the key.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace PATCHTEST004
{
    public class License
    {
        public string GetMD5Hash(string text)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(text));
                // BitConverter gives pairs like AB-CD; dropping the dashes and lowering the case
                // turns the 16-byte digest into 32 hex characters.
                return BitConverter.ToString(hash).Replace("-", "").ToLower();
            }
        }

        // AES-256 CBC, PKCS7; 키는 32자 문자열, IV는 키의 앞 16바이트
        public string TriangleAESDecrypt256(string text, string key)
        {
            byte[] keyBytes = Encoding.UTF8.GetBytes(key);
            byte[] iv = new byte[16];
            // Array.Copy throws if the key encodes to fewer than 16 bytes; the key's byte length
            // also selects the AES variant, so only 32 bytes gives AES-256.
            Array.Copy(keyBytes, iv, iv.Length);
            byte[] cipher = Convert.FromBase64String(text);
            using (Aes aes = Aes.Create())
            {
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                using (ICryptoTransform decryptor = aes.CreateDecryptor(keyBytes, iv))
                {
                    // A wrong key or damaged data usually fails the PKCS7 padding check here and
                    // throws CryptographicException, which the tests rely on.
                    return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(cipher, 0, cipher.Length));
                }
            }
        }
    }
}

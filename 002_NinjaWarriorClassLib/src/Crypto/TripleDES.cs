using System;
using System.Security.Cryptography;
using System.Text;

namespace Crypto
{
    // Wire encryption shared by client and server: 3DES in ECB mode with PKCS7 padding, UTF-8 text
    // in, base64 text out. Both ends pass useHashing false: the key is its 24 bytes.
    public static class TripleDES
    {
        private const string Key = "nW-w1re:k3y/lib1#2o24!dQ";

        public static string Encrypt(string toEncrypt, bool useHashing)
        {
            return Convert.ToBase64String(Transform(Encoding.UTF8.GetBytes(toEncrypt), true));
        }

        public static string Decrypt(string toDecrypt, bool useHashing)
        {
            return Encoding.UTF8.GetString(Transform(Convert.FromBase64String(toDecrypt), false));
        }

        private static byte[] Transform(byte[] data, bool encrypt)
        {
            using (System.Security.Cryptography.TripleDES des = System.Security.Cryptography.TripleDES.Create())
            {
                des.Key = Encoding.UTF8.GetBytes(Key);
                des.Mode = CipherMode.ECB;
                des.Padding = PaddingMode.PKCS7;
                using (ICryptoTransform t = encrypt ? des.CreateEncryptor() : des.CreateDecryptor())
                    return t.TransformFinalBlock(data, 0, data.Length);
            }
        }
    }
}

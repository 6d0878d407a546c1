/*
 * Encrypts strings with DES and renders the cipher bytes as lowercase hex. EncryptString encodes
 * the text as UTF-8, encrypts it in ECB mode with PKCS7 padding using the same fixed bytes as both
 * key and IV, and hex-formats the result.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace quameVik.CoreCefSharp
{
    public static class WebView2Common
    {
        /// <summary>
        /// Builds a new array on each access from the fixed text, using the system default
        /// encoding.
        /// </summary>
        private static byte[] KeyContent => Encoding.Default.GetBytes("DES_KEY!");

        /// <summary>
        ///     DES加密
        /// </summary>
        /// <param name="buffer">需要加密的数据</param>
        /// <param name="rgbKey">密钥</param>
        /// <param name="rgbIV">init向量local</param>
        public static byte[] EncryptDesMode(byte[] buffer, byte[] rgbKey, byte[] rgbIV, CipherMode ciperMode,
            PaddingMode paddingMode)
        {
            // Missing input, key or IV returns null, and so does any exception during setup or
            // encryption because the catch swallows it.
            if (buffer == null || rgbKey == null || rgbIV == null)
            {
                return null;
            }

            byte[] encryptedData = null;
            try
            {
                var des = new DESCryptoServiceProvider
                {
                    Key = rgbKey,
                    IV = rgbIV,
                    Mode = ciperMode,
                    Padding = paddingMode
                };
                using (var mdes = des)
                {
                    using (var stream = new MemoryStream())
                    {
                        using (var cs = new CryptoStream(stream, mdes.CreateEncryptor(), CryptoStreamMode.Write))
                        {
                            cs.Write(buffer, 0, buffer.Length);
                            // Writes the final padded block before the bytes are read out; with
                            // PKCS7 a 5-byte input becomes one 8-byte block.
                            cs.FlushFinalBlock();
                        }

                        encryptedData = stream.ToArray();
                    }
                }
            }
            catch
            {
                // ignored
            }

            return encryptedData;
        }

        public static string ToHexString(byte[] datas)
        {
            var sb = new StringBuilder();
            if (datas != null)
            {
                foreach (var b in datas)
                {
                    // Each byte becomes two hex digits, e.g. 10 gives "a", padded to "0a"; a null
                    // array gives an empty string.
                    _ = sb.Append(Convert.ToString(b, 16).PadLeft(2, '0'));
                }
            }

            return $"{sb}";
        }

        public static string EncryptString(string str)
        {
            return ToHexString(EncryptDesMode(Encoding.UTF8.GetBytes(str), KeyContent, KeyContent, CipherMode.ECB,
                PaddingMode.PKCS7));
        }
    }
}

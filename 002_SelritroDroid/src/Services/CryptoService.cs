/*
 * Computes the MD5 digest of a string's UTF-8 bytes and returns it as lowercase hexadecimal, two
 * characters per byte, so the result is 32 characters long.
 */
using System.Text;
using PCLCrypto;
using Selritro.Core.Services;

namespace Selritro.Droid.Services
{
    public class CryptoService : ICryptoService
    {
        public string GetMD5StringBase64(string data)
        {
            var provider = WinRTCrypto.HashAlgorithmProvider.OpenAlgorithm(HashAlgorithm.Md5);
            var bytes = WinRTCrypto.CryptographicBuffer.ConvertStringToBinary(data, Encoding.UTF8);
            return ByteArrayToHex(provider.HashData(bytes));
        }

        #region Private functions

        private static string ByteArrayToHex(byte[] data)
        {
            var hex = new StringBuilder();

            for (var i = 0; i < data.Length; i++)
            {
                // The "x2" format pads each byte to two digits, e.g. 10 becomes "0a".
                hex.Append(data[i].ToString("x2"));
            }

            return hex.ToString();
        }

        #endregion
    }
}

// Stand-in for the PCLCrypto package, which no registry here serves: only the members that the Android
// head's CryptoService calls. The hashing is handed on to .NET's own MD5.
using System.Security.Cryptography;
using System.Text;

namespace PCLCrypto
{
    public enum HashAlgorithm
    {
        Md5,
    }

    public static class WinRTCrypto
    {
        public static HashAlgorithmProviderFactory HashAlgorithmProvider { get; } = new HashAlgorithmProviderFactory();

        public static CryptographicBuffer CryptographicBuffer { get; } = new CryptographicBuffer();
    }

    public sealed class HashAlgorithmProviderFactory
    {
        public HashAlgorithmProvider OpenAlgorithm(HashAlgorithm algorithm)
        {
            return new HashAlgorithmProvider();
        }
    }

    /// <summary>
    /// An MD5 provider, the one algorithm the head asks for.
    /// </summary>
    public sealed class HashAlgorithmProvider
    {
        public byte[] HashData(byte[] data)
        {
            using (var md5 = MD5.Create())
            {
                return md5.ComputeHash(data);
            }
        }
    }

    public sealed class CryptographicBuffer
    {
        public byte[] ConvertStringToBinary(string value, Encoding encoding)
        {
            return encoding.GetBytes(value);
        }
    }
}

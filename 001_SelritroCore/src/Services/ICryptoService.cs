/*
 * Declares one call that maps a string to another string, named for MD5 in Base64.
 */
namespace Selritro.Core.Services
{
    public interface ICryptoService
    {
        string GetMD5StringBase64(string data);
    }
}

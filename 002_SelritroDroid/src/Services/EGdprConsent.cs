/*
 * Consent states with fixed numeric values; Unknown is zero, the default.
 */
namespace Selritro.Droid.Services
{
    public enum EGdprConsent
    {
       Unknown = 0,
       NotRequired = 1,
       Required = 2,
       Obtained = 3
    }
}

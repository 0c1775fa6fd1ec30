/*
 * Declares a getter and a setter for the current CultureInfo.
 */
using System.Globalization;

namespace Selritro.Core.Services
{
    public interface ILocalizeService
    {
        CultureInfo GetCurrentCultureInfo();
        void SetLocale(CultureInfo ci);
    }
}

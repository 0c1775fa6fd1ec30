/*
 * Settings sections numbered 0 to 2: Main, Account and Privacy.
 */
namespace Selritro.Core.Common.CommonEnums
{
    public enum SettingsSection
    {
        Main,
        Account,
        Privacy
    }
}

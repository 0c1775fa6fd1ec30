/*
 * Relations between two users, numbered 0 (Visible) to 4 (AmBlocked).
 */
namespace Selritro.Core.Common.CommonEnums
{
    public enum UserRelation
    {
        Visible,
        Hidden,
        Pending,
        IsBlocked,
        AmBlocked
    }
}

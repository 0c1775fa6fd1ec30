/*
 * Registration steps in declared order, from RealName (0) to Complete (4).
 */
namespace Selritro.Core.Common.CommonEnums
{
    public enum RegisterStep
    {
        RealName,
        Email,
        Nickname,
        Password,
        Complete
    }
}

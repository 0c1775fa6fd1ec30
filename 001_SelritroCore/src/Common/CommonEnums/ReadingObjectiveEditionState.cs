/*
 * Three edition states for a reading objective, numbered 0 to 2.
 */
namespace Selritro.Core.Common.CommonEnums
{
    public enum ReadingObjectiveEditionState
    {
        NoObjective,
        SetCustom,
        ObjectiveSet
    }
}

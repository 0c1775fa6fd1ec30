/*
 * Login kinds: Email (0), Facebook (1) and Apple (2).
 */
namespace Selritro.Core.Models.Enums
{
    public enum LoginType
    {
        Email,
        Facebook,
        Apple
    }
}

/*
 * Declares an internal attribute that holds nullability flags as a byte array, with warnings
 * disabled for the file. The single-byte constructor wraps its value in a one-element array, while
 * the array constructor keeps the array it is given.
 */
#pragma warning disable
namespace System.Runtime.CompilerServices
{
    [AttributeUsage (AttributeTargets.Class | AttributeTargets.Event | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.GenericParameter, AllowMultiple = false, Inherited = false)]
    internal sealed class NullableAttribute : Attribute
    {
        public readonly byte[] NullableFlags;

        public NullableAttribute (byte value) => NullableFlags = new byte[] { value };

        public NullableAttribute (byte[] value) => NullableFlags = value;
    }
}
